using Realms;

namespace TeltaRen
{
    /// <summary>
    /// Links a les to one of its vakken.
    /// </summary>
    public class LesVak : RealmObject
    {
        public int _id { get; set; }
        public int les_id { get; set; }
        public int vak_id { get; set; }
    }

    /// <summary>
    /// Links a lespakket to one of its lessen.
    /// </summary>
    public class LespakketLes : RealmObject
    {
        public int _id { get; set; }
        public int lespakket_id { get; set; }
        public int les_id { get; set; }
    }
}
