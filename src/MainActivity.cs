/*
 * Android entry activity: initialises Xamarin.Forms before anything else, stores the screen size
 * in density-independent units (pixels divided by density) in App.ScreenSize, then loads App.
 */
using Android.App;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TeltaRen
{
    [Activity(MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Forms.Init(this, bundle);

            var metrics = Resources.DisplayMetrics;
            App.ScreenSize = new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);

            LoadApplication(new App());
        }
    }
}
