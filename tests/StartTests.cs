/*
 * Tests the start-up paths through Screen: which page appears with and without a saved login, the
 * alert shown when storage permission is refused, and how the intro page switches language and
 * continues to the login form.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xunit;

namespace TeltaRen.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheIntroWithoutSavedLoginAndTheCurriculaWithOne()
        {
            var server = new Server();
            var phone = Screen.Start(server);
            Assert.IsType<login_page>(phone.Top);
            Assert.Contains("[Verder]", phone.Show());

            // Logs in outside the UI. Because Restart keeps the settings, the new phone is
            // expected to open on the curricula overview.
            Assert.True(new WordpressLogin().Login("juf@school.example", "gym123").valid);
            phone = Screen.Restart(server);
            Assert.IsType<lespakketten_page.lespakket_overview_page>(phone.Top);
            Assert.Contains("row: Les 1: Klimmen", phone.Show());
        }

        /// <summary>
        /// Answers every permission check and request with Denied and never asks for a rationale.
        /// </summary>
        class Refused : IPermissions
        {
            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(PermissionStatus.Denied);
            public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);
            public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
                Task.FromResult(permissions.ToDictionary(p => p, p => PermissionStatus.Denied));
        }

        [Fact]
        public void StartWithoutStoragePermissionSaysSo()
        {
            // CrossPermissions.Current is shared by the whole process, so the previous instance is
            // restored in finally for the other tests.
            var machine = CrossPermissions.Current;
            try
            {
                CrossPermissions.Current = new Refused();
                var phone = Screen.Start(new Server());
                Assert.Contains("alert \"Storage Denied\"", phone.Show());
                Assert.DoesNotContain("alert", phone.Touch("tap", "alert"));
            }
            finally { CrossPermissions.Current = machine; }
        }

        [Fact]
        public void IntroPageChangesLanguageAndContinuesToTheLoginForm()
        {
            var server = new Server();
            var phone = Screen.Start(server, "en");
            Assert.Contains("[Continue]", phone.Show());
            phone.Touch("tap", "image melnemex.icon.lang.EN");
            // Picks option 1, which the test expects to be Dutch: the labels and Settings.Language
            // switch to nl.
            string screen = phone.Touch("pick", "picker \"language\"", "1");
            Assert.Contains("[Verder]", screen);
            Assert.Contains("Meer over", screen);
            Assert.Equal("nl", Settings.Language);

            screen = phone.Touch("tap", "[Verder]");
            Assert.Contains("entry \"Gebruikersnaam\"", screen);
            // The login form is pushed on top of the intro, so the stack holds two pages and back
            // returns to the intro.
            Assert.Equal(2, phone.Top.Navigation.NavigationStack.Count);
            Assert.Contains("[Verder]", phone.Do("back"));
        }
    }
}
