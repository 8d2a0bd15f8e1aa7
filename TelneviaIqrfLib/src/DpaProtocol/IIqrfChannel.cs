/*
 * Request and response transport. The UART implementation's parameterless read uses its default
 * timeout.
 */
using System;

namespace Telnevia.Iqrf.Lib.DpaProtocol
{
	public interface IIqrfChannel
	{
		Response<T> ReadResponse<T>(TimeSpan timeout);
		Response<T> ReadResponse<T>();
		void WriteRequest(RequestBase request);
	}
}
