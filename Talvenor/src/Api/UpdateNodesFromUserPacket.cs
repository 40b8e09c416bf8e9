/*
 * Batch sent by a user, holding a packet id, value updates and function execution requests.
 */
using System.Collections.Generic;
using Talvenor.Api.Enums;
using Talvenor.Api.Node;
using Talvenor.Api.NodeUpdates;
using Talvenor.Node;
using MessagePack;

namespace Talvenor.Api
{
    [MessagePackObject]
    public class UpdateNodesFromUserPacket : IPacket
    {
        /// <summary>
        /// Unlike the thing-side packet, the lists are stored without replacing null, so both must
        /// be non-null for ToString.
        /// </summary>
        public UpdateNodesFromUserPacket(int packetId, IReadOnlyList<ValueUpdateItem> valueUpdates, IReadOnlyList<FunctionExecutionRequestItem> functionExecutionRequests)
        {
            PacketId = packetId;
            ValueUpdates = valueUpdates;
            FunctionExecutionRequests = functionExecutionRequests;
        }

        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.UpdateNodesFromUser;

        [Key(0)]
        public int PacketId { get; }

        [Key(1)]
        public IReadOnlyList<ValueUpdateItem> ValueUpdates { get; }

        [Key(2)]
        public IReadOnlyList<FunctionExecutionRequestItem> FunctionExecutionRequests { get; }

        /// <summary>
        /// For example, packet 3 with two updates and no function calls prints "UpdateNodesFromUser
        /// id: 3 updates: 2 functionExecutions: 0".
        /// </summary>
        public override string ToString() { return $"{PacketType} id: {PacketId} updates: {ValueUpdates.Count} functionExecutions: {FunctionExecutionRequests.Count}"; }
    }
}
