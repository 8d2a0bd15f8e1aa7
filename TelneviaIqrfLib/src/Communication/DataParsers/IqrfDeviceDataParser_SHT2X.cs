/*
 * Turns the FRC memory blocks of two two-byte subcommands into one humidity and one temperature
 * reading for a single node address, then hands both readings to a storage. ParseFrcResponse must
 * run before GetValues. Until it runs, both readings are reported as invalid with default
 * timestamps. A reading is valid only when three things hold: its block exists, the top two bits
 * of the node's 16-bit word are both set, and frcTimeStampMap holds an entry for this node and
 * subcommand.
 */
using Telnevia.Iqrf.Lib.Communication.Shared;
using Telnevia.Iqrf.Lib.DpaProtocol;
using Telnevia.Iqrf.Lib.Shared;
using System;
using System.Collections.Generic;

namespace Telnevia.Iqrf.Lib.Communication.DataParsers {
	/// <summary>
	/// Subcommand codes 0xF4 and 0xF5, which fall in the two-byte user range 0xF0–0xFF.
	/// </summary>
	public enum SHT2X_Values : byte {
		Temperature = 244,
		Humidity = 245
	}

	class IqrfDeviceDataParser_SHT2X : IIqrfDeviceDataParser
	{
		private IqrfDeviceValueInfo HumidityValueInfo = new IqrfDeviceValueInfo() { Name = "Humidity", Unit = "%RH" };
		private IqrfDeviceValueInfo TemperatureValueInfo = new IqrfDeviceValueInfo() { Name = "Temperature", Unit = "°C" };

		private float m_Humidity;
		private float m_Temperature;
		private DateTime m_HumidityTimeStamp;
		private DateTime m_TemperatureTimeStamp;
		private bool m_HumidityValid;
		private bool m_TemperatureValid;
		private byte m_Address;
		/// <summary>
		/// There is one entry per supported subcommand, and both entries are equal, so the order of
		/// the pairing does not matter. The static array is returned as is to every caller.
		/// </summary>
		private static FrcResponseTimeEnum[] m_FrcResponseTime = new FrcResponseTimeEnum[]{FrcResponseTimeEnum.ResponseIn640ms, FrcResponseTimeEnum.ResponseIn640ms};

		public IqrfDeviceDataParser_SHT2X(byte address) {
			m_Address = address;
			m_HumidityValid = false;
			m_TemperatureValid = false;
		}

		public void GetValues(IIqrfDataStorage storage)
		{
			// Both readings are always added, invalid ones included, with IsValidValue telling the
			// storage which is which.
			storage.AddData(new IqrfDeviceValue() {
				TimeStamp = m_HumidityTimeStamp,
				Value = m_Humidity,
				ValueInfo = HumidityValueInfo,
				IsValidValue = m_HumidityValid
			}, m_Address);
			storage.AddData(new IqrfDeviceValue() {
				TimeStamp = m_TemperatureTimeStamp,
				Value = m_Temperature,
				ValueInfo = TemperatureValueInfo,
				IsValidValue = m_TemperatureValid
			}, m_Address);
		}

		public void ParseFrcResponse(Dictionary<byte, byte[]> frcMemoryMap, Dictionary<FrcNodeAddressSubCommandPair, DateTime> frcTimeStampMap)
		{
			byte[] arr;
			if (frcMemoryMap.TryGetValue((byte)SHT2X_Values.Humidity, out arr)) {
				// Each node owns a two-byte slot at offset 2 × address, low byte first. For
				// example, address 3 reads bytes 6 and 7.
				UInt16 raw_value = BinaryParser.GetUInt16FromBuffer(arr, 2 * m_Address, BinaryEncoding.LittleEndian);
				// Both top bits must be set. For example, 0xE000 passes and leaves 0x2000 = 8192,
				// which gives -6 + 8192 × 125/16384 = 56.5 %RH.
				if ((raw_value & 0xC000) == 0xC000) {
					raw_value = (UInt16)(raw_value ^ 0xC000);        //MSB=11-->OKAY
					m_Humidity = (float)(-6 + (0.00762939453125 * raw_value));
					m_HumidityValid = true;
				}
				else {
					// The previous m_Humidity value is kept but is now flagged invalid.
					m_HumidityValid = false;
				}
				// A node never timestamped for this subcommand, when the block exists from other
				// nodes only, has no valid value.
				if (!frcTimeStampMap.TryGetValue(new FrcNodeAddressSubCommandPair() {
					Address = m_Address,
					SubCommand = (byte)SHT2X_Values.Humidity
				}, out m_HumidityTimeStamp)) {
					m_HumidityValid = false;
				}
			}
			else {
				m_HumidityValid = false;
			}

			// Same rules as for humidity. For example, 0xD900 leaves 0x1900 = 6400, which gives
			// -46.85 + 6400 × 0.01072509765625 ≈ 21.79 °C.
			if (frcMemoryMap.TryGetValue((byte)SHT2X_Values.Temperature, out arr)) {
				UInt16 raw_value = BinaryParser.GetUInt16FromBuffer(arr, 2 * m_Address, BinaryEncoding.LittleEndian);
				if ((raw_value & 0xC000) == 0xC000) {
					raw_value = (UInt16)(raw_value ^ 0xC000);
					m_Temperature = (float)(-46.85 + (0.01072509765625 * raw_value));
					m_TemperatureValid = true;
				}
				else {
					m_TemperatureValid = false;
				}
				if (!frcTimeStampMap.TryGetValue(new FrcNodeAddressSubCommandPair() {
					Address = m_Address,
					SubCommand = (byte)SHT2X_Values.Temperature
				}, out m_TemperatureTimeStamp)) {
					m_TemperatureValid = false;
				}
			}
			else {
				m_TemperatureValid = false;
			}
		}

		public FrcResponseTimeEnum[] GetFrcResponseTime()
		{
			return m_FrcResponseTime;
		}

		public byte[] GetSupportedFrcSubCommands()
		{
 			// Enum.GetValues returns an SHT2X_Values array in ascending value order (244, 245),
 			// and the runtime allows it to be cast to its underlying byte[] type.
 			return (byte[])Enum.GetValues(typeof(SHT2X_Values));
		}
	}
}
