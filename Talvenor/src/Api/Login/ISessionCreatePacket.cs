namespace Talvenor.Api.Login
{
    /// <summary>
    /// This packet is send on Client (Thing or User) Login and creates the mqtt communication channels for this session
    /// </summary>
    public interface ISessionCreatePacket : IPacket
    {
        /// <summary>
        /// This is the device the user wants to login as. Is not required for the device login.
        /// </summary>
        string ThingToken { get; set; }

        /// <summary>
        /// If this login is for a session with a already running client, but the session might temporarily be lost, you can resume this session by using the login token
        /// </summary>
        string LoginToken { get; set; }
    }
}
