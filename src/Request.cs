/*
 * Sends the stored user name, password and device GUID as a form POST with action pingLogin to
 * App.URL, and returns the valid flag from the JSON reply. Any failure, from the network to
 * parsing, is captured and gives false.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace TeltaRen
{
    public class Request
    {
        public async static Task<bool> PingLogin()
        {

            try
            {

                using (HttpClient httpClient = new HttpClient())
                {
                    // The action field picks the server routine; the other fields are the saved
                    // credentials and the device id.
                    Dictionary<string, string> data = new Dictionary<string, string>();
                    data.Add("action", "pingLogin");
                    data.Add("username", Settings.UserName);
                    data.Add("password", Settings.Password);
                    data.Add("device", Settings.GUID);

                    var content = new FormUrlEncodedContent(data);
                    // The Referer header is set to the endpoint itself.
                    httpClient.DefaultRequestHeaders.Referrer = new Uri(App.URL);
                    var response = await httpClient.PostAsync(App.URL, content);

                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    // A body of JSON null, or an empty one, makes pingResponse null; its use below
                    // then throws, and the catch returns false.
                    PingResponse pingResponse = JsonConvert.DeserializeObject<PingResponse>(jsonResponse);

                    // Content.ToString prints the content type's name, not the body; the body is
                    // logged on the next line.
                    Console.WriteLine("response tostring: " + response.Content.ToString());
                    Console.WriteLine("response: " + jsonResponse);
                    Console.WriteLine(pingResponse.equation + " " + pingResponse.valid);

                    return pingResponse.valid;
                }
            }
            catch(Exception e)
            {
                App.Capture(e);
            }
            return false;
        }
    }
}
