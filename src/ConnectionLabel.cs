using Plugin.Connectivity;
using Realms;
using Xamarin.Forms;

namespace TeltaRen
{
    /// <summary>
    /// Custom label with connection aware behaviour.
    /// </summary>
    public class ConnectionLabel : Label
    {
        /// <summary>
        /// Starts with the offline warning text and is then shown or hidden by connectivity; it
        /// shows only while the device has no connection.
        /// </summary>
        public ConnectionLabel()
        {
            Text = MELNEMEX.LOC("connectwifi");
            TextColor = Color.Red;

            // Actions to be made on connectivity change
            CrossConnectivity.Current.ConnectivityChanged += delegate
            {
                MessageConnection();
            };

            // Sets visibility once at construction, since the changed event fires only on later
            // transitions.
            MessageConnection();
        }

        public void MessageConnection()
        {
            if (!CrossConnectivity.Current.IsConnected)
                IsVisible = true;
            else
                IsVisible = false;
        }
    }
}
