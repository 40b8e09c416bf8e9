/*
 * Contract for obtaining a platform-specific smart-config task from EspTouch.
 */
using EspTouchMultiPlatformLIbrary;

namespace BridaVo.Services
{
    public interface IEspSmartConfig
    {
        ISmartConfigTask CreatePlatformTask();
    }
}
