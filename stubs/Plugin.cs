// Stand-ins for Xam.Plugin.Connectivity and Plugin.Permissions (not served here): the connection
// state comes from this machine's network, the storage permission from whether the Personal
// folder can be written (a test may put its own in CrossPermissions.Current).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    public interface IConnectivity
    {
        bool IsConnected { get; }
        event ConnectivityChangedEventHandler ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    using Plugin.Connectivity.Abstractions;

    public class ConnectivityImplementation : IConnectivity
    {
        public event ConnectivityChangedEventHandler ConnectivityChanged;

        public ConnectivityImplementation()
        {
            NetworkChange.NetworkAvailabilityChanged += (s, e) =>
                ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = e.IsAvailable });
        }

        public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();
    }

    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; set; } = new ConnectivityImplementation();
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Storage }

    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation : IPermissions
    {
        /// <summary>
        /// Ignores which permission is asked. Every one, Unknown included, is Granted exactly when
        /// a probe file can be written and deleted in the Personal folder.
        /// </summary>
        static PermissionStatus Status(Permission permission)
        {
            try
            {
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                Directory.CreateDirectory(folder);
                var probe = Path.Combine(folder, ".permission");
                File.WriteAllText(probe, "");
                File.Delete(probe);
                return PermissionStatus.Granted;
            }
            catch (Exception)
            {
                return PermissionStatus.Denied;
            }
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(Status(permission));

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);

        /// <summary>
        /// Asks the user nothing, unlike the plugin, which shows the system dialog.
        /// </summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions) results[permission] = Status(permission);
            return Task.FromResult(results);
        }
    }

    public static class CrossPermissions
    {
        public static IPermissions Current { get; set; } = new PermissionsImplementation();
    }
}
