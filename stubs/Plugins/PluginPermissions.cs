// Stands in for Plugin.Permissions (+Abstractions): CrossPermissions.Current checks and requests permissions; a request is the system's "Allow?" dialog, shown on the host stand-in's screen (PluginStandIns.HostDialogs, kind Permission).
// Granted permissions are remembered in permissions.json in the data folder, as the system remembers them; a denial is not, so the app may ask again.
// PermissionsImplementation.Current.OnRequestPermissionsResult also answers a request, when given the dialog's Id as the request code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using PluginStandIns;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Location
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation : IPermissions
    {
        private const string FileName = "permissions.json";

        private static readonly Lazy<PermissionsImplementation> LazyCurrent = new Lazy<PermissionsImplementation>(() => new PermissionsImplementation());

        // The Android permission names each permission stands for.
        private static readonly Dictionary<Permission, string[]> AndroidNames = new Dictionary<Permission, string[]>
        {
            { Permission.Location, new[] { "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION" } }
        };

        private readonly object _sync = new object();
        private readonly Dictionary<int, (PendingDialog dialog, Permission[] permissions, TaskCompletionSource<Dictionary<Permission, PermissionStatus>> tcs)> _requests =
            new Dictionary<int, (PendingDialog, Permission[], TaskCompletionSource<Dictionary<Permission, PermissionStatus>>)>();

        public static PermissionsImplementation Current => LazyCurrent.Value;

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(IsGranted(permission) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        /// <summary>
        /// Permissions already granted are answered at once; the rest are asked together in one
        /// dialog, and the task completes when the person answers it.
        /// </summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            var toAsk = new List<Permission>();
            foreach (var permission in permissions.Distinct())
            {
                if (IsGranted(permission))
                {
                    results[permission] = PermissionStatus.Granted;
                }
                else
                {
                    toAsk.Add(permission);
                }
            }
            if (toAsk.Count == 0)
            {
                return Task.FromResult(results);
            }

            var tcs = new TaskCompletionSource<Dictionary<Permission, PermissionStatus>>(TaskCreationOptions.RunContinuationsAsynchronously);
            var asked = toAsk.ToArray();
            var dialog = HostDialogs.Open(DialogKind.Permission, "Permission", $"Allow the app to access {string.Join(", ", asked)}?", "Allow", "Deny", null,
                (ok, text) => Complete(asked, results, tcs, ok));
            lock (_sync)
            {
                // The dialog may have been answered already, while it was being opened.
                if (!tcs.Task.IsCompleted)
                {
                    _requests[dialog.Id] = (dialog, asked, tcs);
                }
            }
            return tcs.Task;
        }

        /// <summary>
        /// The activity's forward of the system's answer: the request code is the dialog's Id, and a
        /// grant result of 0 (granted) for any name of a permission grants it. An unknown code is
        /// ignored.
        /// </summary>
        public void OnRequestPermissionsResult<TGrant>(int requestCode, string[] permissions, TGrant[] grantResults) where TGrant : Enum
        {
            (PendingDialog dialog, Permission[] permissions, TaskCompletionSource<Dictionary<Permission, PermissionStatus>> tcs) request;
            lock (_sync)
            {
                if (!_requests.TryGetValue(requestCode, out request))
                {
                    return;
                }
            }
            var granted = permissions
                .Select((name, i) => (name, grant: i < grantResults.Length ? Convert.ToInt32(grantResults[i]) : -1))
                .Where(p => p.grant == 0)
                .Select(p => p.name)
                .ToList();
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in request.permissions)
            {
                var status = AndroidNames[permission].Any(granted.Contains) ? PermissionStatus.Granted : PermissionStatus.Denied;
                Store(permission, status);
                results[permission] = status;
            }
            HostDialogs.Withdraw(request.dialog);
            lock (_sync)
            {
                _requests.Remove(requestCode);
            }
            request.tcs.TrySetResult(results);
        }

        private void Complete(Permission[] asked, Dictionary<Permission, PermissionStatus> results, TaskCompletionSource<Dictionary<Permission, PermissionStatus>> tcs, bool allowed)
        {
            lock (_sync)
            {
                foreach (var id in _requests.Where(r => r.Value.tcs == tcs).Select(r => r.Key).ToList())
                {
                    _requests.Remove(id);
                }
            }
            foreach (var permission in asked)
            {
                var status = allowed ? PermissionStatus.Granted : PermissionStatus.Denied;
                Store(permission, status);
                results[permission] = status;
            }
            tcs.TrySetResult(results);
        }

        private static bool IsGranted(Permission permission)
        {
            return StandInData.Read<Dictionary<string, string>, bool>(FileName,
                granted => granted.TryGetValue(permission.ToString(), out var status) && status == nameof(PermissionStatus.Granted));
        }

        private static void Store(Permission permission, PermissionStatus status)
        {
            StandInData.Update<Dictionary<string, string>, bool>(FileName, granted =>
            {
                if (status == PermissionStatus.Granted)
                {
                    var changed = !granted.TryGetValue(permission.ToString(), out var old) || old != nameof(PermissionStatus.Granted);
                    granted[permission.ToString()] = nameof(PermissionStatus.Granted);
                    return (changed, true);
                }
                return (granted.Remove(permission.ToString()), true);
            });
        }
    }
}
