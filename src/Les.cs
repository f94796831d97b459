/*
 * Defines a Realm class whose scalar fields are stored, while its two content lists and the
 * integer list vakken are [Ignored] and held only in memory. vakken_label is a stored string kept
 * next to that list.
 */
using Realms;
using System.Collections.Generic;

namespace TeltaRen
{
	public class Les : RealmObject
	{
		public int _id { get; set; }
		public int id { get; set; }
		public string creationdate { get; set; }
		public string updatedate { get; set; }
		public string titel { get; set; }

		[Ignored]
		public List<Content> beschrijving { get; set; }

		[Ignored]
		public List<ContentExtra> beschrijving_extra { get; set; }

		[Ignored]
		public List<int> vakken { get; set; }
		public string vakken_label { get; set; }

		public Les()
		{
			this.id = 0;
			this.creationdate = "";
			this.updatedate = "";
			this.titel = "";
			this.beschrijving = new List<Content>();
			this.beschrijving_extra = new List<ContentExtra>();
			this.vakken = new List<int>();
			this.vakken_label = "";
		}

		/// <summary>
		/// Returns id, not the separate _id property.
		/// </summary>
		public int getId()
		{
			return id;
		}

		public string getUpdateDate(){
			return updatedate;
		}
	}
}
