// Stands in for Microsoft.AppCenter (+Analytics, +Crashes): AppCenter.Start checks the Android app secret and starts the named services locally; nothing is sent anywhere.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly List<Type> Started = new List<Type>();

        /// <summary>
        /// The secret is "android=...;ios=..." or a bare secret; this platform's part must be a
        /// GUID, else nothing starts and the reason is logged, as the SDK does. Starting a service a
        /// second time is ignored.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            var secret = (appSecret ?? string.Empty).Split(';')
                .Select(part => part.Split(new[] { '=' }, 2))
                .Select(pair => pair.Length == 2 ? (platform: pair[0].Trim(), value: pair[1].Trim()) : (platform: "android", value: pair[0].Trim()))
                .FirstOrDefault(pair => pair.platform == "android").value;
            if (!Guid.TryParse(secret, out _))
            {
                Debug.WriteLine($"AppCenter: the Android app secret '{secret}' is not valid; App Center is not started.");
                return;
            }
            lock (Started)
            {
                foreach (var service in services.Where(s => !Started.Contains(s)))
                {
                    Started.Add(service);
                    Debug.WriteLine($"AppCenter: {service.Name} service started.");
                }
            }
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
    }
}
