/*
 * Realm-stored user record keyed by _id, with an Id, a user name and a password.
 */
using Realms;

namespace TeltaRen
{
	public class User : RealmObject
    {
        [PrimaryKey]
        public int _id { get; set; }

        public int Id { get; set; }

        public string Username { get; set; }

		public string Password { get; set; }
	}
}
