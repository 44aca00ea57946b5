// Stands in for Xamarin.Essentials DeviceInfo: the platform is the one Xamarin.Forms reports (Device.RuntimePlatform, set by the Phone).
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform
    {
        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Only iOS is defined in this stub, while the Xamarin.Essentials struct also defines
        /// Android, UWP and other platforms.
        /// </summary>
        public static DevicePlatform iOS { get; } = new DevicePlatform(Device.iOS);

        internal static DevicePlatform Create(string name) => new DevicePlatform(name);

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.name == right.name;

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => left.name != right.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && other.name == name;

        public override int GetHashCode() => name?.GetHashCode() ?? 0;
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Create(Device.RuntimePlatform);
    }
}
