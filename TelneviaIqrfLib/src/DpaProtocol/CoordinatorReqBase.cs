namespace Telnevia.Iqrf.Lib.DpaProtocol
{
    /// <summary>
    /// Requests to the coordinator peripheral of the coordinator itself.
    /// </summary>
    public class CoordinatorReqBase : RequestBase
    {
        public CoordinatorReqBase()
        {
            this.NodeAddress = (ushort)ReservedAddress.Coordinator;
            this.PeripheralNumber = PeripheralTypes.Coordinator;
        }
    }
}
