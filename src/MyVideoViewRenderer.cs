/*
 * Android renderer that backs MyVideoView with a native VideoView and gives the shared element
 * stop, play and pause by assigning delegates on it. Play sets the path and starts playback only
 * after the view reports Prepared. The renderer also registers as the surface callback, so a
 * separate MediaPlayer receives the display whenever the surface is created or changed.
 */
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Views;
using Android.Widget;
using TeltaRen;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(MyVideoView), typeof(MyVideoViewRenderer))]
namespace TeltaRen
{
	public class MyVideoViewRenderer : ViewRenderer<MyVideoView, VideoView>, ISurfaceHolderCallback
	{
		public VideoView videoview;
		public MediaPlayer player;
		Context _activity;
		EventHandler prepared;

		public void SurfaceChanged(ISurfaceHolder holder, global::Android.Graphics.Format format, int width, int height)
		{
			player.SetDisplay(holder);
		}

		public void SurfaceCreated(ISurfaceHolder holder)
		{
			player.SetDisplay(holder);
		}

		public void SurfaceDestroyed(ISurfaceHolder holder)
		{

		}

		protected override void OnElementChanged(ElementChangedEventArgs<MyVideoView> e)
		{
			base.OnElementChanged(e);
			videoview = new VideoView(Context);

			if (e != null && e.NewElement != null)
			{
				e.NewElement.StopAction = () =>
				{
					// Control becomes the videoview passed to SetNativeControl below, so these
					// delegates act on the same view that Play configures.
					Control.StopPlayback();
				};
				e.NewElement.PlayAction = () =>
				{
					// FileSource is read each time PlayAction runs, not when it is assigned, so
					// the latest value is played.
					Play(e.NewElement.FileSource, true);
				};
				e.NewElement.PauseAction = () =>
				{
					Control.Pause();
				};
				SetNativeControl(videoview);

				Control.Holder.AddCallback(this);
				player = new MediaPlayer();
				Console.WriteLine("filesource: " + e.NewElement.FileSource);
			}

		}

		public void Play(string fullPath, bool start = false)
		{
			Console.WriteLine("Play");
			try
			{
				videoview.SetVideoPath(fullPath);
				videoview.SetZOrderOnTop(true);

				// Each call replaces the Prepared handler of the call before; starting happens only
				// once the file is prepared, not right after SetVideoPath.
				videoview.Prepared -= prepared;
				prepared = (sender, e) =>
				{
					videoview.SetBackgroundColor(global::Android.Graphics.Color.Black);
					videoview.SetMinimumWidth(100);
					videoview.SetMinimumHeight(100);
					// With start false, the video is prepared but waits for a later Start.
					if (start)
					videoview.Start();
				};
				videoview.Prepared += prepared;
			}
			catch (Exception e)
			{
				Console.WriteLine("{0} Exception caught.", e);
			}
		}
	}
}
