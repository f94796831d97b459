/*
 * Defines two classes stored by Realm: a content block with text fields and four in-memory lists,
 * and the list item type those lists hold. Realm stores only the scalar properties, because the
 * four lists carry [Ignored] and exist only on the live object. Both constructors set every string
 * to an empty string, every int except _id to 0, and every list to a new empty list, so a newly
 * built object holds no null strings or lists.
 */
using Realms;
using System.Collections.Generic;

namespace TeltaRen
{
	public class Content : RealmObject
	{
		/// <summary>
		/// _id is indexed to speed up Realm queries on it, but neither constructor assigns it, so
		/// it stays 0 until a caller sets it.
		/// </summary>
		[Indexed]
		public int _id { get; set; }
		public string content_titel { get; set; }
		public string content_type { get; set; }
		public int content_index { get; set; }
		public string content_tekst { get; set; }
		public string content_lees_meer { get; set; }
		public int content_id { get; set; }

		[Ignored]
		public List<ContentListItem> content_list_numbers { get; set; }

		[Ignored]
		public List<ContentListItem> content_list_bullet { get; set; }

		[Ignored]
		public List<ContentListItem> content_afbeeldingen { get; set; }

		[Ignored]
		public List<ContentListItem> content_videos { get; set; }

		public Content()
		{
			this.content_index = 0;
			this.content_titel = "";
			this.content_id = 0;
			this.content_type = "";
			this.content_lees_meer = "";
			this.content_tekst = "";
			this.content_list_bullet = new List<ContentListItem>();
			this.content_list_numbers = new List<ContentListItem>();
			this.content_afbeeldingen = new List<ContentListItem>();
			this.content_videos = new List<ContentListItem>();
		}
	}

	/// <summary>
	/// One item of a content block's list: an image, a video, a numbered or a bulleted row.
	/// </summary>
	public class ContentListItem : RealmObject
	{
		[Indexed]
		public int _id { get; set; }
		public string content_type { get; set; }
		public int list_index { get; set; }
		public int content_id { get; set; }
		public int content_parent_index { get; set; }
		public string poster { get; set; }
		public string content_url { get; set; }
		public string content { get; set; }
		public string label { get; set; }

		public ContentListItem()
		{
			this.content_id = 0;
			this.list_index = 0;
			this.content_parent_index = 0;
			this.content_type = "";
			this.content = "";
			this.label = "";
			this.poster = "";
			this.content_url = "";
		}
	}
}
