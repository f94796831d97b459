/*
 * Authenticates against App.URL by posting username, password and action "login" as form values.
 * Two paths exist: the parameterless Login reuses the parameters field filled by CreateParams and
 * reads a plain boolean reply, while Login(username, password) builds fresh parameters and reads a
 * JSON PingResponse. Both store the credentials in Settings on success, and the JSON path also
 * stores the returned GUID.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace TeltaRen
{
    public class WordpressLogin
    {
        public bool isValid;
        public NameValueCollection parameters;

        public WordpressLogin() { }



        /// <summary>
        /// Fills parameters on a pool thread and waits for it. If login is true, it then performs
        /// the boolean login, so isValid is set when construction ends.
        /// </summary>
        public WordpressLogin(string username, string password, bool login = false)
        {
            Task.Run(() =>
            {
                CreateParams(username, password);
            }).Wait();
            if (login)
            {
                Login();
            }
        }

        /// <summary>
        /// Needs parameters already set by CreateParams. On a valid reply the sent username and
        /// password are persisted to Settings.
        /// </summary>
        public bool Login()
        {
            using (WebClient wb = new WebClient())
            {
                var response = wb.UploadValues(App.URL, parameters);

                string responsebool = Encoding.Default.GetString(response);
                isValid = Convert.ToBoolean(responsebool);
                if (isValid)
                {
                    Settings.UserName = parameters["username"];
                    Settings.Password = parameters["password"];
                }
                return isValid;
            }
        }

        /// <summary>
        /// Any exception, whether from the network, JSON parsing or a null deserialized object, is
        /// caught and becomes a null result, which callers treat as failed validation. An invalid
        /// reply is still returned, just without storing anything.
        /// </summary>
        public PingResponse Login(string username, string password)
        {
            try
            {
                using (WebClient wb = new WebClient())
                {
                    var response = wb.UploadValues(App.URL, CreateParams(username, password));
                    string data = Encoding.Default.GetString(response);


                    PingResponse deserializedObject = JsonConvert.DeserializeObject<PingResponse>(data);

                    Console.WriteLine(data);

                    if (deserializedObject.valid)
                    {
                        //success
                        Settings.GUID = deserializedObject.GUID;
                        Settings.UserName = username;
                        Settings.Password = password;
                        return deserializedObject;
                    }

                    return deserializedObject;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("could not complete login request: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Replaces the parameters field on each call, so a later parameterless Login sends these
        /// values.
        /// </summary>
        public NameValueCollection CreateParams(string username, string password)
        {
            parameters = new NameValueCollection();
            parameters["username"] = username;
            parameters["password"] = password;
            parameters["action"] = "login";
            Console.WriteLine("Create params: " + username);
            return parameters;
        }
    }
}
