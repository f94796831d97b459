/*
 * Red horizontal banner with a fixed message and a hide button. The choice to hide it is kept in
 * Settings.OfflineRead: the constructor hides the banner when the flag is set, and the button sets
 * the flag.
 */
using Xamarin.Forms;
using System.Timers;
using System;

namespace TeltaRen
{
    public class NotificationOfflineRead : StackLayout
    {
        public NotificationOfflineRead()
        {
            // The banner is still fully built when hidden, so setting IsVisible later needs no
            // rebuild.
            if (Settings.OfflineRead)
            {
                IsVisible = false;
            }

            Color background_color = Color.FromRgb(255, 70, 70);
            BackgroundColor = background_color;
            Padding = 10;
            Spacing = 10;
            Orientation = StackOrientation.Horizontal;

            Children.Add(new Label
            {
                Text = "Let erop dat u de gewenste media download voordat u de offline modus gebruikt.",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            });

            // Uses the banner's background colour so the button blends into it.
            Button close = new Button
            {
                BackgroundColor = background_color,
                TextColor = Color.White,
                Text = "Verbergen",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            close.Clicked += HideInFuture;
            Children.Add(close);
        }

        /// <summary>
        /// Hides this instance now and saves the flag, so banners built later start hidden.
        /// </summary>
        private void HideInFuture(object sender, EventArgs args){
            IsVisible = false;
            Settings.OfflineRead = true;
        }
    }
}
