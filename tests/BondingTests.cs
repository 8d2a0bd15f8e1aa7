using System;
using System.Linq;
using IqrfNetworkStub;
using Telnevia.Iqrf.Lib.Communication;
using Xunit;

namespace IqrfTests
{
    /// <summary>
    /// Tests in one xunit collection run one after another, so two tests never share the static
    /// DpaFramePool.
    /// </summary>
    [Collection("DpaFramePool")]
    public class BondingTests
    {
        /// <summary>
        /// Node 1 is bonded and answers, node 4 is bonded but silent, and module 0x8100A005 at 9 is
        /// unbonded and waiting.
        /// </summary>
        const string Network =
            "1 0 0 0 0 0 0 0 1 0x0101 1 0x8100A001\n" +
            "4 0 0 0 0 0 0 1 1 0x8001 1 0x8100A004\n" +
            "9 0 0 0 0 0 0 0 0 0x8001 2 0x8100A005\n";

        static byte[] Listed(IqrfConfigCommunicator communicator)
        {
            return communicator.ReadConfiguration(out byte[] unreachable).Select(d => d.Address).ToArray();
        }

        [Fact]
        public void BondedDeviceIsListed()
        {
            using (Stand.Start(out string port, Network))
            {
                var communicator = new IqrfConfigCommunicator(LibraryJobsTests.RegisterChannel(port));

                communicator.BondDevice();

                var device = communicator.ReadConfiguration(out byte[] unreachable).Single(d => d.ModuleId == 0x8100A005);
                // 2 is the lowest free address, as 1 and 4 are bonded.
                Assert.Equal(2, device.Address);
            }
        }

        [Fact]
        public void UnBondedDeviceIsNoLongerListed()
        {
            using (Stand.Start(out string port, Network))
            {
                var communicator = new IqrfConfigCommunicator(LibraryJobsTests.RegisterChannel(port));
                // Node 4 is bonded but silent, so only node 1 is listed.
                Assert.Equal(new byte[] { 1 }, Listed(communicator));

                communicator.UnBondDevice(1);

                Assert.Empty(Listed(communicator));
            }
        }

        [Fact]
        public void DiscoveryFindsAnsweringNodesAndBondingNeedsAWaitingNode()
        {
            using (CoordinatorStub stub = Stand.Start(out string port, Network))
            {
                var communicator = new IqrfConfigCommunicator(LibraryJobsTests.RegisterChannel(port));

                communicator.Discovery();
                Assert.Equal(new[] { 1 }, stub.Nodes.Where(n => n.Discovered).Select(n => n.Address));

                communicator.BondDevice();
                var error = Assert.Throws<ArgumentException>(() => communicator.BondDevice());
                Assert.Equal("Response error : ErrorFail", error.Message);
            }
        }
    }
}
