/*
 * Checks a runtime permission, requests it only when it is not already granted, and returns true
 * only when the final status is Granted.
 */
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace BridaVo.Services
{
    public class PermissionService
    {
        private readonly IPermissions _permissions;

        public PermissionService(IPermissions permissions)
        {
            _permissions = permissions;
        }

        public async Task<bool> EnsurePermission(Permission permission)
        {
            PermissionStatus status = await _permissions.CheckPermissionStatusAsync(permission);
            if (status != PermissionStatus.Granted)
            {
                var results = await _permissions.RequestPermissionsAsync(permission);
                // If the request results lack this permission, the status from the first check
                // stays, so the method returns false.
                if (results.ContainsKey(permission))
                {
                    status = results[permission];
                }
            }

            return status == PermissionStatus.Granted;
        }
    }
}
