/*
 * Turns parts of a sync response, given as Json.NET tokens, into typed lists and flags. The three
 * containers each read "create" and "update" as lists of Lespakket, Les or Vak objects and
 * "delete" as a list of integers. SyncMessage reads the "whipe" flag and the "lang" text.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TeltaRen
{
 public class SyncListContainerLespakket
    {
        public List<Lespakket> create { get; set; }
        public List<Lespakket> update { get; set; }
        public List<int> delete { get; set; }
        /// <summary>
        /// Every key must be present. For a missing key the indexer yields null, and calling
        /// ToObject on that throws.
        /// </summary>
        public SyncListContainerLespakket(JToken data)
        {
            create = data["create"].ToObject<List<Lespakket>>();
            update = data["update"].ToObject<List<Lespakket>>();
            delete = data["delete"].ToObject<List<int>>();
        }
    }
    public class SyncListContainerLes
    {
        public List<Les> create { get; set; }
        public List<Les> update { get; set; }
        public List<int> delete { get; set; }
        public SyncListContainerLes(JToken data)
        {
            create = data["create"].ToObject<List<Les>>();
            update = data["update"].ToObject<List<Les>>();
            delete = data["delete"].ToObject<List<int>>();
        }
    }

    public class SyncListContainerVak
    {
        public List<Vak> create { get; set; }
        public List<Vak> update { get; set; }
        public List<int> delete { get; set; }
        public SyncListContainerVak(JToken data)
        {
            create = data["create"].ToObject<List<Vak>>();
            update = data["update"].ToObject<List<Vak>>();
            delete = data["delete"].ToObject<List<int>>();
        }
    }

    public class SyncMessage
    {
        public bool whipe { get; set; }
        public string lang { get; set; }
        public SyncMessage(JToken _message)
        {
            // Both keys are read directly, so the token must contain each of them.
            whipe = _message["whipe"].ToObject<bool>();
            lang = _message["lang"].ToObject<string>();
        }
    }
}
