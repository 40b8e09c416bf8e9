/*
 * Converts between the in-memory node model and the packet form sent on the wire. ToNodeGroups
 * groups nodes by the token of the thing that owns them and turns each group into a NodeGroup of
 * PacketNodes. ToNodeList goes the other way: it builds a new Thing for each group and rebuilds
 * each node from its type and attributes. Range and enum nodes carry their extra limits in a
 * separate attributes object, and both directions depend on it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Talvenor.Api.Node;
using Talvenor.Node;

namespace Talvenor.Api.Helpers
{
    public static class ConversionHelpers
    {
        /// <summary>
        /// ToList materializes the projection so the result can be indexed and is not re-run on
        /// each enumeration.
        /// </summary>
        private static IReadOnlyList<PacketNode> ToPacketNodes(this IEnumerable<ITalvenorNode> nodes)
        {
            return nodes.Select(ToPacketNode).ToList();
        }

        /// <summary>
        /// Attributes stay null for basic-value and function nodes. Only range and enum nodes get
        /// an attributes object, and ToTalvenorNode casts it back according to the same node type.
        /// </summary>
        private static PacketNode ToPacketNode(ITalvenorNode talvenorNode)
        {
            INodeAttributes attributes = null;

            if (talvenorNode.Type == NodeType.Range)
            {
                var rangeNode = (RangeNode) talvenorNode;
                attributes = new RangeNodeAttributes(rangeNode.MinimumValue, rangeNode.MaximumValue, rangeNode.Step);
            }

            if (talvenorNode.Type == NodeType.Enum)
            {
                var enumNode = (EnumNode) talvenorNode;
                attributes = new EnumNodeAttributes(enumNode.AllowedValues);
            }

            return new PacketNode(
                talvenorNode.Name,
                talvenorNode.UnitType,
                talvenorNode.Type,
                attributes,
                talvenorNode.IsReadOnly,
                talvenorNode.Value,
                talvenorNode.Kind
            );
        }

        /// <summary>
        /// Picks the concrete node class from the packet's type. For Range and Enum it casts
        /// NodeAttributes to the matching class, so attributes of the wrong class throw
        /// InvalidCastException, and null attributes fail when a member is read. Function nodes are
        /// rebuilt without value or unit. Any other type throws InvalidEnumArgumentException.
        /// </summary>
        private static ITalvenorNode ToTalvenorNode(this PacketNode node, Thing device)
        {
            switch (node.Type)
            {
                case NodeType.BasicValue:
                    return new TalvenorNode(node.Name, node.Value, node.Unit, node.IsReadOnly, node.Kind, device);
                case NodeType.Range:
                    var nodeAttrRange = (RangeNodeAttributes) node.NodeAttributes;
                    return new RangeNode(node.Name, node.Value, nodeAttrRange.Minimum,
                        nodeAttrRange.Maximum, nodeAttrRange.Step, node.Unit, node.Kind, node.IsReadOnly, device);
                case NodeType.Enum:
                    var nodeAttrEnum = (EnumNodeAttributes) node.NodeAttributes;
                    return new EnumNode(
                        node.Name, node.Value, nodeAttrEnum.AllowedValues, node.Unit, node.IsReadOnly, node.Kind, device);
                case NodeType.Function:
                    return new NodeFunction(node.Name, null, node.Kind, device);
                default:
                    throw new InvalidEnumArgumentException();
            }
        }

        public static IReadOnlyList<NodeGroup> ToNodeGroups(this IReadOnlyList<ITalvenorNode> nodes)
        {
            // Groups by Thing.Token, so nodes with different Thing objects but the same token end
            // up in one group, named after the first node's Thing.
            var nodesByThing = nodes.GroupBy(n => n.Thing.Token);
            var result = new List<NodeGroup>();

            foreach (var nodesFromOneThing in nodesByThing)
            {
                // GroupBy yields no empty groups, so a node is found for every group.
                var node = nodesFromOneThing.FirstOrDefault();
                if (node != null)
                {
                    var device = node.Thing;

                    var nodeGroup = new NodeGroup(device.Token, device.Name,
                        ToPacketNodes(nodesFromOneThing));
                    result.Add(nodeGroup);
                }
            }

            return result;
        }

        public static IReadOnlyList<ITalvenorNode> ToNodeList(this IReadOnlyList<NodeGroup> groups)
        {
            var result = new List<ITalvenorNode>();

            foreach (var group in groups)
            {
                // Each group gets its own new Thing, which all of that group's nodes share. Two
                // groups with the same id therefore produce two separate Thing objects.
                var device = new Thing(group.DeviceId, group.DeviceName);

                foreach (var node in group.Nodes)
                {
                    result.Add(ToTalvenorNode(node, device));
                }
            }

            return result;
        }
    }
}
