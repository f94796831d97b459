/*
 * Defines a second pair of Realm classes shaped like the content block and its list item, with
 * content_extra in their property names. Realm stores the scalar properties, while the four
 * [Ignored] lists live only in memory on each instance. Both constructors replace default values
 * with empty strings, zeros and new empty lists.
 */
using System.Collections.Generic;
using Realms;

namespace TeltaRen
{
	public class ContentExtra : RealmObject
	{
		[Indexed]
		public int _id { get; set; }
		public string content_extra_titel { get; set; }
		public string content_extra_type { get; set; }
		public int content_extra_index { get; set; }
		public string content_extra_tekst { get; set; }
		public string content_extra_lees_meer { get; set; }
		public int content_extra_id { get; set; }

		/// <summary>
		/// Because these lists are [Ignored], adding this object to a realm does not write them, so
		/// their items are not saved with it.
		/// </summary>
		[Ignored]
		public List<ContentExtraListItem> content_extra_list_numbers { get; set; }

		[Ignored]
		public List<ContentExtraListItem> content_extra_list_bullet { get; set; }

		[Ignored]
		public List<ContentExtraListItem> content_extra_afbeeldingen { get; set; }

		[Ignored]
		public List<ContentExtraListItem> content_extra_videos { get; set; }

		public ContentExtra()
		{
			this.content_extra_index = 0;
			this.content_extra_titel = "";
			this.content_extra_id = 0;
			this.content_extra_type = "";
			this.content_extra_lees_meer = "";
			this.content_extra_tekst = "";
			this.content_extra_list_bullet = new List<ContentExtraListItem>();
			this.content_extra_list_numbers = new List<ContentExtraListItem>();
			this.content_extra_afbeeldingen = new List<ContentExtraListItem>();
			this.content_extra_videos = new List<ContentExtraListItem>();
		}
	}

	public class ContentExtraListItem : RealmObject
	{
		/// <summary>
		/// The constructor leaves _id at 0, so each item needs a distinct value assigned before _id
		/// can tell items apart.
		/// </summary>
		[Indexed]
		public int _id { get; set; }
		public string content_extra_type { get; set; }
		public int list_index { get; set; }
		public int content_extra_id { get; set; }
		public int content_extra_parent_index { get; set; }
		public string poster { get; set; }
		public string content_extra_url { get; set; }
		public string content_extra { get; set; }
		public string label { get; set; }

		public ContentExtraListItem()
		{
			this.content_extra_id = 0;
			this.list_index = 0;
			this.content_extra_parent_index = 0;
			this.content_extra_type = "";
			this.content_extra = "";
			this.label = "";
			this.poster = "";
			this.content_extra_url = "";
		}
	}
}
