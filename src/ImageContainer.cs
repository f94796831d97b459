/*
 * Shows images from a list of items one at a time, with previous and next buttons at the bottom
 * corners and a full-screen button at the top centre, all stacked in one AbsoluteLayout. Each
 * item's content is appended to the app's Personal folder path to form the image file path. The
 * constructor builds and places the controls, then Nav(0) loads the first image. Each button tap
 * calls Nav with a step of 1 or -1, and CheckNavControls hides whichever arrow would lead past
 * either end. The full-screen button opens the current image in a modal ImageZoomContainer.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TeltaRen
{
    public class ImageContainer : StackLayout
    {
        /// <summary>
        /// Index into images of the picture on screen; Nav keeps it in range.
        /// </summary>
        int current;
        Image image;
        /// <summary>
        /// Transparent, textless buttons laid over the matching icon images so the icons act as tap
        /// targets; each button and its icon share the same bounds.
        /// </summary>
        CustomButton btnNext, btnPrev, btnFullScreen;
        Image btnNextImage, btnPrevImage, btnFullScreenImage;

        List<ContentListItem> images;

        public ImageContainer(List<ContentListItem> imageItems)
        {
            int iconsize = 60;
            images = imageItems;
            current = 0;

            Spacing = 0;
            Padding = new Thickness(0, 0, 0, 0);

            BackgroundColor = Color.Black;


            btnNext = new CustomButton { Text = "", BackgroundColor = Xamarin.Forms.Color.Transparent };
            btnPrev = new CustomButton { Text = "", BackgroundColor = Xamarin.Forms.Color.Transparent };
            btnFullScreen = new CustomButton { Text = "", BackgroundColor = Xamarin.Forms.Color.Transparent };
            btnNext.Clicked += (object sender, EventArgs e) =>
            {
                Nav(1);
            };
            btnPrev.Clicked += (object sender, EventArgs e) =>
            {
                Nav(-1);
            };
            btnFullScreen.Clicked += (object sender, EventArgs e) =>
            {
                // Reads current at tap time, so it opens whatever Nav last displayed.
                var imagepath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + images[current].content;
                Navigation.PushModalAsync(new ImageZoomContainer(imagepath), true);
            };

            // The flags set below give the image proportional bounds (0,0,1,1), so it fills the
            // whole 230-high layout regardless of this HeightRequest.
            image = new Image { HeightRequest = 24, HorizontalOptions = LayoutOptions.FillAndExpand, Aspect = Aspect.AspectFit };
            btnPrevImage = new Image { WidthRequest = iconsize, HeightRequest = iconsize, Source = ImageSource.FromResource("melnemex.icon.prev.png"), Aspect = Aspect.AspectFill };
            btnNextImage = new Image { WidthRequest = iconsize, HeightRequest = iconsize, Source = ImageSource.FromResource("melnemex.icon.next.png"), Aspect = Aspect.AspectFill };
            btnFullScreenImage = new Image { WidthRequest = 40, HeightRequest = 40, Source = ImageSource.FromResource("melnemex.icon.fullscreen.png"), Aspect = Aspect.AspectFill };

            AbsoluteLayout.SetLayoutFlags(btnNext, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutFlags(btnNextImage, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutFlags(btnPrev, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutFlags(btnPrevImage, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutFlags(btnFullScreen, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutFlags(btnFullScreenImage, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutFlags(image, AbsoluteLayoutFlags.All);

            // Proportional position with absolute size: x and y of .9 put the 60x60 button near
            // the bottom-right, .1 and .9 near the bottom-left, and .5 and .1 centre the 40x40
            // full-screen button near the top.
            AbsoluteLayout.SetLayoutBounds(btnNext, new Rectangle(.9, .9, iconsize, iconsize));
            AbsoluteLayout.SetLayoutBounds(btnNextImage, new Rectangle(.9, .9, iconsize, iconsize));

            AbsoluteLayout.SetLayoutBounds(btnPrev, new Rectangle(.1, .9, iconsize, iconsize));
            AbsoluteLayout.SetLayoutBounds(btnPrevImage, new Rectangle(.1, .9, iconsize, iconsize));


            AbsoluteLayout.SetLayoutBounds(btnFullScreen, new Rectangle(.5, .1, 40, 40));
            AbsoluteLayout.SetLayoutBounds(btnFullScreenImage, new Rectangle(.5, .1, 40, 40));

            AbsoluteLayout.SetLayoutBounds(image, new Rectangle(0, 0, 1, 1));

            // Buttons are added after their icons, so they are drawn above them and receive the
            // taps.
            Children.Add(new AbsoluteLayout
            {
                HeightRequest = 230,
                Padding = new Thickness(0, 0, 0, 0),
                Children =
                {
                    image,
                    btnNextImage,
                    btnPrevImage,
                    btnFullScreenImage,
                    btnNext,
                    btnPrev,
                    btnFullScreen
                }
            });

            // Nav(0) adds no step and loads images[0]; an empty list makes that index access
            // throw.
            CheckNavControls(current);
            Nav(current);
        }

        /// <summary>
        /// Moves by dir and shows the resulting image. A step past either end keeps the current
        /// index: with 3 images and current 2, Nav(1) gives 3, which is out of range, so image 2 is
        /// shown again.
        /// </summary>
        public void Nav(int dir)
        {
            int new_index = current + dir;
            if (new_index > (images.Count - 1) || new_index < (0))
            {
                new_index = current;
            }
            CheckNavControls(new_index);
            // Plain concatenation, so any separator between the folder and the file name must
            // already be part of content.
            string imagepath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + images[new_index].content;

            image.Source = imagepath;
            current = new_index;

        }

        /// <summary>
        /// Sets arrow visibility for the index about to be shown: previous is hidden at 0 and next
        /// at the last index, so with a single image both are hidden.
        /// </summary>
        public void CheckNavControls(int next_index)
        {
            if (next_index == 0)
            {
                btnPrevImage.IsVisible = false;
                btnPrev.IsVisible = false;
            }
            else
            {
                btnPrev.IsVisible = true;
                btnPrevImage.IsVisible = true;
            }

            if (next_index == images.Count - 1)
            {
                btnNext.IsVisible = false;
                btnNextImage.IsVisible = false;
            }
            else
            {
                btnNext.IsVisible = true;
                btnNextImage.IsVisible = true;
            }
        }

    }

}
