/*
 * Builds the coordinator request for the bonded nodes; the base class fills the address and
 * peripheral.
 */
namespace Telnevia.Iqrf.Lib.DpaProtocol
{
    /// <summary>
    /// Answered by CoordinatorGetBondedNodesRsp.
    /// </summary>
    public sealed class CoordinatorGetBondedNodesReq : CoordinatorReqBase
    {
        public CoordinatorGetBondedNodesReq()
        {
            this.CommandNumber = (byte)CoordinatorCommand.GetBondedNodes;
        }
    }
}
