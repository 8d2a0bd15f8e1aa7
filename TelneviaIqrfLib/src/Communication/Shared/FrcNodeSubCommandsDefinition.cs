/*
 * ResponseTimes must line up index-for-index with SupportedFrcCommands.
 */
using Telnevia.Iqrf.Lib.DpaProtocol;

namespace Telnevia.Iqrf.Lib.Communication.Shared
{
	internal struct FrcNodeSubCommandsDefinition
	{
		public byte Address;
		public byte[] SupportedFrcCommands;
		public FrcResponseTimeEnum[] ResponseTimes;
	}
}
