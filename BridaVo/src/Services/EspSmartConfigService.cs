/*
 * Runs one ESP smart-config provisioning attempt with a network name, BSSID and password. It
 * returns the address reported by the device, or null when the attempt fails, throws or gives an
 * address that does not parse.
 */
using System.Net;
using System.Threading.Tasks;
using EspTouchMultiPlatformLIbrary;

namespace BridaVo.Services
{
	class EspSmartConfigService
    {
	    private readonly IEspSmartConfig _espSmartConfig;
	    private readonly IPlatformMethods _platformMethods;
	    private readonly PermissionService _permissionService;

	    public EspSmartConfigService(IEspSmartConfig espSmartConfig, IPlatformMethods platformMethods, PermissionService permissionService)
	    {
		    _espSmartConfig = espSmartConfig;
		    _platformMethods = platformMethods;
		    _permissionService = permissionService;
	    }

	    public async Task<IPAddress> RunSmartConfig(string networkName, string bssid, string password)
	    {
		    ISmartConfigTask smartConfigTask = _espSmartConfig.CreatePlatformTask();
		    try
            {
                smartConfigTask.SetSmartConfigTask(networkName, bssid, password, false, 20 * 1000);
                // The synchronous executeForResult call runs on a pool thread so the awaiting
                // caller is not held while the device is searched for.
                ISmartConfigResult result = await Task.Factory.StartNew<ISmartConfigResult>(() => smartConfigTask.executeForResult());
			    if (result.isSuc())
			    {
				    if (IPAddress.TryParse(result.getInetAddress(), out IPAddress ipAddress))
				    {
					    return ipAddress;
				    }
			    }
            }
            catch
            {
                // Any exception is swallowed and reported the same way as an unsuccessful result.
                return null;
            }

            return null;
		
	    }
    }
}
