// Stands in for Xamarin.Essentials Connectivity: the network state is a value the Phone sets.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        None = 1,
        Internet = 4
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static NetworkAccess networkAccess = NetworkAccess.Internet;

        public static NetworkAccess NetworkAccess => networkAccess;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        // Hook for the Phone: changes the network state and raises ConnectivityChanged when it differs.
        public static void SetNetworkAccess(NetworkAccess access)
        {
            if (access == networkAccess)
                return;
            networkAccess = access;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }
}
