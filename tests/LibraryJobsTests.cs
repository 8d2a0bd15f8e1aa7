/*
 * Runs the library's communicators against a coordinator that Stand.Start runs from a network text
 * with one row per node. The tests cover configuration reading, timed sensor reading into CSV
 * storage, configuration file round trips, request serialization and DPA error responses. Each
 * hardware test registers one channel in DpaFramePool and passes its id to every communicator it
 * builds, so they share that channel. The class joins a collection that runs its tests one at a
 * time because the pool's request instances are static.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Telnevia.Iqrf.Lib.Communication;
using Telnevia.Iqrf.Lib.Communication.DataStorages;
using Telnevia.Iqrf.Lib.Communication.Shared;
using Telnevia.Iqrf.Lib.DpaProtocol;
using Telnevia.Iqrf.Lib.Shared;
using Xunit;

namespace IqrfTests
{
    /// <summary>
    /// DpaFramePool's request instances are static: its users run one after another.
    /// </summary>
    [CollectionDefinition("DpaFramePool", DisableParallelization = true)]
    public class DpaFramePoolCollection
    {
    }

    [Collection("DpaFramePool")]
    public class LibraryJobsTests
    {
        /// <summary>
        /// Each row begins with the node address. Rows 3 and 100 carry the temperature and humidity
        /// that the CSV test expects back, and node 4 is the one the configuration test expects as
        /// unreachable.
        /// </summary>
        const string Network =
            "1   0     0     0 0 0 0 0 1 0x0101 1 0x8100A001\n" +
            "3   19.25 55.5  0 0 0 0 0 1 0x8002 1 0x8100A003\n" +
            "4   0     0     0 0 0 0 1 1 0x8001 1 0x8100A004\n" +
            "7   20    50    0 0 0 1 0 1 0x8001 3 0x8100A007\n" +
            "100 21.5  45.25 0 0 0 0 0 1 0x8001 2 0x8100A064\n";

        internal static int RegisterChannel(string port)
        {
            // The link runs at 57600 baud with a 2 second timeout, and the returned id is what the
            // communicator constructors take.
            return DpaFramePool.RegisterChannel(new IqrfUartCommWrapper(port, 57600, TimeSpan.FromSeconds(2)));
        }

        [Fact]
        public void ReadConfigurationListsBondedNodes()
        {
            using (Stand.Start(out string port, Network))
            {
                var devices = new IqrfConfigCommunicator(RegisterChannel(port)).ReadConfiguration(out byte[] unreachable, 2);

                // Node 4 is the only node expected as unreachable, and it is left out of the
                // device list. Device types print as numbers: 0x0101 is 257, 0x8002 is 32770 and
                // 0x8001 is 32769.
                Assert.Equal(new byte[] { 4 }, unreachable);
                Assert.Equal(
                    new[] { "1 8100A001 257 1", "3 8100A003 32770 1", "7 8100A007 32769 3", "100 8100A064 32769 2" },
                    devices.Select(d => string.Format("{0} {1:X8} {2} {3}", d.Address, d.ModuleId, (ushort)d.DeviceType, d.DeviceVersion)));
            }

            // 27 nodes' values end in the extra result, and the last node has the highest address.
            var addresses = Enumerable.Range(1, 26).Append(239).ToArray();
            // Module ids go into the network text in decimal as 0x8100A000 plus the address and
            // come back as eight hex digits, so node 239 reads 8100A0EF.
            using (Stand.Start(out string port, string.Concat(addresses.Select(a => a + " 0 0 0 0 0 0 0 1 0x8001 1 " + (0x8100A000 + a) + "\n"))))
            {
                var devices = new IqrfConfigCommunicator(RegisterChannel(port)).ReadConfiguration(out byte[] unreachable);

                Assert.Empty(unreachable);
                Assert.Equal(addresses.Select(a => string.Format("{0} {1:X8} SHT2x_Sensor", a, 0x8100A000 + a)),
                    devices.Select(d => string.Format("{0} {1:X8} {2}", d.Address, d.ModuleId, d.DeviceType)));
            }
        }

        [Fact]
        public void SensorValuesReachTheCsvStorage()
        {
            using (Stand.Start(out string port, Network))
            {
                int channelId = RegisterChannel(port);
                var config = new IqrfConfiguration
                {
                    DeviceParameters = new IqrfConfigCommunicator(channelId).ReadConfiguration(out byte[] unreachable).ToList(),
                    SensorReadInterval = TimeSpan.FromSeconds(1),
                    ReadSensorTimeStampFilePath = Path.Combine(Directory.CreateTempSubdirectory("iqrf").FullName, "timestamp")
                };
                var sensors = new IqrfSensorCommunicator(channelId);
                var storage = new IqrfDataStorageWithCsvExport();
                sensors.Init(config);
                sensors.RegisterDataStorage(storage);

                var before = DateTime.Now;
                sensors.StartReadSensors();
                // Polls up to 100 times at 100 ms, about 10 seconds, until the first values reach
                // the storage.
                for (int wait = 0; wait < 100 && storage.GetCsv().Length == 0; wait++)
                {
                    Thread.Sleep(100);
                }
                sensors.StopReadSensors();

                // Each CSV line splits on ';'. Field 0 is the address, field 1 the quantity and
                // field 4 the value, which is parsed with the invariant culture.
                var values = storage.GetCsv().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.Split(';'))
                    .ToDictionary(f => f[0] + " " + f[1], f => double.Parse(f[4], CultureInfo.InvariantCulture));
                // Ordinal sorting puts "100 ..." before "3 ..." because '1' sorts before '3'.
                // Nodes 1, 4 and 7 are expected to give no values.
                Assert.Equal(new[] { "100 Humidity", "100 Temperature", "3 Humidity", "3 Temperature" }, values.Keys.OrderBy(k => k, StringComparer.Ordinal));
                Assert.Equal(21.5, values["100 Temperature"], 0.01);
                Assert.Equal(45.25, values["100 Humidity"], 0.01);
                Assert.Equal(19.25, values["3 Temperature"], 0.01);
                Assert.Equal(55.5, values["3 Humidity"], 0.01);

                var lastSleep = sensors.LastSleepTime;
                Assert.InRange(lastSleep, before, DateTime.Now);
                // Waits longer than one 1 second read interval after StopReadSensors and expects
                // LastSleepTime to stay the same.
                Thread.Sleep(1500);
                Assert.Equal(lastSleep, sensors.LastSleepTime);

                // The time of the last read survives a restart.
                var restarted = new IqrfSensorCommunicator(channelId);
                // A new communicator initialized with the same config gets LastSleepTime back from
                // the file at ReadSensorTimeStampFilePath.
                restarted.Init(config);
                Assert.Equal(lastSleep, restarted.LastSleepTime);
            }
        }

        [Fact]
        public void ConfigurationComesBackFromItsFile()
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory("iqrf").FullName, "config.xml");
            new IqrfConfiguration
            {
                IqrfUartParams = new IqrfUartParams { PortNumber = "COM6", Baudrate = 57600, Timeout = TimeSpan.FromSeconds(3) },
                DeviceParameters = new List<IqrfDeviceParameters> { new IqrfDeviceParameters { Address = 100, ModuleId = 0x8100A064, DeviceType = IqrfDeviceType.SHT2x_Sensor, DeviceVersion = 2 } },
                SensorReadInterval = TimeSpan.FromMinutes(5),
                ReadSensorTimeStampFilePath = "timestamp"
            }.SaveToFile(path);

            var config = IqrfConfiguration.LoadFromFile(path);

            // A tuple compares all three UART settings in one assertion.
            Assert.Equal(("COM6", 57600, TimeSpan.FromSeconds(3)), (config.IqrfUartParams.PortNumber, config.IqrfUartParams.Baudrate, config.IqrfUartParams.Timeout));
            var device = Assert.Single(config.DeviceParameters);
            Assert.Equal((100, 0x8100A064u, IqrfDeviceType.SHT2x_Sensor, 2), (device.Address, device.ModuleId, device.DeviceType, device.DeviceVersion));
            Assert.Equal(TimeSpan.FromMinutes(5), config.SensorReadInterval);
            Assert.Equal("timestamp", config.ReadSensorTimeStampFilePath);
        }

        [Fact]
        public void SerializerLaysOutRequestWithByteArrayPart()
        {
            var request = new FrcSendSelectiveReq { FrcSubCommand = 0xF4 };
            // The 101 flags are true only at indexes 3 and 100, so they select nodes 3 and 100.
            request.SetSelectedNodes(Enumerable.Range(0, 101).Select(a => a == 3 || a == 100).ToArray());
            request.UserData[24] = 0x55;
            var buffer = new byte[80];

            // The frame is 62 bytes. The asserts below place the node bitmap from offset 7 with
            // one bit per node, and UserData from offset 37, so UserData[24] lands at 61.
            Assert.Equal(62, ProtocolSerializer.Serialize(buffer, 0, request));
            // Byte 6 is FrcSubCommand and byte 7 is the first bitmap byte, where node 3 is bit 3,
            // giving 0x08.
            Assert.Equal(new byte[] { 0xFC, 0x00, 0x0D, 0x02, 0x00, 0x00, 0xF4, 0x08 }, buffer.Take(8));
            // Node 100 falls in bitmap byte 100 / 8 = 12 at bit 100 % 8 = 4, giving 0x10.
            Assert.Equal(0x10, buffer[7 + 12]);
            Assert.Equal(0x55, buffer[61]);
        }

        [Fact]
        public void ResponseWithDpaErrorThrows()
        {
            var buffer = new byte[64];
            buffer[3] = 0x82;
            // Byte 6 carries a DpaErrors code, and the expected ArgumentException message names
            // that enum member.
            buffer[6] = (byte)DpaErrors.ErrorPnum;

            var error = Assert.Throws<ArgumentException>(() => DpaFramePool.GetResponseInstance<CoordinatorGetBondedNodesRsp>(buffer));
            Assert.Equal("Response error : ErrorPnum", error.Message);
        }
    }
}
