/*
 * Answers device and app queries for shared code on Android. Each query reads the system service
 * or package info it needs from the application context on every call, and no state is kept
 * between calls. FacebookLogin only launches an OAuth2 sign-in screen and returns. The result
 * arrives later through AuthOnCompleted, which fetches the profile through GetUsername.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Provider;
using Android.Widget;
using BridaVo.Services;
using Java.Security.Cert;
using Newtonsoft.Json;
using Xamarin.Auth;
using Java.Security;
using Xamarin.Forms;

namespace BridaVo.Droid.Services
{
    public class AndroidPlatformMethods : IPlatformMethods
    {
        public bool IsBatteryOptimized()
        {
            try
            {
                var context = Android.App.Application.Context;
                var pm = (PowerManager)context.GetSystemService(Android.Content.Context.PowerService);
                // The result is negated because the platform reports whether the app is exempt;
                // true here means the system may still restrict the app in the background.
                return !pm.IsIgnoringBatteryOptimizations(context.PackageName);
            }
            catch (Exception e)
            {
                // Any failure, such as a missing power service, is reported as not optimized.
                return false;
            }
        }

        private async Task<string> GetUsername(Account account)
        {
            var request = new OAuth2Request("GET", new Uri("https://graph.facebook.com/me?fields=id,name,email"), null, account);

            var response = await request.GetResponseAsync();

            var userDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(response.GetResponseText());

            // A null result from deserializing gives an empty string; otherwise the value under
            // the email key is returned.
            return userDictionary == null ? string.Empty : userDictionary["email"];
        }

        public bool FacebookLogin()
        {
            const string clientId = "YOUR_FACEBOOK_APP_ID";
            const string scope = "email";
            var authorizeUrl = new Uri("https://www.facebook.com/v2.12/dialog/oauth");
            var redirectUrl = new Uri("https://www.facebook.com/connect/login_success.html");

            // No username callback is passed, so the profile lookup happens in AuthOnCompleted
            // instead.
            var auth = new OAuth2Authenticator(clientId, scope, authorizeUrl, redirectUrl, getUsernameAsync: null);

            auth.Completed += AuthOnCompleted;

            var intent = auth.GetUI(Android.App.Application.Context);

            Android.App.Application.Context.StartActivity(intent);

            // True only means the sign-in screen was launched, not that the user signed in.
            return true;
        }

        private async void AuthOnCompleted(object sender, AuthenticatorCompletedEventArgs authenticatorCompletedEventArgs)
        {
            if (authenticatorCompletedEventArgs.IsAuthenticated)
            {
                await GetUsername(authenticatorCompletedEventArgs.Account);

            }
        }

        public string GetAppFingerprint()
        {
            var context = Android.App.Application.Context;

            var pm = context.PackageManager;
            var packageName = context.PackageName;

            // Only the first signature is used; its bytes are parsed as an X.509 certificate, and
            // the SHA-1 digest of its encoding is formatted by ToHexString.
            var signatures = pm.GetPackageInfo(packageName, Android.Content.PM.PackageInfoFlags.Signatures).Signatures[0].ToByteArray();
            var certificateFactory = CertificateFactory.GetInstance("X509");
            Certificate cert;
            using (var stream = new MemoryStream(signatures))
            {
                cert = certificateFactory.GenerateCertificate(stream);
            }
            var sha1 = MessageDigest.GetInstance("SHA1");
            byte[] fingerprint = sha1.Digest(cert.GetEncoded());

            return ToHexString(fingerprint);
        }

        public string GetVersion()
        {
            var context = Android.App.Application.Context;
            var pm = context.PackageManager;
            var packageName = context.PackageName;

            // Flag 0 requests no extra package data; VersionCode is the integer build number, so
            // 42 becomes "42".
            return pm.GetPackageInfo(packageName, 0).VersionCode.ToString();
        }

        public bool IsWifiConnected()
        {
            var context = Android.App.Application.Context;
            var connManager = (Android.Net.ConnectivityManager)context.GetSystemService(Android.Content.Context.ConnectivityService);
            var wifi = connManager.GetNetworkInfo(Android.Net.ConnectivityType.Wifi);

            return wifi.IsConnected;
        }

        public WifiNetworkDetails GetWifiNetworkDetails()
        {
            var context = Android.App.Application.Context;
            var connManager = (Android.Net.ConnectivityManager)context.GetSystemService(Android.Content.Context.ConnectivityService);
            var networkInfo = connManager.GetNetworkInfo(Android.Net.ConnectivityType.Wifi);

            // A null result means the device reports no Wi-Fi network info; both cases yield null
            // details.
            if (networkInfo == null || !networkInfo.IsConnected)
            {
                return null;
            }

            var wifiManager = (Android.Net.Wifi.WifiManager)context.GetSystemService(Android.Content.Context.WifiService);
            var info = wifiManager.ConnectionInfo;
            var ssid = info.SSID;
            // The platform wraps readable SSIDs in double quotes, and these are stripped here, so
            // a quoted Home becomes Home while an unquoted name passes through unchanged.
            if (ssid.StartsWith("\""))
                ssid = ssid.Substring(1);
            if (ssid.EndsWith("\""))
                ssid = ssid.Substring(0, ssid.Length - 1);
            // Frequency comes in MHz; dividing by 1000 as a decimal gives GHz, so 2412 becomes
            // 2.412.
            var frequency = info.Frequency / 1000.0M;

            return new WifiNetworkDetails(ssid, info.BSSID, frequency);
        }

        public void CopyToClipboard(string text)
        {
            var context = Android.App.Application.Context;
            var clipboardManager = (Android.Content.ClipboardManager)context.GetSystemService("clipboard");

            // "Token" is only the clip's label; the copied content is the plain text.
            var clipData = Android.Content.ClipData.NewPlainText("Token", text);
            clipboardManager.PrimaryClip = clipData;
        }

        private string ToHexString(byte[] array)
        {
            // Each byte becomes two uppercase hex digits joined by colons, so { 0x0A, 0xFF } gives
            // "0A:FF"; a 20-byte SHA-1 digest gives 59 characters.
            return string.Join(":", array.Select(b => b.ToString("X2")).ToArray());
        }
    }
}
