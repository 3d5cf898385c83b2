// Stand-in: Plugin.Permissions and the manifest's permission names. The device grants storage
// when asked, through the activity's OnRequestPermissionsResult as Android does, and remembers it.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Storage = 13,
    }

    public enum PermissionStatus
    {
        Denied = 0,
        Granted = 2,
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get { return PermissionsImplementation.Current; } }
    }

    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        private TaskCompletionSource<Dictionary<Permission, PermissionStatus>> request;

        private static string GrantFile { get { return Path.Combine(StandIn.Os.App.DataFolder, "granted-permissions"); } }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            bool granted = File.Exists(GrantFile) && File.ReadAllLines(GrantFile).Contains(permission.ToString());
            return Task.FromResult(granted ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            // Always false in this stub, while the real plugin asks Android whether a rationale
            // should be shown.
            return Task.FromResult(false);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            request = new TaskCompletionSource<Dictionary<Permission, PermissionStatus>>();
            // Whatever is asked for, this stub grants it without asking the user and reports only
            // the two storage permissions back, while the real plugin has Android ask the user.
            string[] names = { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage };
            StandIn.Os.Loop.Post(() =>
            {
                File.AppendAllLines(GrantFile, permissions.Select(p => p.ToString()));
                StandIn.Os.TopActivity.OnRequestPermissionsResult(0, names, names.Select(n => Android.Content.PM.Permission.Granted).ToArray());
            });
            return request.Task;
        }

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            var results = new Dictionary<Permission, PermissionStatus>
            {
                { Permission.Storage, grantResults.All(r => r == Android.Content.PM.Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied },
            };
            request?.TrySetResult(results);
        }
    }
}
