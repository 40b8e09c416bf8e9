/*
 * Identifies a node by its device token and node name, which MessagePack serializes as keys 0 and
 * 1. Both strings take part in equality, compared ordinally. The class overrides Equals and
 * GetHashCode and also serves as its own IEqualityComparer.
 */
using System.Collections.Generic;
using Talvenor.Serialization;
using MessagePack;

namespace Talvenor.Node
{
    [MessagePackObject]
    public class NodeId : IEqualityComparer<NodeId>
    {
        public NodeId(string deviceId, string nodeName)
        {
            DeviceId = deviceId;
            NodeName = nodeName;
        }

        [Key(0)]
        public string DeviceId { get; }

        [Key(1)]
        public string NodeName { get; }

        /// <summary>
        /// A null other gives false; null strings on both sides count as equal.
        /// </summary>
        public bool IsEqual(NodeId other)
        {
            if (other == null)
            {
                return false;
            }

            return string.Equals(DeviceId, other.DeviceId) && string.Equals(NodeName, other.NodeName);
        }

        /// <summary>
        /// x must not be null, since its IsEqual is called; a null y just gives false.
        /// </summary>
        public bool Equals(NodeId x, NodeId y)
        {
            return x.IsEqual(y);
        }

        public int GetHashCode(NodeId obj)
        {
            // Unlike the override below, this throws if either string is null.
            return obj.DeviceId.GetHashCode() ^ obj.NodeName.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if ((obj is NodeId item) == false)
            {
                return false;
            }

            if (DeviceId == item.DeviceId && NodeName == item.NodeName)
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            var hashCode = -51073604;
            // Null strings hash as 0 here, so an id without a token still hashes.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DeviceId);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(NodeName);
            return hashCode;
        }

        public override string ToString()
        {
            // A token "dev" and name "temp" give "dev:temp".
            return DeviceId + ":" + NodeName;
        }
    }
}
