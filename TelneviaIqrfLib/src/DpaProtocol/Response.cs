/*
 * Pairs the common response header with a typed payload.
 */
using Telnevia.Iqrf.Lib.Shared;

namespace Telnevia.Iqrf.Lib.DpaProtocol
{
	public struct Response<T>
	{
		public ResponseBase Base;
		public T Payload;
	}
}
