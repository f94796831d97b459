/*
 * Realm-stored record with an id, two date strings, titel and info texts, and a list of int ids in
 * lessen that Realm does not persist.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Realms;

namespace TeltaRen
{
    public class Lespakket : RealmObject
    {
        //Unique Id For realm querying
        public int _id { get; set; }

        public int id { get; set; }

        public string creationdate { get; set; }

        public string updatedate { get; set; }

        public string titel { get; set; }

        public string info { get; set; }

        /// <summary>
        /// Not stored by Realm, so this list lives only on the instance that holds it.
        /// </summary>
        [Ignored]
        public List<int> lessen { get; set; }

        /// <summary>
        /// Sets every field to an empty value rather than null, so a freshly built object needs no
        /// null checks.
        /// </summary>
        public Lespakket()
        {
            id = 0;
            creationdate = "";
            updatedate = "";
            titel = "";
            info = "";
            lessen = new List<int>();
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
