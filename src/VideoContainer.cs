/*
 * Shows one video of a lesson content item, played from the device's Personal folder. The
 * constructor takes the first video entry that MELNEMEX returns for the content, from the extra
 * list when content_extra is true. It sets a fixed height of 200 and assigns FileSource only if
 * the file is already on disk. Otherwise Download hands the entry to VideoDownloader and activates
 * playback once the WebClient finishes without error or cancellation.
 */
using Realms;
using System;
using System.Net;
using Xamarin.Forms;
using System.IO;

namespace TeltaRen
{
    public class VideoContainer : MyVideoView
    {
        ContentListItem video;
        string _path => Path.GetDirectoryName(video.content);
        /// <summary>
        /// The content's directory is joined with + rather than Path.Combine. For example, content
        /// "/videos/a.mp4" gives Personal + "/videos", so _fullpath becomes Personal +
        /// "/videos/a.mp4".
        /// </summary>
        string _rootpath => System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + _path;
        string _filename => Path.GetFileName(video.content);
        public string _fullpath => Path.Combine(_rootpath, _filename);
        public string _url { get; set; }
        public string source => _fullpath;

        public VideoContainer(Content content, bool content_extra = false)
        {
            if (content_extra)
            {
                // Only the first entry is used, and an empty result throws here.
                video = MELNEMEX.GetContentExtraListData(content.content_id, content.content_index, ContentType.videos)[0];
            }
            else
            {
                video = MELNEMEX.GetContentListData(content.content_id, content.content_index, ContentType.videos)[0];
            }

            _url = App.DeviceValue("file://" + _fullpath, _fullpath);

            HeightRequest = 200; 

            if(!VideoIsLocal()) { ActivateVideoView(false); }
            else { ActivateVideoView(true); }

            // Any video click raised through MELNEMEX hides this view.
            MELNEMEX.OnVideoClicked += DeactivateVideoView;
        }

        public void DeactivateVideoView()
        {
            IsVisible = false;
        }

        public void ActivateVideoView(bool activate = true)
        {
            if (activate)
            {
                FileSource = App.DeviceValue("file://" + _fullpath, _fullpath);
            }
        }

        public void Download(WebClient webClient)
        {
            VideoDownloader.Download(video, webClient, this);

            // Handler is attached after the download is started, so completion before this line
            // would not activate the view; a failed download leaves it without a source.
            webClient.DownloadDataCompleted += (vidsender, vide) =>
            {
                ActivateVideoView(!vide.Cancelled && vide.Error == null);
            };
        }

        public bool VideoIsLocal()
        {
            return File.Exists(_fullpath);
        }

    }
}
