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

            Assert.True(new WordpressLogin().Login("juf@school.example", "gym123").valid);
            phone = Screen.Restart(server);
            Assert.IsType<lespakketten_page.lespakket_overview_page>(phone.Top);
            Assert.Contains("row: Les 1: Klimmen", phone.Show());
        }

        [Fact]
        public void IntroPageChangesLanguageAndContinuesToTheLoginForm()
        {
            var server = new Server();
            var phone = Screen.Start(server, "en");
            Assert.Contains("[Continue]", phone.Show());
            phone.Touch("tap", "image melnemex.icon.lang.EN");
            string screen = phone.Touch("pick", "picker \"language\"", "1");
            Assert.Contains("[Verder]", screen);
            Assert.Contains("Meer over", screen);
            Assert.Equal("nl", Settings.Language);

            screen = phone.Touch("tap", "[Verder]");
            Assert.Contains("entry \"Gebruikersnaam\"", screen);
            Assert.Equal(2, phone.Top.Navigation.NavigationStack.Count);
        }
    }
}
