using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace BrileRen.Services
{
    public class PermissionsService
    {
        /// <summary>
        /// Asks for the camera, microphone and storage; true when all three are granted.
        /// </summary>
        public async Task<bool> OkAsync()
        {
            var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera, Permission.Microphone, Permission.Storage);
            return results.Values.All(status => status == PermissionStatus.Granted);
        }
    }
}
