/*
 * Posts the current user name and password together with a new password to App.URL under action
 * changepassword, and parses the reply text as a boolean. The new password is held from
 * construction until ChangePassword builds the form through CreateParams.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using static Xamarin.Forms.Device;

namespace TeltaRen
{
    public class WordpressChangePassword
    {
        private string password_new;

        public WordpressChangePassword(string password_new)
        {
            this.password_new = password_new;
        }

        public bool ChangePassword()
        {
            using (WebClient client = new WebClient())
            {
                // UploadValues is a synchronous form POST, so the calling thread blocks until the
                // reply arrives, and network errors surface as WebException.
                byte[] response = client.UploadValues(App.URL, CreateParams());
                string responseString = Encoding.Default.GetString(response);

                Console.WriteLine("password Changed: " + responseString);

                // Convert.ToBoolean accepts only "true" or "false" in any letter case, with
                // surrounding whitespace; any other reply, such as "1", throws FormatException.
                return Convert.ToBoolean(responseString);
            }
        }

        public NameValueCollection CreateParams()
        {

            // The old password is read from Settings, so Settings must still hold the current
            // password when this runs.
            NameValueCollection nameValCollection = new NameValueCollection
                {
                    
                    { "username", Settings.UserName },
                    { "password_old", Settings.Password },
                    { "password_new", password_new },
                    { "action", "changepassword" }
                };


            Console.WriteLine(nameValCollection["username"]);
            Console.WriteLine(nameValCollection["action"]);

            return nameValCollection;
        }
    }
}
