using System.Linq;
using Xunit;

namespace TeltaRen.Tests
{
    public class LoginTests
    {
        [Fact]
        public void LoginKeepsTheDeviceIdOrSaysWhyNot()
        {
            var server = new Server();
            PingResponse right = new WordpressLogin().Login("juf@school.example", "gym123");
            Assert.True(right.valid);
            Assert.Equal(right.GUID, Settings.GUID);
            Assert.Equal("juf@school.example", Settings.UserName);
            Assert.Contains(right.GUID, server.Ajax.User("juf@school.example")["devices"].Values<string>());
            Assert.True(Request.PingLogin().Result);

            // A wrong password is refused as invalid, not because the device list is full.
            PingResponse wrong = new WordpressLogin().Login("juf@school.example", "fout");
            Assert.False(wrong.valid);
            Assert.NotEqual("devicesFull", wrong.message);

            PingResponse full = new WordpressLogin().Login("vol@school.example", "gym123");
            Assert.False(full.valid);
            Assert.Equal("devicesFull", full.message);
        }

        [Fact]
        public void LoginFormReachesTheCurriculaOrShowsWhyNot()
        {
            var server = new Server();
            var phone = Screen.Start(server, "en");
            phone.Touch("tap", "[Continue]");
            // Port 1 on the loopback address should refuse the connection, which the form reports
            // as no wifi. The next line points the app back at the running server.
            App.URL = "http://127.0.0.1:1/wp-admin/admin-ajax.php";
            Assert.Contains("\"Please connect to wifi\"", phone.LoginAs("juf@school.example", "gym123"));
            App.URL = server.Ajax.Address + "/wp-admin/admin-ajax.php";
            Assert.Contains("\"Login invalid\"", phone.LoginAs("juf@school.example", "fout"));
            Assert.Contains(MELNEMEX.LOC("devicesFull"), phone.LoginAs("vol@school.example", "gym123"));

            string screen = phone.LoginAs("juf@school.example", "gym123");
            Assert.Contains("row: Les 1: Klimmen", screen);
            Assert.Equal("true", Settings.LoggedIn);
            Assert.NotEmpty(Settings.GUID);
        }
    }
}
