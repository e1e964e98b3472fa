// Stand-in for Plugin.Permissions (Plugin.Permissions, Plugin.Permissions.Abstractions): every permission is granted,
// unless PermissionsImplementation.Refuse is set, when every one is denied.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera,
        Microphone,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation
    {
        // When true, every request answers Denied (the user refuses); false by default.
        public static bool Refuse { get; set; }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var answer = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                answer[permission] = Refuse ? PermissionStatus.Denied : PermissionStatus.Granted;
            }
            return Task.FromResult(answer);
        }
    }
}
