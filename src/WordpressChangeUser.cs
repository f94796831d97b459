/*
 * Sends the new first and last name, together with the stored username and current password, as a
 * "changeuser" form post to App.URL, and reads the reply body as a boolean success flag.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace TeltaRen
{
    public class WordpressChangeUser
    {
        string firstname, lastname;

        public WordpressChangeUser(string firstname, string lastname)
        {
            this.firstname = firstname;
            this.lastname = lastname;
        }

        /// <summary>
        /// Blocking call. The response text must parse as "True" or "False" (case-insensitive),
        /// otherwise Convert.ToBoolean throws FormatException. Callers in settings_page run it
        /// inside Task.Run.
        /// </summary>
        public bool ChangeUser()
        {
            using (WebClient wb = new WebClient())
            {
                var response = wb.UploadValues(App.URL, CreateParams());

                string responsebool = Encoding.Default.GetString(response);
                return Convert.ToBoolean(responsebool);
            }
        }

        public NameValueCollection CreateParams()
        {
            NameValueCollection parameters = new NameValueCollection();
            parameters["firstname"] = firstname;
            parameters["lastname"] = lastname;
            parameters["username"] = Settings.UserName;
            parameters["password_current"] = Settings.Password;
            parameters["action"] = "changeuser";
            return parameters;
        }
    }
}
