/*
 * Builds the screen for one vak, which the constructor looks up by id through SyncObject.GetVak.
 * The screen has a light blue top bar with a back button and the vak's title, a scrolling body of
 * its description blocks, and the footer. The back button closes the screen by popping it off the
 * modal stack.
 */
using System;
using Xamarin.Forms;

namespace TeltaRen
{
    /// <summary>
    /// Course screen: the header with back button and course title, the course's description
    /// blocks and the footer.
    /// </summary>
    public class vak_page : ContentPage
    {
        Vak vak;

        public vak_page(int id)
        {
            // The vak is fetched first because its titel and beschrijving fill the title label and
            // the scrolling body below.
            vak = SyncObject.GetVak(id);

            // This is a transparent 40 by 40 button stacked over the 20 by 20 back icon in the
            // same Grid cell, so the tap area is larger than the icon.
            CustomButton btn_back = new CustomButton
            {
                BackgroundColor = Color.FromRgba(0, 0, 0, 0),
                WidthRequest = 40f,
                HeightRequest = 40f
            };
            // Starts an animated pop of this page off the modal stack, then forces a garbage
            // collection straight away without waiting for the pop to finish.
            btn_back.Clicked += (sender, e) =>
            {
                Navigation.PopModalAsync(true);
                GC.Collect();
            };

            var top_bar = new StackLayout
            {
                BackgroundColor = MELNEMEX.txt_lightblue,
                HeightRequest = App.DeviceValue(85, 45),
                Spacing = 0,
                Children =
                {
                    new StackLayout {
                        Orientation = StackOrientation.Horizontal,
                        Padding = new Thickness(14f, App.DeviceValue(34, 14), 14f, 14f),
                        Children =
                        {
                            new Grid
                            {
                                HeightRequest = 40f,
                                WidthRequest = 40f,
                                HorizontalOptions = LayoutOptions.Start,
                                Children = {
                                    new Image {
                                        HeightRequest = 20f,
                                        WidthRequest = 20f,
                                        Source = ImageSource.FromResource("melnemex.icon.back.png"),
                                        Aspect = Aspect.AspectFit
                                    },
                                    btn_back
                                }
                            },
                            new Label {
                                Text = vak.titel,
                                FontSize = 16,
                                TextColor = Color.White,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.CenterAndExpand
                            }
                        }
                    }
                }
            };

            // The ScrollView expands into the space between the top bar and the footer, so only
            // the description blocks scroll and the bars stay in place.
            Content = new StackLayout
            {
                BackgroundColor = Color.White,
                Spacing = 0,
                Children = {
                    top_bar,
                    new ScrollView {
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Content = new MultiContent(vak.titel, vak.beschrijving)
                    },
                    MELNEMEX.FOOTER()
                }
            };
        }
    }
}
