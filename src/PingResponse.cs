/*
 * JSON model for the login ping reply. Request.PingLogin deserializes the reply into this class
 * and reads valid and equation.
 */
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
    public class PingResponse
    {
        /// <summary>
        /// JsonProperty maps the lower-case JSON keys; GUID differs in case from its key "guid".
        /// </summary>
        [JsonProperty("guid")]
        public string GUID { get; set; }

        [JsonProperty("message")]
        public string message { get; set; }

        [JsonProperty("equation")]
        public string equation { get; set; }

        [JsonProperty("valid")]
        public bool valid { get; set; }

        /// <summary>
        /// Fields missing from the reply keep these defaults, so valid stays false unless the
        /// server sends true.
        /// </summary>
        public PingResponse()
        {
            GUID = string.Empty;
            message = string.Empty;
            equation = string.Empty;
            valid = false;
        }

    }
}
