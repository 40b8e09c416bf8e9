// Stands in for Plugin.DeviceInfo: CrossDeviceInfo.Current.Id, the device's id, stable on this machine.
// Like Android's id it is 16 hex digits: taken from a hash of /etc/machine-id, or where that is missing from a random id kept in device-id.json in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Plugin.DeviceInfo.Abstractions;
using PluginStandIns;

namespace Plugin.DeviceInfo.Abstractions
{
    public interface IDeviceInfo
    {
        string Id { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        private static readonly Lazy<IDeviceInfo> LazyCurrent = new Lazy<IDeviceInfo>(() => new DeviceInfoImplementation());

        public static IDeviceInfo Current => LazyCurrent.Value;
    }

    internal class DeviceInfoImplementation : IDeviceInfo
    {
        private const string MachineIdFile = "/etc/machine-id";
        private const string StoredIdFile = "device-id.json";
        private const string StoredIdKey = "Id";

        private readonly Lazy<string> _id = new Lazy<string>(ReadId);

        public string Id => _id.Value;

        private static string ReadId()
        {
            string machineId = null;
            try
            {
                if (File.Exists(MachineIdFile))
                {
                    machineId = File.ReadAllText(MachineIdFile).Trim();
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }

            if (!string.IsNullOrEmpty(machineId))
            {
                // Hashed, so the machine's own id is not sent anywhere.
                var hash = SHA256.HashData(Encoding.UTF8.GetBytes("device-id:" + machineId));
                return Convert.ToHexString(hash, 0, 8).ToLowerInvariant();
            }

            return StandInData.Update<Dictionary<string, string>, string>(StoredIdFile, stored =>
            {
                if (stored.TryGetValue(StoredIdKey, out var id) && !string.IsNullOrEmpty(id))
                {
                    return (false, id);
                }
                id = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
                stored[StoredIdKey] = id;
                return (true, id);
            });
        }
    }
}
