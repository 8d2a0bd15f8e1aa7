/*
 * Sends DPA requests as HDLC frames over a serial port and polls for response frames, opening the
 * port on first use. WriteRequest serializes into m_HdlcTmpBuffer and frames the result into
 * m_CommBuffer. ReadResponse gathers raw bytes in m_CommBuffer and, once a frame checks out,
 * decodes the response from m_HdlcTmpBuffer. Both methods share these two buffers, so calls must
 * not overlap. Any response whose DPA status is not StatusNoError raises IqrfCommRspException.
 */
using Telnevia.Iqrf.Lib.DpaProtocol;
using Telnevia.Iqrf.Lib.Shared;
using System;
using System.IO.Ports;
using IqrfDpaLib;
using System.Threading;


namespace Telnevia.Iqrf.Lib.Communication.Shared
{
	public class IqrfUartCommWrapper : IIqrfChannel
	{
		private const int MaxCommBufferLength = 256;
		private SerialPort m_SerialPort;
		private byte[] m_CommBuffer;
		private byte[] m_HdlcTmpBuffer;
		/// <summary>
		/// Both constructors overwrite this initial value.
		/// </summary>
		private TimeSpan m_DefaultTimeout = TimeSpan.FromSeconds(5);

		public IqrfUartCommWrapper(string port, int baudrate, TimeSpan defaultTimeout)
		{
			m_SerialPort = new SerialPort(port, baudrate);
			m_CommBuffer = new byte[MaxCommBufferLength];
			m_HdlcTmpBuffer = new byte[MaxCommBufferLength];
			m_DefaultTimeout = defaultTimeout;
		}

		public IqrfUartCommWrapper(IqrfUartParams uartPortParams)
		{
			m_SerialPort = new SerialPort(uartPortParams.PortNumber, uartPortParams.Baudrate);
			m_CommBuffer = new byte[MaxCommBufferLength];
			m_HdlcTmpBuffer = new byte[MaxCommBufferLength];
			m_DefaultTimeout = uartPortParams.Timeout;
		}

		/// <summary>
		/// Tries up to three times; the last failure is thrown with its cause.
		/// </summary>
		private void Open()
		{
			// Called before every read and write, and does nothing while the port is already open.
			if (!m_SerialPort.IsOpen) {
				const int maxTry = 3;
				for (int i = 0; i < maxTry; i++) {
					try {
						m_SerialPort.Open();
						break;
					}
					catch {
						if (i == maxTry - 1)
							throw;
					}
				}
			}
		}

		public Response<T> ReadResponse<T>()
		{
			return ReadResponse<T>(m_DefaultTimeout);
		}

		public Response<T> ReadResponse<T>(TimeSpan timeout)
		{
			Open();
			// Bytes are polled every 50 ms, so a timeout can be noticed up to about 50 ms after it
			// expires.
			DateTime start = DateTime.UtcNow;
			int numReadBytes = 0;

			while (true) {
				// The read is capped at the free space left in the 256-byte buffer.
				int lastReadLength = Math.Min(m_SerialPort.BytesToRead, MaxCommBufferLength - numReadBytes);
				if (lastReadLength > 0) {
					m_SerialPort.Read(m_CommBuffer, numReadBytes, lastReadLength);
					numReadBytes += lastReadLength;
					// When this succeeds, the decoded frame is read back from m_HdlcTmpBuffer
					// after the loop.
					if (HdlcLayer.CheckReceivedFrame(m_CommBuffer, numReadBytes, m_HdlcTmpBuffer)) {
						Logger.WriteLog(string.Format("RX: {0} \r\n {1}", typeof(T).Name, BinaryParser.HexDump(m_CommBuffer, 0, numReadBytes, 16)));
						break;
					}
					// A full buffer with no frame is dropped, and reading goes on until the timeout.
					if (numReadBytes == MaxCommBufferLength)
						numReadBytes = 0;
				}
				// The timeout is checked on every pass, including passes that read bytes.
				if (start + timeout < DateTime.UtcNow) {
					throw new TimeoutException(string.Format("ReadResponse timeout. {0}", typeof(T).Name));
				}
				Thread.Sleep(50);
			}
			var rsp = DpaFramePool.GetResponseInstance<T>(m_HdlcTmpBuffer);
			// Any status other than StatusNoError throws, carrying the decoded response.
			if(rsp.Base.DpaError != DpaErrors.StatusNoError)
				throw new IqrfCommRspException<T>(rsp);
			return rsp;
		}

		public void WriteRequest(RequestBase request)
		{
			Open();
			// Returns the serialized length, which is passed on as the input size for framing.
			int requestLength = ProtocolSerializer.Serialize(m_HdlcTmpBuffer, 0, request);
			int frameLength = HdlcLayer.PrepareInputBuffer(m_HdlcTmpBuffer, requestLength, m_CommBuffer);
			Logger.WriteLog(string.Format("TX: \r\n {0}", BinaryParser.HexDump(m_CommBuffer, 0, frameLength, 16)));
			m_SerialPort.Write(m_CommBuffer, 0, frameLength);
		}
	}
}
