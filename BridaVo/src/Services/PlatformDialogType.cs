/*
 * Kinds of platform dialog; the only one disables battery optimization.
 */
namespace BridaVo.Services
{
    public enum PlatformDialogType
    {
        DisableBatteryOptimization
    }
}
