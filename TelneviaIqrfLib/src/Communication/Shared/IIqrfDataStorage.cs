/*
 * Receives one value together with the address of the node that produced it.
 */
namespace Telnevia.Iqrf.Lib.Communication.Shared
{
	public interface IIqrfDataStorage
	{
		void AddData(IqrfDeviceValue value, byte address);
	}
}
