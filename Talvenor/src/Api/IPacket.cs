/*
 * Declares the common packet interface and registers each concrete packet class as a MessagePack
 * union member. An IPacket is therefore serialized together with an integer code and deserialized
 * back into the matching class. Each packet class reports its kind through PacketType, so handlers
 * can switch on the enum instead of testing runtime types.
 */
using Talvenor.Api.Enums;
using Talvenor.Api.Firmware;
using Talvenor.Api.Login;
using Talvenor.Api.Node;
using Talvenor.Api.ThingManagement;
using Talvenor.Api.ZeroConfiguration;
using MessagePack;

namespace Talvenor.Api
{
    // Union codes are the type codes on the wire and mirror TalvenorPacketType; change both
    // together and never reuse a code.
    [Union(0, typeof(HeartbeatPacket))]
    [Union(1, typeof(UpdateNodesFromThingPacket))]
    [Union(3, typeof(UpdateNodesFromUserPacket))]
    [Union(2, typeof(UpdateNodesFromUserAck))]
    [Union(4, typeof(AckToThingPacket))]
    [Union(5, typeof(UserSessionCreateAckPacket))]
    [Union(6, typeof(UpdateClientNodeSubscriptionPacket))]

    // Session or login
    [Union(7, typeof(ThingSessionCreatePacket))]
    [Union(8, typeof(UserSessionCreatePacket))]
    [Union(9, typeof(ThingSessionCreateAckPacket))]
    [Union(10, typeof(ClientReceivedSessionCreateAckPacket))]

    // Thing Management
    [Union(11, typeof(AddThingPacket))]
    [Union(12, typeof(AddThingResponsePacket))]
    [Union(13, typeof(GetThingListPacket))]
    [Union(14, typeof(GetThingListResponsePacket))]
    [Union(15, typeof(RemoveThingPacket))]
    [Union(16, typeof(RemoveThingResponsePacket))]
    [Union(17, typeof(LogoutPacket))]

    // Misc
    [Union(18, typeof(ProtocolViolationPacket))]

    // Firmware
    [Union(19, typeof(UpdateFirmwareFromUserPacket))]
    [Union(20, typeof(UpdateFirmwareToThingPacket))]
    [Union(21, typeof(UpdateFirmwareDataAck))]
    [Union(22, typeof(UpdateFirmwareDataAckToUserPacket))]
    [Union(23, typeof(UpdateFirmwareCommitFromUserPacket))]
    [Union(24, typeof(UpdateFirmwareCommitToThingPacket))]
    [Union(25, typeof(UpdateFirmwareBeginFromUserPacket))]
    [Union(26, typeof(UpdateFirmwareBeginToThingPacket))]

    // ZeroConfiguration
    [Union(27, typeof(ZeroConfiguration.ZeroConfigurationPacket))]
    [Union(28, typeof(ZeroConfigurationResponsePacket))]

    public interface IPacket
    {
        // The implementations shown return a constant marked IgnoreMember, so the kind travels as
        // the union code on the wire rather than as a serialized field.
        TalvenorPacketType PacketType { get; }
    }
}
