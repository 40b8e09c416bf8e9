/*
 * Packet that turns node subscriptions for a client on or off with one flag at key 0. For example,
 * false prints "UpdateClientNodeSubscription subscriptionsEnabled: False".
 */
using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api
{
    [MessagePackObject]
    public class UpdateClientNodeSubscriptionPacket : IPacket
    {
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.UpdateClientNodeSubscription;

        public UpdateClientNodeSubscriptionPacket(bool subscriptionsEnabled)
        {
            SubscriptionsEnabled = subscriptionsEnabled;
        }

        [Key(0)]
        public bool SubscriptionsEnabled { get; }

        public override string ToString() { return $"{PacketType} subscriptionsEnabled: {SubscriptionsEnabled}"; }
    }
}
