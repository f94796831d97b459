using System.IO;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace TeltaRen.Tests
{
    public class PageTests
    {
        /// <summary>
        /// A back button without text is printed by the image it lies over, which is how Phone
        /// names such buttons.
        /// </summary>
        const string Back = "[button over melnemex.icon.back.png]";

        static Phone.Phone LoggedIn(Server server)
        {
            var phone = Screen.Start(server, "en");
            phone.Touch("tap", "[Continue]");
            phone.LoginAs("juf@school.example", "gym123");
            return phone;
        }

        [Fact]
        public void CurriculaPageShowsLessonsMenuAndOfflineNotice()
        {
            var server = new Server();
            var phone = LoggedIn(server);
            string screen = phone.Show();
            Assert.Contains("(page 1 of 2)", screen);
            Assert.Contains("row: Les 1: Klimmen | Klimmen, Balanceren", screen);
            // Phone indents the continued lines of a label by six spaces, so joining Lines and
            // removing that indent gives back the label's text with its line break.
            Assert.Contains("\"Lessen voor de kleuters.\nElke les duurt 45 minuten.\"", string.Join("\n", phone.Lines).Replace("\n      ", "\n"));

            // The menu button has no text and lies over no image, so it prints as a plain
            // [button].
            screen = phone.Touch("tap", "[button]");
            Assert.Contains("[Groep 3 en 4]", screen);
            screen = phone.Touch("tap", "[Groep 3 en 4]");
            Assert.Contains("(page 2 of 2)", screen);
            Assert.Contains("row: Les 3: Springen", screen);

            // Hiding the offline notice must still hold after the app restarts against the same
            // server.
            Assert.DoesNotContain("[Verbergen]", phone.Touch("tap", "[Verbergen]"));
            Assert.DoesNotContain("[Verbergen]", Screen.Restart(server).Show());
        }

        [Fact]
        public void LessonPageShowsItsTabsAndOpensACourse()
        {
            var phone = LoggedIn(new Server());
            string screen = phone.Touch("tap", "row: Les 1: Klimmen");
            Assert.Contains("\"Klimrek klaarzetten\"", screen);
            Assert.Contains("opstelling-1.png", screen);
            Assert.Contains("\"Warming-up\"", screen);

            screen = phone.Touch("tap", "[Courses]");
            Assert.Contains("row: Course 1 | Klimmen", screen);
            screen = phone.Touch("tap", "row: Course 2");
            // The course page opens as a modal over the lesson page, which stays at the bottom of
            // the modal stack.
            Assert.IsType<vak_page>(phone.Top);
            Assert.Contains("\"Armen wijd\"", screen);
            Assert.IsType<les_page>(phone.Top.Navigation.ModalStack[0]);

            phone.Touch("tap", Back);
            // Back returns to the lesson, whose Extra tab replaces the setup text with the extra
            // content.
            screen = phone.Touch("tap", "[Extra]");
            Assert.Contains("\"Klimmen zonder handen aan de zijkant\"", screen);
            Assert.Contains("extra-1.png", screen);
            Assert.DoesNotContain("Klimrek klaarzetten", screen);

            // A second Back leaves the lesson for the curricula overview.
            phone.Touch("tap", Back);
            Assert.IsType<lespakketten_page.lespakket_overview_page>(phone.Top);
        }

        [Fact]
        public void ImageStripPagesAndGoesFullScreen()
        {
            var phone = LoggedIn(new Server());
            string screen = phone.Touch("tap", "row: Les 1: Klimmen");
            // On the first image the strip shows no previous button, and on the last image no next
            // button.
            Assert.DoesNotContain("prev.png", screen);
            screen = phone.Touch("tap", "[button over melnemex.icon.next.png]");
            Assert.Contains("opstelling-2.png", screen);
            Assert.DoesNotContain("next.png", screen);
            screen = phone.Touch("tap", "[button over melnemex.icon.prev.png]");
            Assert.Contains("opstelling-1.png", screen);

            screen = phone.Touch("tap", "[button over melnemex.icon.fullscreen.png]");
            Assert.IsType<ImageZoomContainer>(phone.Top);
            // The full-screen image is read from the downloaded file under images/201_1_0;
            // "(file)" means Phone found that file on disk.
            Assert.Contains("images/201_1_0/opstelling-1.png (file)", screen);
            // On the zoom page Back is a text button, not the image button used on the other
            // pages.
            phone.Touch("tap", "[Back]");
            Assert.IsType<les_page>(phone.Top);
        }

        [Fact]
        public void VideoDownloadsThenPlaysAndStops()
        {
            var server = new Server();
            var phone = LoggedIn(server);
            string file = Path.Combine(Home.Folder, "videos/201_2_0/klimmen.mp4");
            string served = Path.Combine(Path.GetDirectoryName(server.DataFile), "media", "klimmen.mp4");
            // Removing the local video and moving the served file away makes the server answer the
            // first download with a 404.
            File.Delete(file);
            File.Move(served, served + ".away");
            phone.Touch("tap", "row: Les 1: Klimmen");
            string screen = phone.Touch("tap", "[Download video]");
            Assert.False(File.Exists(file));
            Assert.DoesNotContain("[Play Video]", screen);

            // With the file back in place, the second download succeeds and the Play button
            // appears.
            File.Move(served + ".away", served);
            screen = phone.Touch("tap", "[Download video]");
            Assert.True(File.Exists(file));
            Assert.Contains("[Play Video]", screen);

            screen = phone.Touch("tap", "[Play Video]");
            // Phone prints a video by the native view's path and playback state.
            Assert.Contains("video " + file + " (Playing)", screen);
            screen = phone.Touch("tap", "[Stop Video]");
            Assert.Contains("(Stopped)", screen);
            Assert.Contains("[Replay Video]", screen);
        }

        [Fact]
        public void ReadMoreOpensTheBlocksLink()
        {
            var server = new Server();
            var data = server.Data;
            // Gives the fourth description block of the first lesson a relative content_lees_meer,
            // saved before login so that the sync delivers it.
            data["les"][0]["beschrijving"][3]["content_lees_meer"] = "lees-meer/verloop";
            server.Save(data);
            var phone = LoggedIn(server);
            phone.Touch("tap", "row: Les 1: Klimmen");
            Assert.Contains("opened link: http://www.activekids.example/lees-meer/klimmen", phone.Touch("tap", "[Read More]"));
            // This Read More must neither open a link nor show an "app stopped" line, which Phone
            // prints for exceptions the Looper caught.
            string screen = phone.Touch("tap", "[Read More]", skip: 1);
            Assert.DoesNotContain("opened link", screen);
            Assert.DoesNotContain("app stopped", screen);
        }

        [Fact]
        public void SettingsChangePasswordAndNamesThenLogOut()
        {
            var server = new Server();
            var phone = LoggedIn(server);
            // The trailing underscore avoids a clash with Settings, the app's settings class used
            // in the assertions.
            const string Settings_ = "[button over melnemex.icon.settings.png]";
            phone.Touch("tap", Settings_);
            Assert.Contains("\"juf@school.example\"", phone.Show());
            phone.Touch("type", "entry \"New password\"", "nieuw1");
            phone.Touch("type", "entry \"Confirm password\"", "nieuw2");
            // Two different new passwords give the mismatch message.
            Assert.Contains("\"De wachtwoorden komen niet overeen\"", phone.Touch("tap", "[Update Password]"));

            phone.Touch("type", "entry \"Confirm password\"", "nieuw1");
            phone.Touch("tap", "[Update Password]");
            // A matching pair updates the password both in the app's settings and on the server,
            // then returns to the overview.
            Assert.IsType<lespakketten_page.lespakket_overview_page>(phone.Top);
            Assert.Equal("nieuw1", Settings.Password);
            Assert.Equal("nieuw1", (string)server.Ajax.User("juf@school.example")["password"]);

            phone.Touch("tap", Settings_);
            phone.Touch("type", "entry \"Firstname\"", "Els");
            phone.Touch("type", "entry \"Surname\"", "Visser");
            // The new names reach both the app's settings and the user the server stores.
            phone.Touch("tap", "[Update Profile]");
            Assert.Equal("Els", Settings.FirstName);
            Assert.Equal("Visser", (string)server.Ajax.User("juf@school.example")["lastname"]);

            phone.Touch("tap", Settings_);
            // Logging out shows the login page and empties the stored user name.
            string screen = phone.Touch("tap", "[Logout]");
            Assert.IsType<login_page>(phone.Top);
            Assert.Contains("entry \"Username\"", screen);
            Assert.Equal("", Settings.UserName);
        }

        /// <summary>
        /// A fake connectivity source whose Change sets the state and then raises
        /// ConnectivityChanged with the same value.
        /// </summary>
        class Connectivity : IConnectivity
        {
            public bool IsConnected { get; set; }
            public event ConnectivityChangedEventHandler ConnectivityChanged;
            public void Change(bool connected)
            {
                IsConnected = connected;
                ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = connected });
            }
        }

        [Fact]
        public void ConnectionLabelShowsOnlyWithoutConnection()
        {
            // The machine's connectivity source is kept so that the finally block can put it back
            // for the other tests.
            var machine = CrossConnectivity.Current;
            var connectivity = new Connectivity { IsConnected = false };
            try
            {
                // Forms is set up with a bare activity before a ConnectionLabel is built outside
                // the phone.
                Forms.Init(new Android.App.Activity(), null);
                CrossConnectivity.Current = connectivity;
                var label = new ConnectionLabel();
                // The label is visible while there is no connection, and it hides once a
                // connection comes.
                Assert.True(label.IsVisible);
                connectivity.Change(true);
                Assert.False(label.IsVisible);
                connectivity.Change(false);
                Assert.True(label.IsVisible);

                // A change while a logged-in user reads a lesson leaves the lesson open.
                var phone = LoggedIn(new Server());
                phone.Touch("tap", "row: Les 1: Klimmen");
                // The change is posted to the app's looper and waited for, so it runs on the same
                // thread as the phone's pages.
                Android.OS.Looper.Post(() => connectivity.Change(true));
                Android.OS.Looper.WaitIdle();
                Assert.IsType<les_page>(phone.Top);
            }
            finally { CrossConnectivity.Current = machine; }
        }
    }
}
