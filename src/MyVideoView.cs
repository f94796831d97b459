/*
 * A Xamarin.Forms view that keeps a 16:9 shape by deriving its height from the width it is given.
 * It also holds a bindable file source string. Play, Pause and Stop forward to public delegates
 * that are assigned from outside. Each of these calls does nothing while its delegate is null.
 */
using System;
using Xamarin.Forms;
using System.Linq.Expressions;

namespace TeltaRen
{
    public class MyVideoView : View
    {
        public MyVideoView()
        {
            Console.WriteLine("VideoView loaded");
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            this.WidthRequest = width;
            // 0.5625 is 9/16, so the height follows the width. For example, a width of 320 gives a
            // height request of 180.
            this.HeightRequest = (float)width * 0.5625f;
            Console.WriteLine("width: " + (float)width);
            Console.WriteLine("height: " + (float)width * 0.5625f);
        }

        /// <summary>
        /// Registered through the generic expression-based Create overload, with an empty string as
        /// the default until a source is set.
        /// </summary>
        public static readonly BindableProperty FileSourceProperty =
            BindableProperty.Create<MyVideoView, string>(
                p => p.FileSource,
                string.Empty
            );

        public string FileSource
        {
            get
            {
                return (string)GetValue(FileSourceProperty);
            }
            set
            {
                SetValue(FileSourceProperty, value);
            }
        }

        public Action StopAction;
        public void Stop()
        {
            if (StopAction != null)
            {
                StopAction();
            }
        }

        public Action PlayAction;
        public void Play()
        {
            if (PlayAction != null)
            {
                PlayAction();
            }
        }
        
        public Action PauseAction;
        public void Pause()
        {
            if (PauseAction != null)
            {
                PauseAction();
            }
        }
    }
}
