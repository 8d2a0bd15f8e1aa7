/*
 * Reads the identity of each bonded node over FRC and sends coordinator bond, unbond and discovery
 * commands on one registered channel. ReadConfiguration gets the bonded-address bitmap from the
 * coordinator. It has the FRC manager build segments that ask each address for every
 * FrcConfigSubCommandSet value, runs the batch, and decodes each node's values through
 * GetDeviceParameters. Nodes that yield no parameters are tried again on later passes. Every
 * command goes through DpaFramePool.GetRsp with the constructor's channel id, which indexes the
 * pool's channel list filled by DpaFramePool.RegisterChannel.
 */
using Telnevia.Iqrf.Lib.Communication.Shared;
using Telnevia.Iqrf.Lib.DpaProtocol;
using System.Collections.Generic;
using System.Linq;

namespace Telnevia.Iqrf.Lib.Communication
{
    public class IqrfConfigCommunicator
    {
        /// <summary>
        /// Every value of FrcConfigSubCommandSet as bytes; ReadConfiguration requests all of them
        /// from each node, each with a 40 ms response time.
        /// </summary>
        public byte[] BasicSubCommands = (byte[])System.Enum.GetValues(typeof(FrcConfigSubCommandSet));

        private IqrfFrcManager m_FrcManager;
        private int m_ChannelId;

        public IqrfConfigCommunicator(int channelId)
        {
            this.m_ChannelId = channelId;
            this.m_FrcManager = new IqrfFrcManager(channelId);
        }

        /// <summary>
        /// readAttempts bounds the passes, and each pass re-queries only the addresses that failed
        /// the one before. With readAttempts of 0 or less no FRC is run and both arrays come back
        /// empty. unreachableNodesArray holds the addresses still failing after the last pass.
        /// </summary>
        public IqrfDeviceParameters[] ReadConfiguration(out byte[] unreachableNodesArray, int readAttempts = 1)
        {
            var getBondedNodeRes = DpaFramePool.GetRsp<CoordinatorGetBondedNodesReq, CoordinatorGetBondedNodesRsp>(this.m_ChannelId);
            var filteredAddress = getBondedNodeRes.Payload.GetBondedNodeAddress();
            var deviceParamsList = new List<IqrfDeviceParameters>();
            var unreachableList = new List<byte>();
            for (int attempt = readAttempts; attempt > 0; attempt--)
            {
                var basicResponseTimes = Enumerable.Repeat(FrcResponseTimeEnum.ResponseIn40ms, this.BasicSubCommands.Length).ToArray();
                // Segments are rebuilt each pass from the current address list, so a retry pass
                // sends FRC only for nodes that are still failing.
                var nodeSubCommDefinition = filteredAddress.Select(address => new FrcNodeSubCommandsDefinition { Address = address, ResponseTimes = basicResponseTimes, SupportedFrcCommands = this.BasicSubCommands }).ToArray();

                this.m_FrcManager.CreateFrcSegments(nodeSubCommDefinition);

                this.m_FrcManager.FrcBatch(null);

                // Cleared before classification so it holds only this pass's failures, which then
                // become the next pass's address list.
                unreachableList.Clear();

                for (var i = 0; i < filteredAddress.Length; i++)
                {
                    var deviceParam = this.GetDeviceParameters(filteredAddress[i]);
                    if (deviceParam != null)
                    {
                        deviceParamsList.Add(deviceParam);
                    }
                    else
                    {
                        unreachableList.Add(filteredAddress[i]);
                    }
                }

                filteredAddress = unreachableList.ToArray();
                // Stops early once every node has answered: for example, with 5 bonded nodes, 4
                // read on pass 1 and the 5th read on pass 2 end the loop with no unreachable
                // nodes.
                if (unreachableList.Count == 0)
                {
                    break;
                }
            }

            unreachableNodesArray = unreachableList.ToArray();
            return deviceParamsList.ToArray();
        }

        /// <summary>
        /// Decodes one node's configuration values from the FRC manager, so FrcBatch must have run
        /// first. Returns null, which ReadConfiguration counts as unreachable, if any read throws
        /// or if the device type or version is 0.
        /// </summary>
        private IqrfDeviceParameters GetDeviceParameters(byte address)
        {
            try
            {
                var retVal = new IqrfDeviceParameters();

                retVal.Address = address;
                var lsb = this.m_FrcManager.GetUInt16ValueFromMemoryMap(address, (byte)FrcConfigSubCommandSet.SerialNumberLowWord);
                var msb = this.m_FrcManager.GetUInt16ValueFromMemoryMap(address, (byte)FrcConfigSubCommandSet.SerialNumberHighWord);
                // Joins two 16-bit words into the module id: high word 0x0001 and low word 0x0002
                // give 0x00010002.
                retVal.ModuleId = (uint)(msb << 16) | lsb;

                retVal.DeviceType = (IqrfDeviceType)this.m_FrcManager.GetUInt16ValueFromMemoryMap(address, (byte)FrcConfigSubCommandSet.HwPid);

                retVal.DeviceVersion = this.m_FrcManager.GetUInt16ValueFromMemoryMap(address, (byte)FrcConfigSubCommandSet.HwPidVer);

                if (retVal.DeviceType == 0 ||
                    retVal.DeviceVersion == 0)
                {
                    return null;
                }
                return retVal;
            }
            catch
            {
                return null;
            }
        }

        public void BondDevice()
        {
            // Sends the pooled bond request with whatever field values it holds; the response is
            // read and discarded.
            DpaFramePool.GetRsp<BondNodeReq, BondNodeRsp>(this.m_ChannelId);
        }

        public void UnBondDevice(byte address)
        {
            // Sets BondAddr on the pool's shared request instance before it is written, so the
            // value stays on that instance until the next call sets it.
            DpaFramePool.GetRsp<RemoveBondedNodeReq, RemoveBondedNodeRsp>(this.m_ChannelId, req => req.BondAddr = address);
        }

        public void Discovery()
        {
            DpaFramePool.GetRsp<RunDiscoveryReq, RunDiscoveryRsp>(this.m_ChannelId);
        }
    }

}
