/*
 * Builds a sync request from the local Realm store, posts it to the server, and keeps the
 * resulting SyncObject in the static field data. WP_Request can first empty the store. It then
 * reads the id and update date of every Lespakket, Les and Vak record through GetCurrentSyncData,
 * serializes them to JSON and fills the static _url and _params. RequestForData posts those values
 * with WebClient and builds and syncs a SyncObject from the reply. Because the fields are static,
 * RequestForData with syncOnline true depends on _url and _params having been set beforehand. Most
 * failures go to App.Capture and become false or empty results.
 */
using Newtonsoft.Json;
using Realms;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TeltaRen
{
    public class WordpressWebRequest
    {
        #region members
        /// <summary>
        /// These are shared across all callers. WP_Request writes _url and _params, and
        /// RequestForData reads them.
        /// </summary>
        public static string _url;
        public static string dbPath;
        public static SyncObject data;

        public static NameValueCollection _params;
        #endregion

        #region Public methods
        /// <summary>
        /// Returns false only when an exception reaches the catch; with syncOnline false no request
        /// is built and data becomes an empty SyncObject. With resetDb the store is emptied first,
        /// so the server sends all its data.
        /// </summary>
        public static async Task<bool> WP_Request(bool syncOnline = false, bool resetDb = false)
        {
            try
            {
                // Wait blocks this worker thread until the store is cleared, so the snapshot taken
                // next already sees the empty store. With resetDb true, every list sent is
                // therefore empty.
                await Task.Run(() =>
                {
                    if (resetDb)
                    {
                        ResetDB().Wait();
                    }

                    if (syncOnline)
                    {
                        var sync = GetCurrentSyncData();
                        
                        string json = JsonConvert.SerializeObject(sync);

                        Console.WriteLine("requesting: " + json);

                        _url = App.URL;

                        _params = new NameValueCollection()
                        {
                            { "type", "all" },
                            { "action", "data" },
                            { "appdata", json},
                            { "applang", Settings.Language},
                            { "username", Settings.UserName},
                            { "password", Settings.Password }
                        };
                    }
                });

                // This task starts only after the first one finishes, so _url and _params are in
                // place. An exception from RequestForData comes out of Result wrapped in an
                // AggregateException and lands in the catch below.
                await Task.Run(() =>
                {
                    data = RequestForData(syncOnline).Result;
                });

                Console.WriteLine("Completed");

                return true;
            }
            catch (Exception e)
            {
                App.Capture(e);
                return false;
            }
        }

        /// <summary>
        /// Serializes to a JSON object with three arrays named lespakket, les and vak. Each array
        /// element carries id and updatedate.
        /// </summary>
        public class Syncdata
        {
            public List<SyncArrayItem> lespakket { get; set; }

            public List<SyncArrayItem> les { get; set; }

            public List<SyncArrayItem> vak { get; set; }

            public Syncdata()
            {
                lespakket = new List<SyncArrayItem>();
                les = new List<SyncArrayItem>();
                vak = new List<SyncArrayItem>();
            }
        }


        /// <summary>
        /// The realm instance is disposed when the method returns. If any step throws, the caller
        /// gets three empty lists rather than a partial snapshot.
        /// </summary>
        public static Syncdata GetCurrentSyncData()
        {
            try
            {
                var sync = new Syncdata();

                using var realm = Realm.GetInstance();

                sync.lespakket = SyncArrayItem.ParseObjects(realm.All<Lespakket>());
                sync.les = SyncArrayItem.ParseObjects(realm.All<Les>());
                sync.vak = SyncArrayItem.ParseObjects(realm.All<Vak>());

                return sync;
            }
            catch (Exception e)
            {
                App.Capture(e);
                return new Syncdata();
            }
        }

        /// <summary>
        /// Instances are built in memory with the id and update date of one stored record.
        /// </summary>
        public class SyncArrayItem : RealmObject
        {
            [Preserve]
            public int id {get; set; }
            [Preserve]
            public string updatedate { get; set; }
            [Preserve]
            public SyncArrayItem() { }
            
            public SyncArrayItem(int id, string  updatedate)
            {
                this.id = id;
                this.updatedate = updatedate;
            }

            /// <summary>
            /// The three overloads differ only in element type. If anything in the loop throws, the
            /// items gathered so far are dropped and an empty list is returned.
            /// </summary>
            public static List<SyncArrayItem> ParseObjects(IEnumerable<Les> objects)
            {
                try
                {
                    List<SyncArrayItem> arr = new List<SyncArrayItem>();
                    foreach (var les in objects)
                    {
                        arr.Add(new SyncArrayItem(les.getId(), les.getUpdateDate()));
                    }
                    return arr;
                }catch (Exception e)
                {
                    App.Capture(e);
                    return new List<SyncArrayItem>();
                }
            }
            public static List<SyncArrayItem> ParseObjects(IEnumerable<Vak> objects)
            {
                try
                {
                    List<SyncArrayItem> arr = new List<SyncArrayItem>();
                    foreach (var vak in objects)
                    {
                        arr.Add(new SyncArrayItem(vak.getId(), vak.getUpdateDate()));
                    }
                    return arr;
                }
                catch (Exception e)
                {
                    App.Capture(e);
                    return new List<SyncArrayItem>();
                }
            }
            public static List<SyncArrayItem> ParseObjects(IEnumerable<Lespakket> objects)
            {
                try
                {
                    List<SyncArrayItem> arr = new List<SyncArrayItem>();
                    foreach (var lespakket in objects)
                    {

                        arr.Add(new SyncArrayItem(lespakket.getId(), lespakket.getUpdateDate()));
                    }
                    return arr;
                }
                catch (Exception e)
                {
                    App.Capture(e);
                    return new List<SyncArrayItem>();
                }
            }
        }
        
        /// <summary>
        /// With syncOnline false, no network call is made and an empty SyncObject is returned. No
        /// exception is caught here, so errors from the upload or from SyncObject reach the caller.
        /// </summary>
        public static async Task<SyncObject> RequestForData(bool syncOnline = false)
        {
            if (syncOnline)
            {
                Console.WriteLine("SYNC ONLINE");
                using (WebClient wb = new WebClient())
                {
                    // UploadValues sends the collection as a form-encoded POST and returns the raw
                    // response bytes.
                    var res = wb.UploadValues(_url, _params);
                    var resData = Encoding.Default.GetString(res);
                    Console.WriteLine("received data: " + resData);



                    Console.WriteLine("Length response " + resData.Length.ToString());

                    // Sync is called on the new object before it is returned, so callers receive
                    // it after that step.
                    var sync = new SyncObject(resData, true);

                    sync.Sync();

                    return sync;
                }
            }
            else
            {
                return new SyncObject();
            }
        }

        /// <summary>
        /// All removals share one write transaction. If a removal throws, the transaction is
        /// disposed without Commit and none of them take effect; the method then returns false.
        /// </summary>
        public static async Task<bool> ResetDB()
        {
            try
            {
                using var realm = await Realm.GetInstanceAsync();
                using (var trans = realm.BeginWrite())
                {
                    realm.RemoveAll<Content>();
                    realm.RemoveAll<ContentExtra>();
                    realm.RemoveAll<Les>();
                    realm.RemoveAll<ContentListItem>();
                    realm.RemoveAll<ContentExtraListItem>();
                    realm.RemoveAll<Content>();
                    realm.RemoveAll<Vak>();
                    realm.RemoveAll<Lespakket>();
                    realm.RemoveAll<LespakketLes>();
                    realm.RemoveAll<LesVak>();

                    trans.Commit();
                }
                return true;
            }
            catch (Exception e)
            {
                App.Capture(e);
            }
            return false;
        }
        #endregion
    }
}
