/*
 * Creates the folder personal/videos+subPath if needed and returns the relative path
 * "/videos"+subPath+filename; nothing is downloaded or written here.
 */
using System;
using System.IO;

namespace TeltaRen
{
	public static class VideoUrlCreator
	{
		public static string Create(string url, string subPath)
		{			
			var filename = Path.GetFileName(url);
			var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/videos" + subPath;

			if (!Directory.Exists(documentsPath))
				Directory.CreateDirectory(documentsPath);

			return (Path.Combine("/videos" + subPath, filename));
		}
	}
}
