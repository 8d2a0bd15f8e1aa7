/*
 * Splits nodes, per FRC subcommand, into segments small enough for one selective FRC request. It
 * then sends those requests over one channel and collects the results into a per-subcommand memory
 * block plus per-node timestamps, which parsers read through FrcMemoryMap and FrcTimeStampMap.
 * CreateFrcSegments must run before FrcBatch or SelectiveFrcBatch; otherwise nothing is sent. The
 * manager also tracks the last response time set on the channel, so the set-params request is sent
 * only when that time changes.
 */
using Telnevia.Iqrf.Lib.DpaProtocol;
using Telnevia.Iqrf.Lib.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telnevia.Iqrf.Lib.Communication.Shared
{
	internal class IqrfFrcManager
	{
		public Dictionary<byte, byte[]> FrcMemoryMap { get; private set; }
		public Dictionary<FrcNodeAddressSubCommandPair, DateTime> FrcTimeStampMap { get; private set; }

		private Dictionary<byte, List<FrcSegment>> m_FrcSegments = new Dictionary<byte, List<FrcSegment>>();
		private byte[] m_FrcPayloadTemp = new byte[FrcSendRsp.MaxFrcDataLength];
		private byte[] m_FrcExtraResultTemp = new byte[FrcExtraResultRsp.MaxFrcExtraLength];
		/// <summary>
		/// Starts as Unknown, so the first segment with a known time always sends a set-params
		/// request.
		/// </summary>
		private FrcResponseTimeEnum m_LastFrcResponseTime;
		private int m_ChannelId;

		public IqrfFrcManager(int channelId)
		{
			FrcMemoryMap = new Dictionary<byte, byte[]>();
			FrcTimeStampMap = new Dictionary<FrcNodeAddressSubCommandPair, DateTime>();
			m_LastFrcResponseTime = FrcResponseTimeEnum.Unknown;
			m_ChannelId = channelId;
		}

		/// <summary>
		/// The indexer throws KeyNotFoundException until a batch has created the block for this
		/// subcommand. The offset follows the same 2 × address layout the parsers use.
		/// </summary>
		public UInt16 GetUInt16ValueFromMemoryMap(byte address, byte subCommand)
		{
			var arr = FrcMemoryMap[subCommand];
			return BinaryParser.GetUInt16FromBuffer(arr, 2 * address, BinaryEncoding.LittleEndian);
		}

		private void AddFrcSegment(byte frcId, FrcSegment segment)
		{
			List<FrcSegment> segList;
			if (!m_FrcSegments.TryGetValue(frcId, out segList))
			{
				segList = new List<FrcSegment>();
				m_FrcSegments.Add(frcId, segList);
			}
			segList.Add(segment);
		}

		public void CreateFrcSegments(FrcNodeSubCommandsDefinition[] nodeSubcommandDef)
		{
			// Only the segments are rebuilt. Memory blocks and timestamps from earlier batches
			// stay.
			m_FrcSegments.Clear();
			// A subcommand shared by several nodes is collected once.
			var subCommands = new HashSet<byte>();
			for (int i = 0; i < nodeSubcommandDef.Length; i++) {
				for (int j = 0; j < nodeSubcommandDef[i].SupportedFrcCommands.Length; j++) {
					subCommands.Add(nodeSubcommandDef[i].SupportedFrcCommands[j]);
				}
			}

			foreach (var subCommand in subCommands) {
				var nodesSupportingCurrFrcCommand = nodeSubcommandDef.Where(cDef => cDef.SupportedFrcCommands.Contains(subCommand)).ToArray();
				// Throws for a code outside the user ranges, leaving only the segments built so
				// far.
				var commandInfo = FrcUserCommandInfo.GetFrcInfo(subCommand);
				if (nodesSupportingCurrFrcCommand.Length > 0) {
					// 30 bytes give 240 selection bits, one for each address 0–239.
					var selectionArray = new byte[30];
					var addressList = new List<byte>();
					var currNodeCounter = 0;
					var currFrcResponseTime = FrcResponseTimeEnum.Unknown;
					foreach (var nodeDef in nodesSupportingCurrFrcCommand) {
						addressList.Add(nodeDef.Address);
						// For example, address 13 sets bit 5 of byte 1.
						selectionArray[nodeDef.Address / 8] |= (byte)(1 << (nodeDef.Address % 8));
						currNodeCounter++;
						var position = Array.IndexOf(nodeDef.SupportedFrcCommands, subCommand);
						// The response time is looked up by the subcommand's position, so
						// ResponseTimes must be at least as long as SupportedFrcCommands.
						var nodeFrcResponseTime = nodeDef.ResponseTimes[position];
						// Larger enum values stand for longer times, so the segment takes its
						// slowest node's time. For example, 640 ms (0x20) and 1280 ms (0x30) give
						// 0x30.
						if (currFrcResponseTime == FrcResponseTimeEnum.Unknown || nodeFrcResponseTime > currFrcResponseTime) // higher response time needed
							currFrcResponseTime = nodeFrcResponseTime;
						// For example, 70 nodes on a two-byte subcommand (limit 30) yield segments
						// of 30 and 30 here, and the last 10 are handled after the loop.
						if (currNodeCounter >= commandInfo.MaxNodesInResponse) {
							FrcSegment segment = new FrcSegment() {
								FrcSubCommand = subCommand,
								ValueLength = commandInfo.ValueLength,
								NodesCount = currNodeCounter,
								SelectionArray = selectionArray,
								FrcResponseTime = currFrcResponseTime,
								AddressArray = addressList.ToArray()
							};
							AddFrcSegment(subCommand, segment);
							addressList.Clear();
							// A fresh array is needed because the previous one now belongs to the
							// finished segment.
							selectionArray = new byte[30];
							currNodeCounter = 0;
							currFrcResponseTime = FrcResponseTimeEnum.Unknown;
						}
					}
					if (currNodeCounter > 0) {
						FrcSegment segment = new FrcSegment() {
							FrcSubCommand = subCommand,
							ValueLength = commandInfo.ValueLength,
							NodesCount = currNodeCounter,
							SelectionArray = selectionArray,
							FrcResponseTime = currFrcResponseTime,
							AddressArray = addressList.ToArray()
						};
						AddFrcSegment(subCommand, segment);
					}
				}
			}
		}

		public void FrcBatch(TimerWrapperEventArgs eventArgs = null)
		{
			// Runs every subcommand, each with all of its segments in turn.
			foreach (var kvp in m_FrcSegments) {
				CommunicateOneSubcommand(kvp.Key, kvp.Value, eventArgs);
			}
		}

		/// <summary>
		/// Codes without segments are skipped. A code listed twice is run twice.
		/// </summary>
		public void SelectiveFrcBatch(byte[] commandsBatch, TimerWrapperEventArgs eventArgs = null)
		{
			for (int i = 0; i < commandsBatch.Length; i++) {
				List<FrcSegment> segments;
				if(m_FrcSegments.TryGetValue(commandsBatch[i], out segments)){
					CommunicateOneSubcommand(commandsBatch[i], segments, eventArgs);
				}
			}
		} 


		private void CommunicateOneSubcommand(byte subCommand, List<FrcSegment> segmentList, TimerWrapperEventArgs eventArgs)
		{
			if (segmentList.Count > 0) {
				byte[] frcMemoryBlock;
				if (!FrcMemoryMap.TryGetValue(subCommand, out frcMemoryBlock)) {
					// FrcSegment.AllocMemory sizes the block from the first segment's value
					// length, and all segments of this subcommand write into it.
					frcMemoryBlock = FrcSegment.AllocMemory(segmentList[0].ValueLength);
					FrcMemoryMap.Add(subCommand, frcMemoryBlock);
				}
				else {
					// Zeroing matters because a node not filled in this run keeps no old bytes.
					// For example, the SHT2X parser then sees its flag bits clear and marks the
					// reading invalid.
					for (int j = 0; j < frcMemoryBlock.Length; j++) {
						frcMemoryBlock[j] = 0;
					}
				}
				foreach (var frcSegment in segmentList) {
					// The response time parameter is only sent when it differs from the last one
					// set on this channel, saving a round trip.
					if (frcSegment.FrcResponseTime != m_LastFrcResponseTime) {
						DpaFramePool.GetRsp<FrcSetParamsReq, FrcSetFrcParamsRsp>(m_ChannelId, req => req.FrcResponseTime = frcSegment.FrcResponseTime);
						m_LastFrcResponseTime = frcSegment.FrcResponseTime;
					}

					// A pause stops the remaining segments of this subcommand, and each later
					// subcommand in the batch also stops at its first segment. The nodes that were
					// skipped get no new timestamp.
					if (eventArgs != null && eventArgs.Pause) {
						break;
					}

					var frcRsp = DpaFramePool.GetRsp<FrcSendSelectiveReq, FrcSendSelectiveRsp>(m_ChannelId, req => {
						req.FrcSubCommand = subCommand;
						req.SelectedNodes = frcSegment.SelectionArray;
					});

					// timestamp:
					for (int i = 0; i < frcSegment.AddressArray.Length; i++) {
						// Every address in the segment is stamped with the time the send returned.
						var fasPair = new FrcNodeAddressSubCommandPair() {
							Address = frcSegment.AddressArray[i],
							SubCommand = subCommand
						};
						if (FrcTimeStampMap.ContainsKey(fasPair)) {
							FrcTimeStampMap[fasPair] = DateTime.UtcNow;
						}
						else {
							FrcTimeStampMap.Add(fasPair, DateTime.UtcNow);
						}
					}

					// The extra result is fetched right after its send, before the next segment,
					// and both payloads are merged into the block.
					if (frcSegment.NeedExtraFrcResult) {
						var frcExtraRsp = DpaFramePool.GetRsp<FrcExtraResultReq, FrcExtraResultRsp>(m_ChannelId);
						frcSegment.UpdateMemory(frcMemoryBlock, frcRsp.Payload.FrcData, frcExtraRsp.Payload.FrcData);
					}
					else {
						frcSegment.UpdateMemory(frcMemoryBlock, frcRsp.Payload.FrcData, null);
					}
				}
			}
		}

		/// <summary>
		/// Broadcasts a fixed FRC user-data pattern that carries a period value.
		/// </summary>
		public void SendSleepBroadcast(TimeSpan periode)
		{
			DpaFramePool.GetRsp<FrcSendReq, FrcSendRsp>(m_ChannelId, req => {
				req.FrcSubCommand = (byte)FrcPredefinedCommand.AcknowledgedBroadcastBits;
				req.UserData[0] = 8;
				req.UserData[1] = 2;
				req.UserData[2] = 4;
				req.UserData[3] = 0xFF;
				req.UserData[4] = 0xFF;
				// The period is counted in 2.097 s units and truncated. For example, 60 s gives
				// 28. It is stored little-endian in bytes 5 and 6.
				var periodInCycles = (UInt16)(periode.TotalSeconds / 2.097);
				BinaryParser.SetUInt16ToBuffer(req.UserData, 5, BinaryEncoding.LittleEndian, periodInCycles);
				req.UserData[7] = 15;
			});
		}
	}
}
