/*
 * Downloads a video once and stores it under the app's personal folder, mirroring the directory
 * part of the item's content path. VideoListItem derives all local paths from content, and IsLocal
 * checks whether the file exists. Download skips items already on disk; otherwise it starts an
 * asynchronous download on the given WebClient and writes the bytes in its completion handler.
 * IsInsideFolder rejects any target that resolves outside the personal folder.
 */
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using static Xamarin.Forms.Device;

namespace TeltaRen
{
    public class VideoListItem
    {
        /// <summary>
        /// Example: content "/media/a/clip.mp4" gives _path "/media/a", _filename "clip.mp4", and
        /// _rootpath equal to the personal folder followed by "/media/a".
        /// </summary>
        public string _path => Path.GetDirectoryName(_video.content);

        /// <summary>
        /// Plain concatenation, so the result forms a valid path only when _path starts with a
        /// separator.
        /// </summary>
        public string _rootpath => Environment.GetFolderPath(Environment.SpecialFolder.Personal) + _path;

        public string _filename => Path.GetFileName(_video.content);

        public string _fullpath => Path.Combine(_rootpath, _filename);

        public string _url { get; set; }

        public ContentListItem _video { get; set; }

        public VideoListItem(ContentListItem video)
        {
            _video = video;
            // _url is fixed at construction; assigning _video later leaves it pointing at the old
            // path.
            _url = "file://" + _fullpath;
        }
        public bool IsLocal()
        {
            Console.WriteLine(_fullpath);
            return File.Exists(_fullpath);

        }
    }

    public static class VideoDownloader
    {
        /// <summary>
        /// Each call adds a handler to webClient, so a client reused for several downloads runs
        /// every earlier handler on each later completion.
        /// </summary>
        public static void Download(ContentListItem video, WebClient webClient, VideoContainer videoContainer)
        {
            VideoListItem vid = new VideoListItem(video);
            Console.WriteLine(vid._path);
            if (!vid.IsLocal())
            {
                Console.WriteLine("URL: " + vid._video.content_url);

                Uri uri = new Uri(vid._video.content_url);
                webClient.Credentials = CredentialCache.DefaultNetworkCredentials;
                webClient.DownloadDataCompleted += (sender, e) =>
                {
                    // A cancelled or failed download writes nothing, so IsLocal stays false and a
                    // later call tries again.
                    if (e.Cancelled || e.Error != null)
                    {
                        return;
                    }

                    var result = e.Result;

                    string baseDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    string saveDirectory = baseDirectory + vid._path;
                    string savePath = Path.Combine(saveDirectory, vid._filename);

                    // Stops a content path with ".." segments, such as "/../x/clip.mp4", from
                    // writing outside the personal folder.
                    if (!IsInsideFolder(baseDirectory, savePath))
                    {
                        return;
                    }


                    if (!Directory.Exists(saveDirectory))
                    {
                        Directory.CreateDirectory(saveDirectory);
                    }
                    File.WriteAllBytes(savePath, result);
                    Console.WriteLine("Direct file exists" + File.Exists(savePath));
                    Console.WriteLine("Downloaded video: " + vid._filename);
                    Console.WriteLine("Written to: " + savePath);
                };
                // The returned task is not awaited: Download returns at once, and the handler does
                // the saving.
                webClient.DownloadDataTaskAsync(uri);

            }
        }

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // Appending the separator makes a sibling folder such as "/data/filesX" fail the
            // prefix check against "/data/files".
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                root += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(root, StringComparison.Ordinal);
        }
    }
}
