/*
 * Per-device parser contract. ParseFrcResponse reads the shared FRC maps first, and GetValues then
 * reports the parsed results to a storage.
 */
using Telnevia.Iqrf.Lib.DpaProtocol;
using System;
using System.Collections.Generic;

namespace Telnevia.Iqrf.Lib.Communication.Shared
{
	public interface IIqrfDeviceDataParser
	{
		void ParseFrcResponse(Dictionary<byte, byte[]> frcMemoryMap, Dictionary<FrcNodeAddressSubCommandPair, DateTime> frcTimeStampMap);
		void GetValues(IIqrfDataStorage storage);
		FrcResponseTimeEnum[] GetFrcResponseTime();
		byte[] GetSupportedFrcSubCommands();
	}
}
