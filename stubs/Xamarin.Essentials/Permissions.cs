// Stand-in for Xamarin.Essentials.Permissions (off a device the package throws): the system's memory of each permission and the person's answers.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Granted = 3
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            public Task<PermissionStatus> CheckStatusAsync()
            {
                return Task.FromResult(DeviceStandIn.PermissionStatuses.TryGetValue(GetType(), out var status) ? status : PermissionStatus.Unknown);
            }

            // A granted permission is not asked again; otherwise the person answers the prompt and the answer is kept.
            public async Task<PermissionStatus> RequestAsync()
            {
                var status = await CheckStatusAsync();
                if (status == PermissionStatus.Granted)
                {
                    return status;
                }
                DeviceStandIn.PermissionRequests.Add(GetType().Name);
                if (DeviceStandIn.PermissionAnswers.Count == 0)
                {
                    throw new InvalidOperationException("The app asks for the " + GetType().Name + " permission, but DeviceStandIn.PermissionAnswers is empty.");
                }
                status = DeviceStandIn.PermissionAnswers.Dequeue();
                DeviceStandIn.PermissionStatuses[GetType()] = status;
                return status;
            }
        }

        public class Camera : BasePermission
        {
        }

        public class Microphone : BasePermission
        {
        }

        public class Photos : BasePermission
        {
        }

        public class StorageRead : BasePermission
        {
        }

        public class StorageWrite : BasePermission
        {
        }
    }
}
