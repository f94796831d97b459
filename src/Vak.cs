/*
 * Realm-stored record with an id, two date strings and a titel, plus beschrijving content items
 * and a vak_label that Realm does not persist.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Realms;

namespace TeltaRen
{
    public class Vak : RealmObject
    {
        //Unique Id For realm querying
        [Indexed]
        public int _id { get; set; }

        public int id { get; set; }

        public string creationdate { get; set; }

        public string updatedate { get; set; }

        public string titel { get; set; }

        /// <summary>
        /// Ignored members live only on this instance and are never written to Realm.
        /// </summary>
        [Ignored]
        public List<Content> beschrijving { get; set; }
        
        [Ignored]
        public string vak_label { get; set; }

        public Vak()
        {
            id = 0;
            creationdate = "";
            updatedate = "";
            titel = "";
            beschrijving = new List<Content>();
            vak_label = "";
        }

        public int getId()
        {
            return id;
        }

        public string getUpdateDate()
        {
            return updatedate;
        }
    }
}
