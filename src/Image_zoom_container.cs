/*
 * Shows one drawable image full screen on a black modal page, with a back button in the top-left
 * corner. The constructor builds the layout. GetImageSize reads an image's pixel size from Android
 * resources without decoding its pixels. The back button pops the modal page and forces a garbage
 * collection so the image's memory can be released.
 */
using Xamarin.Forms;
using System;
using static Xamarin.Forms.Device;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.App;
using Color = Xamarin.Forms.Color;

namespace TeltaRen
{
    public class ImageZoomContainer : ContentPage
    {
        public ImageZoomContainer(string imagePath)
        {
            CustomButton BackButton = new CustomButton
            {
                Text = MELNEMEX.LOC("back", true),
                TextColor = Color.Black,
                BackgroundColor = Color.White
            };

            BackButton.Clicked += (sender, e) =>
            {
                // Assumes this page was pushed modally, since it pops the top modal page.
                Navigation.PopModalAsync(true);
                GC.Collect();
            };

            Image image;
            Size size = GetImageSize(imagePath);
            double width = size.Width;
            double height = size.Height;
            Size ScreenSize = App.ScreenSize;

            // The height request is App.ScreenSize.Height, which is 0 while ScreenSize still has
            // its default value.
            image = new Image
            {
                Source = imagePath,
                HeightRequest = ScreenSize.Height
            };

            // The image uses proportional bounds: it starts 10% down and spans the full width and
            // height. The button uses absolute bounds: 10 units from the top-left edges, 60 by 60
            // in size.
            AbsoluteLayout.SetLayoutFlags(image, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutFlags(BackButton, AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds(image, new Rectangle(0, 0.1, 1, 1));
            AbsoluteLayout.SetLayoutBounds(BackButton, new Rectangle(10, 10, 60, 60));

            Content = new AbsoluteLayout
            {
                Padding = 0,
                BackgroundColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children ={
                        image,
                        BackButton
                    }
            };
        }

        public static Size GetImageSize(string fileName)
        {
            var options = new BitmapFactory.Options
            {
                InJustDecodeBounds = true//set it to true as we just want to grab the bounds information rather than loading the whole image
            };

            // Turns a file name into a resource name, e.g. "my-photo.png" becomes "my_photo"; only
            // the ".png" extension is stripped.
            fileName = fileName.Replace('-', '_').Replace(".png", "");
            //get the resource id of the image file
            var resId = Forms.Context.Resources.GetIdentifier(fileName, "drawable", Forms.Context.PackageName);
            //Load the image only bounds information
            BitmapFactory.DecodeResource(Forms.Context.Resources, resId, options);
            //return the size of image using outHeight, outWidth
            return new Size(options.OutWidth, options.OutHeight);
        }
        /// <summary>
        /// Same steps as the button's inline handler; this method is not attached to the button
        /// here.
        /// </summary>
        void OnBackClicked(System.Object sender, System.EventArgs e)
        {
            Navigation.PopModalAsync(true);
            GC.Collect();
        }

    }

    /// <summary>
    /// Adds nothing to Button and only gives the control its own type.
    /// </summary>
    public class CustomButton : Button
    {
        public CustomButton() : base()
        {
            
        }
    }
}
