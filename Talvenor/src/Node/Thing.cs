namespace Talvenor.Node
{
    /// <summary>
    /// A thing known by its token and name, as rebuilt from a node group of a packet.
    /// </summary>
    public class Thing : IThing
    {
        public Thing(string token, string name)
        {
            Token = token;
            Name = name;
        }

        public string Token { get; }

        public string Name { get; }
    }
}
