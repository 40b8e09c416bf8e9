/*
 * Gives shared code a new Android smart-config task object on each call.
 */
using BridaVo.Services;
using EspTouchMultiPlatformLIbrary;

namespace BridaVo.Droid.Services
{
    public class EspSmartConfig : IEspSmartConfig
    {
        public ISmartConfigTask CreatePlatformTask()
        {
            return new SmartConfigTask_Droid();
        }
    }
}
