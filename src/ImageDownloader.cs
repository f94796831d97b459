/*
 * Starts an asynchronous download of url and returns immediately. The returned path is where the
 * bytes will be saved under the personal folder once the download finishes. A cancelled or failed
 * download writes nothing, so the file at that path may never appear.
 */
using System;
using System.IO;
using System.Net;

namespace TeltaRen
{
    public static class ImageDownloader
    {
        public static string Download(string url, string subPath)
        {
            var uri = new Uri(url);
            var webClient = new WebClient();
            string filename = Path.GetFileName(url);
            string documentsPath = "";

            webClient.DownloadDataCompleted += (s, e) =>
            {
                if (e.Cancelled || e.Error != null)
                {
                    return;
                }
                documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                documentsPath = documentsPath + "/images" + subPath;

                if (!Directory.Exists(documentsPath))
                    Directory.CreateDirectory(documentsPath);
                File.WriteAllBytes(Path.Combine(documentsPath, filename), e.Result);
            };
            webClient.DownloadDataAsync(uri);

    
            return (Path.Combine("/images" + subPath, filename));
        }


    }
}
