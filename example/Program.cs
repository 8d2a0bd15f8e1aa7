using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Telnevia.Iqrf.Lib.Communication;
using Telnevia.Iqrf.Lib.Communication.DataStorages;
using Telnevia.Iqrf.Lib.Communication.Shared;
using Telnevia.Iqrf.Lib.DpaProtocol;

namespace Telnevia.Iqrf.Example
{
	/// <summary>
	/// Runs the library from start to end: the network's devices into the configuration, then the
	/// sensors' values as CSV after each read, until Enter.
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			var configPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "IqrfConfiguration.xml");
			var config = IqrfConfiguration.LoadFromFile(configPath);
			var channelId = DpaFramePool.RegisterChannel(new IqrfUartCommWrapper(config.IqrfUartParams));

			byte[] unreachable;
			var devices = new IqrfConfigCommunicator(channelId).ReadConfiguration(out unreachable, 3);
			foreach (var device in devices) {
				Console.WriteLine("Device {0}: module 0x{1:X8}, type {2}, version {3}", device.Address, device.ModuleId, device.DeviceType, device.DeviceVersion);
			}
			Console.WriteLine("Unreachable nodes: {0}", string.Join(", ", unreachable));
			// The configuration's XML holds only the device types that IqrfDeviceType names.
			config.DeviceParameters = devices.Where(d => Enum.IsDefined(d.DeviceType)).ToList();
			config.SaveToFile(configPath);

			var sensors = new IqrfSensorCommunicator(channelId);
			var storage = new IqrfDataStorageWithCsvExport();
			sensors.Init(config);
			sensors.RegisterDataStorage(storage);
			sensors.StartReadSensors();

			Console.WriteLine("Reading sensors every {0}, Enter stops.", config.SensorReadInterval);
			var enter = Task.Run(() => Console.ReadLine());
			while (!enter.Wait(config.SensorReadInterval)) {
				Console.WriteLine("CSV, last read {0}:{1}{2}", sensors.LastSleepTime, Environment.NewLine, storage.GetCsv());
			}
			sensors.StopReadSensors();
		}
	}
}
