/*
 * Batch of changes sent from a thing, identified by a packet id. It can hold new node groups,
 * removed node ids, value updates, update results and function responses. Every list is optional,
 * and IsEmpty reports when none of the five holds anything.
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
    public class UpdateNodesFromThingPacket : IPacket
    {
        public UpdateNodesFromThingPacket(
            int packetId, 
            IReadOnlyList<NodeGroup> newNodes = null, 
            IReadOnlyList<NodeId> removedNodes = null, 
            IReadOnlyList<ValueUpdateItem> valueUpdates = null, 
            IReadOnlyList<NodeUpdateResultItem> updateResults = null,
            IReadOnlyList<FunctionExecutionResponseItem> functionExecutionResponses = null)
        {
            // Each null list is replaced by a shared zero-length static array. This means IsEmpty
            // and ToString can read Count without null checks.
            PacketId = packetId;
            NewNodes = newNodes ?? EmptyNewNodes;
            RemovedNodes = removedNodes ?? EmptyRemovedNodes;
            ValueUpdates = valueUpdates ?? EmptyValueUpdates;
            UpdateResults = updateResults ?? EmptyUpdateResults;
            FunctionExecutionResponses = functionExecutionResponses ?? EmptyFunctionResponses;
        }

        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.UpdateNodesFromThing;

        [Key(0)]
        public int PacketId { get; }

        [Key(1)]
        public IReadOnlyList<NodeGroup> NewNodes { get; }

        [Key(2)]
        public IReadOnlyList<NodeId> RemovedNodes { get; }

        [Key(3)]
        public IReadOnlyList<ValueUpdateItem> ValueUpdates { get; }

        [Key(4)]
        public IReadOnlyList<NodeUpdateResultItem> UpdateResults { get; }

        [Key(5)]
        public IReadOnlyList<FunctionExecutionResponseItem> FunctionExecutionResponses { get; }

        /// <summary>
        /// IsEmpty is left out of serialization because it is computed from the five lists.
        /// </summary>
        [IgnoreMember]
        public bool IsEmpty => NewNodes.Count == 0 && RemovedNodes.Count == 0 && ValueUpdates.Count == 0 && UpdateResults.Count == 0 && FunctionExecutionResponses.Count == 0;

        /// <summary>
        /// These empty arrays are shared by all instances; being zero-length, they cannot be
        /// changed through the IReadOnlyList view.
        /// </summary>
        private static readonly NodeGroup[] EmptyNewNodes = new NodeGroup[0];

        private static readonly NodeId[] EmptyRemovedNodes = new NodeId[0];

        private static readonly ValueUpdateItem[] EmptyValueUpdates = new ValueUpdateItem[0];

        private static readonly NodeUpdateResultItem[] EmptyUpdateResults = new NodeUpdateResultItem[0];

        private static readonly FunctionExecutionResponseItem[] EmptyFunctionResponses = new FunctionExecutionResponseItem[0];

        /// <summary>
        /// Lists only the non-empty parts. For example, 2 value updates and 1 removed node give
        /// "UpdateNodesFromThing updates: 2, removed : 1". An empty packet gives the type followed
        /// by a trailing space.
        /// </summary>
        public override string ToString()
        {
            var contents = new List<string>();
            if (ValueUpdates.Count > 0)
                contents.Add($"updates: {ValueUpdates.Count}");

            if (NewNodes.Count > 0)
                contents.Add($"new : {NewNodes.Count}");

            if (RemovedNodes.Count > 0)
                contents.Add($"removed : {RemovedNodes.Count}");

            if (UpdateResults.Count > 0)
                contents.Add($"updateResults : {UpdateResults.Count}");

            if (FunctionExecutionResponses.Count > 0)
                contents.Add($"function responses: {FunctionExecutionResponses.Count}");

            return $"{PacketType} " + string.Join(", ", contents);
        }
    }
}
