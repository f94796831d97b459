/*
 * Two Entry subclasses that add nothing; login_page uses LightEntry for its fields.
 */
using Realms;
using Xamarin.Forms;

namespace TeltaRen
{
    public class LightEntry : Entry
    {
        public LightEntry() { }
    }



    public class DarkEntry : Entry
    {
        public DarkEntry() { }
    }
}
