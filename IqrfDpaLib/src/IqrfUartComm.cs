using System;
using System.IO.Ports;
using System.IO;

namespace IqrfDpaLib
{
    /// <summary>
    /// Class for IqrfUart communication
    /// </summary>
    public class IqrfUartComm
    {
        SerialPort m_SerialPort = null;
        byte[] m_RxBuffer = new byte[1024];//Rx buffer
        byte[] m_TxBuffer = new byte[1024];//Tx buffer
        int m_Offset = 0;
        TimeSpan m_ReadTimeout;

        /// <summary>
        /// Initialize communication
        /// </summary>
        /// <param name="portName">name of port</param>
        /// <param name="baudRate">baudRate</param>
        /// <param name="readTimeout">Timeout for receiving a frame.</param>
        public IqrfUartComm(string portName, int baudRate, TimeSpan readTimeout)
        {
            m_SerialPort = new SerialPort(portName, baudRate);
            m_ReadTimeout = readTimeout;
            m_Offset = 0;

        }


        /// <summary>
        /// Open seririal port - communication
        /// </summary>
        void Open()
        {

            if (!m_SerialPort.IsOpen)
            {
                int repeatCounter = 0;

                // Up to three attempts are made. If all of them fail, the last exception is thrown.
                while (repeatCounter < 3)
                {
                    try
                    {
                        m_SerialPort.Open();
                        break;
                    }
                    catch
                    {
                        if (++repeatCounter == 3)
                        {
                            throw;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Send frame with encoded HDLC frames by method PrepareInputBuffer
        /// </summary>
        /// <param name="buffer">Buffer with DPA frame.(question,request,...)</param>
        /// <param name="length">length of buffer</param>
        public void Send(byte[] buffer, int length)
        {
            // Resetting the offset drops any partial or leftover received bytes, so each send
            // starts a new exchange.
            m_Offset = 0;

            Open();

            int resultLen = HdlcLayer.PrepareInputBuffer(buffer, length, m_TxBuffer);

            m_SerialPort.Write(m_TxBuffer, 0, resultLen);
        }

        /// <summary>
        /// Receive HDLC frame with get DPA by using method UnEscapeInputBuffer
        /// </summary>
        /// <param name="buffer">DPA Answer(RSP,CFM,Periphery IO,..)</param>
        /// <returns>Lenght od DPA answer</returns>
        public int Receive(byte[] buffer)
        {
            Open();
            int start = 0;
            DateTime startTime = DateTime.UtcNow;

            while (true)
            {
                int btr = m_SerialPort.BytesToRead;

                // Buffered bytes are processed again when m_Offset differs from start, for example
                // when a second frame is already waiting after one was consumed.
                if (btr > 0 || m_Offset != start)
                {
                    // The read is capped at the free space left in m_RxBuffer so it cannot write
                    // past the end.
                    if (btr > m_RxBuffer.Length - m_Offset)
                    {
                        btr = m_RxBuffer.Length - m_Offset;
                    }

                    int readLength = m_SerialPort.Read(m_RxBuffer, m_Offset, btr);
                    m_Offset += readLength;

                    //check 0x7E is first
                    if (m_RxBuffer[0] != 0x7E)
                    {
                        // The bad bytes are dropped so later receives start from empty.
                        m_Offset = 0;
                        throw new InvalidDataException("Bad frame format. No 0x7E mark on start.");
                    }

                    for (int i = 1; i < m_Offset; i++)
                    {
                        if (m_RxBuffer[i] == 0x7E)
                        {
                            // Only m_RxBuffer[0..i) is passed in, so the closing flag at index i
                            // is excluded from decoding.
                            int result = HdlcLayer.UnEscapeInputBuffer(m_RxBuffer, i, buffer);
                            int limit = i + 1;

                            // The consumed frame, including its closing flag, is removed and any
                            // following bytes are shifted to the front, so the next Receive starts
                            // at that frame's opening flag.
                            Buffer.BlockCopy(m_RxBuffer, limit, m_RxBuffer, 0, m_Offset - limit);
                            m_Offset -= limit;

                            // A decoded length of 0 or 1 cannot hold a checksum, so it is treated
                            // as a bad frame too.
                            if (result > 1 && HdlcLayer.CheckCrc(buffer, result))
                            {
                                return result;
                            }
                            else
                            {
                                throw new InvalidDataException("Bad Crc of received frame.");
                            }
                        }
                    }

                    // A full buffer with no closing flag is discarded so later receives start from
                    // empty.
                    if (m_Offset >= m_RxBuffer.Length)
                    {
                        m_Offset = 0;
                        throw new InvalidDataException("Received frame exceeds receive buffer.");
                    }

                    start = m_Offset;
                }

                // The timeout is measured from the start of this call, not from the last received
                // byte.
                if (startTime + m_ReadTimeout < DateTime.UtcNow)
                {
                    throw new TimeoutException("Receive timeout");
                }

                System.Threading.Thread.Sleep(50);
            }
        }

    }
}
