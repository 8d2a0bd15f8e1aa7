/*
 * Periodically reads sensor values from network nodes over FRC and passes them to registered data
 * storages. Init builds one data parser for each configured device of a supported type. It lets
 * the FRC manager form segments from each parser's subcommands and response times, and creates the
 * timer that drives the reads. On each tick the handler runs the FRC batch, has every parser
 * decode the manager's memory and timestamp maps, and pushes the values into every storage. It
 * then broadcasts sleep for the read interval. Init must run before StartReadSensors,
 * StopReadSensors or LastSleepTime, because all three use the timer Init creates.
 */
using System;
using System.Collections.Generic;
using Telnevia.Iqrf.Lib.Communication.DataParsers;
using Telnevia.Iqrf.Lib.Communication.Shared;
using Telnevia.Iqrf.Lib.DpaProtocol;
using Telnevia.Iqrf.Lib.Shared;

namespace Telnevia.Iqrf.Lib.Communication
{
    public class IqrfSensorCommunicator
    {
        private TimerWrapper m_TimerWrapper;
        /// <summary>
        /// Read on every tick, so a storage registered after StartReadSensors receives values from
        /// the next tick on.
        /// </summary>
        private List<IIqrfDataStorage> m_DataStorages;
        private List<IIqrfDeviceDataParser> m_DeviceDataParsers;
        private IqrfFrcManager m_FrcManager;
        private TimeSpan m_SensorReadInterval;

        public DateTime LastSleepTime { get { return this.m_TimerWrapper.GetLastSaveTime(); } }

        public IqrfSensorCommunicator(int channelId)
        {
            //Inicializace promennych
            this.m_DeviceDataParsers = new List<IIqrfDeviceDataParser>();
            this.m_DataStorages = new List<IIqrfDataStorage>();

            //Inicializace komunikacniho enginu
            this.m_FrcManager = new IqrfFrcManager(channelId);
        }

        public void Init(IqrfConfiguration config)
        {
            var frcSubCommandsDefinitionList = new List<FrcNodeSubCommandsDefinition>();
            // Clearing stops a repeated Init from keeping parsers from the previous configuration.
            // Devices of any other type get no parser and no FRC segment.
            this.m_DeviceDataParsers.Clear();

            //Z nactene konfigurace pro kazdy senzor vytvorime parser
            foreach (var dev in config.DeviceParameters)
            {
                IIqrfDeviceDataParser parser = null;
                switch (dev.DeviceType)
                {
                    case IqrfDeviceType.SHT2x_Sensor: parser = new IqrfDeviceDataParser_SHT2X(dev.Address); break;
                    case IqrfDeviceType.OneWire_Sensor: parser = new IqrfDeviceDataParser_SHT2X(dev.Address); break;
                }

                if (parser != null)
                {
                    // Response times and subcommands come from the parser, so each segment asks
                    // only for what that parser decodes.
                    frcSubCommandsDefinitionList.Add(new FrcNodeSubCommandsDefinition { Address = dev.Address, ResponseTimes = parser.GetFrcResponseTime(), SupportedFrcCommands = parser.GetSupportedFrcSubCommands() });
                    this.m_DeviceDataParsers.Add(parser);
                }
            }

            //na základe informací o senzorech vytvoříme FRC segment
            this.m_FrcManager.CreateFrcSegments(frcSubCommandsDefinitionList.ToArray());

            this.m_SensorReadInterval = config.SensorReadInterval;
            // The timer wrapper receives the timestamp file path along with the read interval.
            this.m_TimerWrapper = new TimerWrapper(this.m_SensorReadInterval, config.ReadSensorTimeStampFilePath);
            this.m_TimerWrapper.TimerElapsedEvent += TimerWrapper_TimerElapsedEvent;
        }

        /// <summary>
        /// Any exception from the batch, the parsing or a storage is logged and ends this tick, so
        /// the sleep broadcast is skipped for it.
        /// </summary>
        void TimerWrapper_TimerElapsedEvent(TimerWrapperEventArgs timerWrapperEventArgs)
        {
            try
            {
                this.m_FrcManager.FrcBatch(timerWrapperEventArgs);

                for (var deviceIndex = 0; deviceIndex < this.m_DeviceDataParsers.Count; deviceIndex++)
                {
                    // Each parser reads from the shared maps that FrcBatch filled above, so
                    // parsing must follow the batch.
                    this.m_DeviceDataParsers[deviceIndex].ParseFrcResponse(this.m_FrcManager.FrcMemoryMap, this.m_FrcManager.FrcTimeStampMap);

                    for (var storageIndex = 0; storageIndex < this.m_DataStorages.Count; storageIndex++)
                    {
                        this.m_DeviceDataParsers[deviceIndex].GetValues(this.m_DataStorages[storageIndex]);
                    }
                }

                //Poslani broadcastu na uspani
                this.m_FrcManager.SendSleepBroadcast(this.m_SensorReadInterval);
            }
            catch (Exception ex)
            {
                Logger.WriteLog(String.Format("Sensor FRC fault {0}. {1}", ex.Message, ex.StackTrace));
            }
        }

        public void RegisterDataStorage(IIqrfDataStorage dataStorage)
        {
            // Duplicates are not checked: a storage registered twice has GetValues called twice
            // per parser on each tick.
            this.m_DataStorages.Add(dataStorage);
        }

        public void StartReadSensors()
        {
            this.m_TimerWrapper.Start();
        }

        public void StopReadSensors()
        {
            this.m_TimerWrapper.Suspend();
        }
    }
}
