/*
 * Test helpers that drive the phone model by the text its screen shows. Start wipes the saved
 * settings and the local database before building a phone, while Restart keeps both. LoginAs and
 * the tests build on Touch.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace TeltaRen.Tests
{
    /// <summary>Starts the phone on a fresh app state and touches lines by what they show.</summary>
    static class Screen
    {
        public static Phone.Phone Start(Server server, string language = "nl")
        {
            File.Delete(Path.Combine(Home.Folder, "settings.json"));
            WordpressWebRequest.ResetDB().Wait();
            Settings.Language = language;
            return Restart(server);
        }

        public static Phone.Phone Restart(Server server) => new Phone.Phone(server.Ajax.Address);

        public static string LoginAs(this Phone.Phone phone, string user, string password)
        {
            phone.Touch("type", "entry \"" + MELNEMEX.LOC("username", false), user);
            phone.Touch("type", "entry \"" + MELNEMEX.LOC("password", false), password);
            return phone.Touch("tap", "[" + MELNEMEX.LOC("login", true) + "]");
        }

        /// <summary>Touches the first line that holds the text, after skipping some.</summary>
        public static string Touch(this Phone.Phone phone, string verb, string text, string argument = null, int skip = 0)
        {
            phone.Show();
            // Pairs each line with its index and keeps the 1-based numbers of lines containing the
            // text. For example, matches at indexes 2 and 5 give [3, 6], and skip 1 picks 6.
            var numbers = phone.Lines.Select((line, i) => (line, i)).Where(l => l.line.Contains(text)).Select(l => l.i + 1).ToList();
            // Fails with the whole screen in the message when fewer than skip + 1 lines match.
            Assert.True(numbers.Count > skip, "no line with " + text + " in\n" + string.Join("\n", phone.Lines));
            return phone.Do(verb + " " + numbers[skip] + (argument == null ? "" : " " + argument));
        }
    }
}
