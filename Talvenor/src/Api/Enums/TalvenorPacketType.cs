/*
 * Defines the numeric packet kinds used on the wire and the possible outcomes of a session login.
 * The packet numbers are the same codes that IPacket registers as union members, so a value here
 * identifies which packet class a serialized message carries.
 */
namespace Talvenor.Api.Enums
{
    public enum TalvenorPacketType
    {
        Heartbeat = 0,
        UpdateNodesFromThing = 1,
        AckToClient = 2,
        UpdateNodesFromUser = 3,
        AckToDevice = 4,
        ClientSessionCreateAck = 5,
        UpdateClientNodeSubscription = 6,
        ThingSessionCreate = 7,
        UserSessionCreate = 8,
        ThingSessionCreateAck = 9,
        ClientReceivedCreateSessionAck = 10,
        AddThingPacket = 11,
        AddThingResponse = 12,
        GetThingList = 13,
        GetThingListResponse = 14,
        RemoveThing = 15,
        RemoveThingResponse = 16,
        Logout = 17,
        ProtocolViolation = 18,
        UpdateFirmwareFromUser = 19,
        UpdateFirmwareToThing = 20,
        UpdateFirmwareDataAck = 21,
        UpdateFirmwareDataAckToUser = 22,
        UpdateFirmwareCommitFromUser = 23,
        UpdateFirmwareCommitToThing = 24,
        UpdateFirmwareBeginFromUser = 25,
        UpdateFirmwareBeginToThing = 26,
        ZeroConfiguration = 27,
        ZeroConfigurationResponse = 28
    }

    /// <summary>
    /// Outcome of a session login, carried in the Type field of session-create acknowledgement
    /// packets.
    /// </summary>
    public enum LoginResponseType
    {
        Success = 0,
        InvalidCredentials = 1,
        Error = 2,
        ProtocolViolation =3
    }
}
