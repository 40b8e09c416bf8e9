/*
 * Named device with its nodes, serialized in the order id, name, nodes. Nodes keeps the sequence
 * it was given, not a copy, so it is enumerated only when it is read or serialized.
 */
using System.Collections.Generic;
using MessagePack;

namespace Talvenor.Api.Node
{
    [MessagePackObject]
    public class NodeGroup
    {
        public NodeGroup(string deviceId, string deviceName, IEnumerable<PacketNode> nodes)
        {
            DeviceId = deviceId;
            DeviceName = deviceName;
            Nodes = nodes;
        }

        [Key(0)]
        public string DeviceId { get; }

        [Key(1)]
        public string DeviceName { get; }

        [Key(2)]
        public IEnumerable<PacketNode> Nodes { get; }
    }
}
