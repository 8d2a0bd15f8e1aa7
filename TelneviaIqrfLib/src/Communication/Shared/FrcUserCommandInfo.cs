/*
 * Maps an FRC user subcommand to its code range, its per-node result width and the number of nodes
 * that fit in one response. GetFrcInfo scans the three ranges in order and throws
 * ArgumentException for any code outside them.
 */
using System;

namespace Telnevia.Iqrf.Lib.Communication.Shared
{
	public class FrcUserCommandInfo
	{
		public struct FrcInfoStruct
		{
			public byte Start { get; set; }
			public byte End { get; set; }
			public int MaxNodesInResponse { get; set; }
			public FrcValueLength ValueLength { get; set; }
		}

		/// <summary>
		/// The ranges do not overlap, so at most one row matches. For example, 0xF4 matches the
		/// third row, giving 30 nodes and two bytes per node.
		/// </summary>
		public static FrcInfoStruct[] FrcInfo = new FrcInfoStruct[] {
			new FrcInfoStruct() {Start = 0x40, End = 0x7F, MaxNodesInResponse = 239, ValueLength = FrcValueLength.TwoBits},
			new FrcInfoStruct() {Start = 0xC0, End = 0xDF, MaxNodesInResponse = 62, ValueLength = FrcValueLength.OneByte},
			new FrcInfoStruct() {Start = 0xF0, End = 0xFF, MaxNodesInResponse = 30, ValueLength = FrcValueLength.TwoBytes}
		};

		public static FrcInfoStruct GetFrcInfo(byte subCommand)
		{
			for (int i = 0; i < FrcInfo.Length; i++) {
				if (FrcInfo[i].Start <= subCommand && FrcInfo[i].End >= subCommand)
					return FrcInfo[i];
			}
			// Predefined codes such as 0x80 end up here.
			throw new ArgumentException(string.Format("Requested FRC subCommand is not in user command space {0}.", subCommand));
		}
	}

}
