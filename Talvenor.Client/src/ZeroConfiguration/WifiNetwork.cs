/*
 * Immutable Wi-Fi name and password pair, copied into the zero-configuration packet sent to a
 * device.
 */
namespace Talvenor.Client.ZeroConfiguration
{
    public class WifiNetwork
    {
        public WifiNetwork(string name, string password)
        {
            this.Name = name;
            this.Password = password;
        }

        /// The name of this Wi-Fi network
        public string Name { get; }

        public string Password { get; }
    }
}
