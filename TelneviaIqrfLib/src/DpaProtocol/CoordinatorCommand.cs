/*
 * Command codes for the coordinator, numbered consecutively from 0x00 to 0x11, plus PeripheralInfo
 * at 0x3F.
 */
namespace Telnevia.Iqrf.Lib.DpaProtocol
{
	public enum CoordinatorCommand : byte
	{
		GetAddressingInformation = 0x00,
		GetDiscoveredNodes = 0x01,
		GetBondedNodes = 0x02,
		ClearAllBonds = 0x03,
		BondNode = 0x04,
		RemoveBondedNode = 0x05,
		RebondNode = 0x06,
		RunDiscovery = 0x07,
		SetDpaParam = 0x08,
		SetHops = 0x09,
		GetDiscoveryData = 0x0A,
		Backup = 0x0B,
		Restore = 0x0C,
		AuthorizeBond = 0x0D,
		Bridge = 0x0E,
		ReadRemotelyBondedModuleId = 0x0F,
		ClearRemotlyBondedModuleId = 0x10,
		EnableRemoteBonding = 0x11,
		PeripheralInfo = 0x3F
	}
}
