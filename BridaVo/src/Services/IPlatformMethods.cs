/*
 * Groups platform-specific queries on device state, app identity and Wi-Fi with a clipboard
 * action, behind one interface for shared code.
 */
namespace BridaVo.Services
{
    public interface IPlatformMethods
    {
        bool IsBatteryOptimized();
        bool FacebookLogin();
        string GetAppFingerprint();
        string GetVersion();
        bool IsWifiConnected();
        WifiNetworkDetails GetWifiNetworkDetails();
        void CopyToClipboard(string text);
    }
}
