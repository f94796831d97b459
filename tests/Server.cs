/*
 * Gives each test its own server. A fresh folder beside the home folder gets copies of data.json
 * and the media files, AdminAjax serves that folder on a free port, and App.domain and App.URL are
 * pointed at it.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using TeltaRen.Server;

namespace TeltaRen.Tests
{
    /// <summary>The admin-ajax stand-in on a free loopback port, with its own copy of data.json.</summary>
    class Server
    {
        public readonly AdminAjax Ajax;
        public readonly string DataFile;

        public Server()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Home.Folder, "..", "server-" + System.Guid.NewGuid().ToString("N"))).FullName;
            string source = AdminAjax.SourceFolder();
            DataFile = Path.Combine(folder, "data.json");
            File.Copy(Path.Combine(source, "data.json"), DataFile);
            Directory.CreateDirectory(Path.Combine(folder, "media"));
            foreach (var file in Directory.GetFiles(Path.Combine(source, "media")))
                File.Copy(file, Path.Combine(folder, "media", Path.GetFileName(file)));

            // Binding port 0 makes the OS pick a free loopback port. The listener is stopped so
            // that AdminAjax can bind the same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Ajax = new AdminAjax(port, folder);
            Ajax.Start();
            App.domain = Ajax.Address;
            App.URL = App.domain + "/wp-admin/admin-ajax.php";
        }

        /// <summary>
        /// Re-reads the file on each access, so edits to the returned object change nothing until
        /// Save writes them back.
        /// </summary>
        public JObject Data => JObject.Parse(File.ReadAllText(DataFile));

        public void Save(JObject data) => File.WriteAllText(DataFile, data.ToString());
    }
}
