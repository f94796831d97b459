/*
 * Starts the app by making sure storage permission is granted and then choosing the first page. If
 * a saved GUID and user name exist and the server ping accepts them, the lesson-package page opens
 * after a content fetch; otherwise the intro login page opens. CheckPermissions runs from the
 * constructor and again on each connectivity change while the user is not logged in, and it calls
 * Init only once storage is granted. Settings.LoggedIn is a string flag shared by these paths:
 * Init sets it to "true" or "false", and the connectivity handler and the error path read it.
 * Errors are caught and passed to Capture.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SharpRaven;
using SharpRaven.Data;
using Xamarin.Forms;
using Plugin.Connectivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using static Xamarin.Forms.Device;

namespace TeltaRen
{
    public class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// Read by ImageZoomContainer for the image height; nothing in this class assigns it.
        /// </summary>
        public static Size ScreenSize;
        public static RavenClient SENTRY = new RavenClient(string.Empty);

        // The URL for the WebService
        public static string domain = "http://app.example";

        /// <summary>
        /// Every form POST in Request and WordpressChangePassword goes to this one endpoint, and
        /// the posted action field tells the requests apart.
        /// </summary>
        public static string URL = domain+"/wp-admin/admin-ajax.php";

        public App()
        {
            // Re-checks on every connectivity change, so a session that ended on the login page
            // retries the credential ping when the network state changes.
            CrossConnectivity.Current.ConnectivityChanged += (sender, e) => {
                // A logged-in user's pages stay as they are.
                if (Settings.LoggedIn != "true")
                    CheckPermissions();
            };
            CheckPermissions();
        }

        /// <summary>
        /// Exceptions cannot reach a caller of an async void method, so every failure here has to
        /// end in the catch and Capture.
        /// </summary>
        public async void CheckPermissions(){
            try{
                //Permission state check
                var statusStorage = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                // Runs only when storage is not yet granted. It makes sure a page exists, shows
                // the rationale alert if the platform asks for one, requests the permission, and
                // takes the new status from the result.
                if (statusStorage != PermissionStatus.Granted)
                {
                    // The alerts need a page to show on.
                    MainPage = MainPage ?? new ContentPage();
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    {
                        await MainPage.DisplayAlert("Need storage permission", "Gunna need that damn storage", "OK");
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage });

                    // If the result map has no Storage entry, the status keeps its earlier value,
                    // which is not Granted.
                    if (results.ContainsKey(Permission.Storage))
                       statusStorage = results[Permission.Storage];
                }

                // An Unknown status gets no alert, so the app stays on whatever page is set,
                // possibly the blank ContentPage created above.
                if (statusStorage == PermissionStatus.Granted)
                {
                    await Init();
                }
                else if (statusStorage != PermissionStatus.Unknown)
                {
                    await MainPage.DisplayAlert("Storage Denied", "Can not continue, try again.", "OK");
                }
            }
            catch(Exception e){
                Capture(e);
            }
        }

        /// <summary>
        /// The login page or main page based on your settings
        /// </summary>
        public async Task Init()
        {
            try{
                // Both a saved GUID and a user name are needed before a login is tried; otherwise
                // the login page opens straight away.
                if (Settings.GUID != string.Empty && Settings.UserName != string.Empty)
                {
                    Console.WriteLine("Init: trying to login");
                    bool validPing = false;
                    bool dataRecieved = false;
                    // The ping's Result is waited for on a pool thread, so only that thread blocks
                    // while the UI thread awaits.
                    await Task.Run(() =>
                     {
                         validPing = Request.PingLogin().Result;

                     });
                    if (validPing)
                    {
                        Settings.LoggedIn = "true";
                        // The lesson-package page is shown only after this fetch completes,
                        // whatever boolean it returns.
                        await Task.Run(() =>
                         {
                             dataRecieved = WordpressWebRequest.WP_Request(true, false).Result;
                         });
                        Current.MainPage = new NavigationPage(new lespakketten_page());
                    }
                    else
                    {
                        Settings.LoggedIn = "false";
                        Current.MainPage = new NavigationPage( new login_page(LoginType.intro));
                    }
                    
                }
                else
                {
                    Settings.LoggedIn = "false";
                    Current.MainPage = new NavigationPage(new login_page(LoginType.intro));
                }
            } catch(Exception e)
            {
                Capture(e);
                Console.WriteLine("Init: no login");
                // Keeps the page already shown to a logged-in user. Otherwise, or when no page
                // exists yet, it falls back to the login page, so the app is not left without a
                // root page.
                if (Settings.LoggedIn != "true" || MainPage == null)
                {
                    MainPage = new NavigationPage(new login_page(LoginType.intro));
                }
            }

        }

        /// <summary>
        /// Ping the server to check if our password and username are valid and we are online. To determine offline/online mode.
        /// </summary>
        public async Task<bool> PingLogin()
        {
            try
            {
                // Any exception from the request, including a network failure, becomes false, so
                // callers treat it the same as rejected credentials.
                return await Request.PingLogin();
            }
            catch(Exception e)
            {
                Console.WriteLine("Message: " + e.Message);
                return false;
            }


        }

        /// <summary>
        /// Return value based on ios or android
        /// DeviceValue(5,7);
        /// returns either 5 or 7 based on device (ios/android)
        /// </summary>
        public static int DeviceValue(int iOS, int Android)
        {
            // Every platform other than iOS gets the second argument: DeviceValue(5, 7) returns 5
            // on iOS and 7 on any other platform.
            if (RuntimePlatform == Device.iOS)
            {
                return iOS;
            }
            else
            {
                return Android;
            }
            
        }

        /// <summary>
        /// String overload with the same rule as the int version.
        /// </summary>
        public static string DeviceValue(string iOS, string Android)
        {
            if (RuntimePlatform == Device.iOS)
            {
                return iOS;
            }
            else
            {
                return Android;
            }
        }
        /// <summary>
        /// Capture errors and write them to the console
        /// </summary>
        public static void Capture(Exception e)
        {
            // Only the message is written; the stack trace and inner exceptions are dropped.
            Console.WriteLine("MELNEMEX exception occured: " + e.Message);
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
