/*
 * Drives DpaFrame requests through IqrfUartComm against a coordinator that Stand.Start runs with a
 * four-node network, covering IO direction, sensor reads, IO state and IO writes. Every request is
 * built into the shared m_Buffer. Exchange sends it and then reuses the same buffer for the
 * confirmation and the node's response, so each parse must finish before the next request is
 * built. Failures surface either as a TimeoutException from Exchange or as an exception from the
 * parse step.
 */
using System;
using System.IO;
using IqrfDpaLib;
using Xunit;

namespace IqrfTests
{
    /// <summary>
    /// The program's jobs, exchanged through IqrfUartComm and DpaFrame as Program.Main does.
    /// </summary>
    public class ProgramJobsTests
    {
        /// <summary>
        /// Node 1's fourth column, 0x05, is what IoGetRsp reports as PortA. Node 2's 0x03 and 0x06
        /// are the port A and port C values that the IO set test changes.
        /// </summary>
        const string Network =
            "1   0    0     0x05 0 0    0 0 1 0x0101 1 1\n" +
            "2   0    0     0x03 0 0x06 0 0 1 0x0102 1 2\n" +
            "100 21.5 45.25 0    0 0    0 0 1 0x8001 1 100\n" +
            "101 20   50    0    0 0    1 0 1 0x8001 1 101\n";

        /// <summary>
        /// Holds the request, then the confirmation, then the response, and Exchange returns this
        /// same array.
        /// </summary>
        readonly byte[] m_Buffer = new byte[128];

        /// <summary>
        /// Sends the request, checks the coordinator's confirmation and receives the node's response.
        /// </summary>
        byte[] Exchange(IqrfUartComm coordinator, int length)
        {
            coordinator.Send(m_Buffer, length);
            coordinator.Receive(m_Buffer);
            // The confirmation is parsed before the second Receive overwrites it with the
            // response.
            DpaFrame.ParseConfirmationRsp(m_Buffer);
            coordinator.Receive(m_Buffer);
            return m_Buffer;
        }

        [Fact]
        public void DirectionSettingsOfPirAndRelayValidate()
        {
            using (Stand.Start(out string port, Network))
            {
                var coordinator = new IqrfUartComm(port, 57600, TimeSpan.FromSeconds(2));
                var pir = new[] { new DigitalIoDirectionSettings { Port = 0, Direction = 0x01, Mask = 0x01 } };
                var relay = new[]
                {
                    new DigitalIoDirectionSettings { Port = 0, Direction = 0x00, Mask = 0x01 },
                    new DigitalIoDirectionSettings { Port = 2, Direction = 0x00, Mask = 0x04 }
                };

                DpaFrame.ValidateIoDirectionRsp(Exchange(coordinator, DpaFrame.IoDirectionReq(m_Buffer, 1, pir)));
                DpaFrame.ValidateIoDirectionRsp(Exchange(coordinator, DpaFrame.IoDirectionReq(m_Buffer, 2, relay)));
                // Node 50 has no row in the network, so Exchange throws TimeoutException instead
                // of returning a response.
                var absent = Assert.Throws<TimeoutException>(() => Exchange(coordinator, DpaFrame.IoDirectionReq(m_Buffer, 50, pir)));
                Assert.Equal("Receive timeout", absent.Message);
            }
        }

        [Fact]
        public void SensorValuesOfNode100ComeBack()
        {
            using (Stand.Start(out string port, Network))
            {
                var coordinator = new IqrfUartComm(port, 57600, TimeSpan.FromSeconds(2));

                Exchange(coordinator, DpaFrame.SensorReq(m_Buffer, 100, SensorCmd.Temperature));
                Assert.Equal(21.5, DpaFrame.ParseSensorRsp(m_Buffer, SensorCmd.Temperature), 0.01);
                Exchange(coordinator, DpaFrame.SensorReq(m_Buffer, 100, SensorCmd.Humidity));
                Assert.Equal(45.25, DpaFrame.ParseSensorRsp(m_Buffer, SensorCmd.Humidity), 0.01);

                // Node 101's exchange completes, and the fault appears only when ParseSensorRsp
                // reads the response.
                Exchange(coordinator, DpaFrame.SensorReq(m_Buffer, 101, SensorCmd.Humidity));
                var fault = Assert.Throws<InvalidDataException>(() => DpaFrame.ParseSensorRsp(m_Buffer, SensorCmd.Humidity));
                Assert.Equal("I2C communication error on sensor.", fault.Message);
            }
        }

        [Fact]
        public void IoStateOfNode1IsPortA()
        {
            using (Stand.Start(out string port, Network))
            {
                var coordinator = new IqrfUartComm(port, 57600, TimeSpan.FromSeconds(2));

                // 0x05 is the value given in node 1's row.
                Assert.Equal(0x05, DpaFrame.ParseIoGetRsp(Exchange(coordinator, DpaFrame.IoGetReq(m_Buffer, 1))).PortA);
            }
        }

        [Fact]
        public void KeysCAndOSwitchNode2()
        {
            using (Stand.Start(out string port, Network))
            {
                var coordinator = new IqrfUartComm(port, 57600, TimeSpan.FromSeconds(2));
                // Par1 picks the port (0 changes PortA and 2 changes PortC in the reads below),
                // Par2 the bit mask and Par3 the value. Each sequence's last entry clears its bit.
                var ledGreenOn = new[]
                {
                    new DigitalIoValueSettings { Par1 = 0, Par2 = 1, Par3 = 0x01 },
                    new DigitalIoValueSettings { Par1 = 0xFF, Par2 = 0xB8, Par3 = 0x0B },
                    new DigitalIoValueSettings { Par1 = 0, Par2 = 1, Par3 = 0x00 }
                };
                var ledGreenOff = new[]
                {
                    new DigitalIoValueSettings { Par1 = 0x02, Par2 = 0x04, Par3 = 0x04 },
                    new DigitalIoValueSettings { Par1 = 0xFF, Par2 = 0xB8, Par3 = 0x0B },
                    new DigitalIoValueSettings { Par1 = 0x02, Par2 = 0x04, Par3 = 0x00 }
                };

                DpaFrame.ValidateIoSetRsp(Exchange(coordinator, DpaFrame.IoSetReq(m_Buffer, 2, ledGreenOn)));
                var state = DpaFrame.ParseIoGetRsp(Exchange(coordinator, DpaFrame.IoGetReq(m_Buffer, 2)));
                // Port A goes from 0x03 to 0x02 because bit 0 ends cleared, while port C keeps
                // 0x06.
                Assert.Equal((0x02, 0x06), (state.PortA, state.PortC));

                DpaFrame.ValidateIoSetRsp(Exchange(coordinator, DpaFrame.IoSetReq(m_Buffer, 2, ledGreenOff)));
                state = DpaFrame.ParseIoGetRsp(Exchange(coordinator, DpaFrame.IoGetReq(m_Buffer, 2)));
                // Bit 2 of port C ends cleared, taking it from 0x06 to 0x02, and port A keeps 0x02
                // from the previous step.
                Assert.Equal((0x02, 0x02), (state.PortA, state.PortC));
            }
        }
    }
}
