/*
 * Turns a JSON sync payload into changes on the local Realm store of lespakketten, lessen, vakken,
 * their link rows and their content blocks, and reads that data back. The parsing constructor
 * splits the payload into create, update and delete containers plus a message, and Sync then runs
 * an optional wipe, InsertData, UpdateData and DeleteData, in that order, on a pool thread. Insert
 * and update both flatten each parent's content blocks into list item rows keyed by parent id,
 * block index and list kind name, passing image entries through ImageDownloader.Download and video
 * entries through VideoUrlCreator.Create. The static getters rebuild blocks from those same three
 * keys, and the LesVak and LespakketLes tables tie lessen to vakken and lespakketten to lessen by
 * id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Realms;
using System.IO;
using Android.OS;

namespace TeltaRen
{
    /// <summary>
    /// An instance holds one parsed payload, and its videos and videosExtra lists keep growing
    /// across every list-building call made on it, at insert and at update alike.
    /// </summary>
    public class SyncObject
    {

        /// <summary>
        /// Each container is used the same way by the sync methods: create and update hold whole
        /// objects, and delete holds plain ids.
        /// </summary>
        public SyncListContainerLespakket lespakket { get; set; }
        public SyncListContainerLes les { get; set; }
        public SyncListContainerVak vak { get; set; }

        /// <summary>
        /// Carries lang, which is copied into Settings.Language during construction, and whipe,
        /// which makes Sync clear every table before inserting.
        /// </summary>
        public SyncMessage message { get; set; }

        public string JSON { get; set; }

        /// <summary>
        /// Every video list item processed on the insert or update path is appended here after its
        /// content has been rewritten, and nothing in this class clears these lists.
        /// </summary>
        List<ContentListItem> videos = new List<ContentListItem>();
        List<ContentExtraListItem> videosExtra = new List<ContentExtraListItem>();

        /// <summary>
        /// The string must be a JSON object with a syncdata member, because indexing a missing
        /// syncdata token dereferences null and throws before any container is built.
        /// </summary>
        public SyncObject(string jsonstring = "", bool debug = false)
        {

            JToken syncdata = JObject.Parse(jsonstring)["syncdata"];

            lespakket = new SyncListContainerLespakket(syncdata["lespakket"]);
            les = new SyncListContainerLes(syncdata["les"]);
            vak = new SyncListContainerVak(syncdata["vak"]);
            message = new SyncMessage(syncdata["message"]);


            // Setting the language is a side effect of parsing alone, so it happens even if Sync
            // is never called.
            Settings.Language = message.lang;
            Console.WriteLine(message.lang);
            Console.WriteLine(message.whipe);

            // Only logs the sizes of the nine create, update and delete lists and changes no
            // state.
            if (debug)
            {
                Debug();
            }
        }

        /// <summary>
        /// Leaves the containers and message null, so Sync, InsertData, UpdateData, DeleteData and
        /// Debug all need an instance built by the parsing constructor, while the static getters do
        /// not.
        /// </summary>
        public SyncObject() { }

        /// <summary>
        /// Blocks the calling thread until the whipe (when the message asks for it), the creates,
        /// the updates and the deletes finish on a pool thread. It returns what InsertData returns.
        /// </summary>
        public bool Sync()
        {
            // The lambda writes this flag on a pool thread, and reading it afterwards is
            // meaningful only because Wait blocks until that thread has finished.
            bool inserted = false;
            Task.Run(() =>
            {
                // The wipe runs first so that the creates land in empty tables. Because
                // WhipeAllData captures its own errors, a failed wipe does not stop the insert.
                if (message.whipe)
                {
                    WhipeAllData().Wait();
                }
                inserted = InsertData();
                // The update runs after the insert so it finds rows created by this same payload,
                // and the delete runs last so an id listed for both update and delete ends up
                // removed. An exception from UpdateData or DeleteData surfaces from Wait wrapped
                // in an AggregateException.
                UpdateData();
                DeleteData();
                Console.WriteLine("DONE");
            }).Wait();

            return inserted;
        }


        public bool InsertData()
        {
            // Link rows and content rows are collected completely before the write transaction
            // opens, so the image and video processing inside GetContentSet runs outside that
            // transaction.
            List<LesVak> lesVakken = new List<LesVak>();
            List<LespakketLes> lespakketLessen = new List<LespakketLes>();
            List<Content> content = new List<Content>();
            List<ContentExtra> contentExtra = new List<ContentExtra>();
            List<ContentListItem> contentListItems = new List<ContentListItem>();
            List<ContentExtraListItem> contentExtraListItems = new List<ContentExtraListItem>();
            
            //generate content for all/new lespakketten, lessen and vakken.
            foreach(Vak _vak in vak.create)
            {
                // Vak content rows take the vak id as content_id, and GetVak later reads them back
                // through that id. These calls sit outside the try below, so an exception from
                // them leaves InsertData without a result.
                ContentSet cset = GetContentSet(_vak.beschrijving,_vak.id);
                foreach(Content c in cset.content)
                {
                    content.Add(c);
                }
                foreach(ContentListItem ct in cset.contentListItems)
                {
                    contentListItems.Add(ct);
                }
            }

            // Each les in the create list yields one LesVak row per id in its vakken list, its
            // content rows and its extra content rows. For example, les 12 with vakken [3,5] gives
            // the pairs (12,3) and (12,5).
            foreach(Les _les in les.create)
            {
                foreach(int v in _les.vakken)
                {
                    lesVakken.Add(new LesVak(){les_id = _les.id, vak_id = v});
                }
                ContentSet cset = GetContentSet(_les.beschrijving,_les.id);
                foreach(Content c in cset.content)
                {
                    content.Add(c);
                }
                foreach(ContentListItem ct in cset.contentListItems)
                {
                    contentListItems.Add(ct);
                }

                ContentExtraSet csext = GetContentExtraSet(_les.beschrijving_extra, _les.id);
                foreach(ContentExtra cte in csext.contentExtra){
                    contentExtra.Add(cte);
                }
                foreach(ContentExtraListItem ct in csext.contentExtraListItems){
                    contentExtraListItems.Add(ct);
                }

            }

            // Only link rows are built for a lespakket: one LespakketLes for each les id it lists,
            // and no content rows.
            foreach(Lespakket _lp in lespakket.create)
            {
                foreach(int les in _lp.lessen)
                {
                    lespakketLessen.Add(new LespakketLes(){les_id = les, lespakket_id = _lp.id});
                }
            }

            try
            {
                // Every row from this payload is added inside a single write, so the whole set
                // either commits together or not at all.
                Realm realm = Realm.GetInstance();
                Console.WriteLine("Inserting data");
                // write changes to realm
                using (var trans = realm.BeginWrite())
                {

                    foreach(Lespakket _lp in lespakket.create)
                    {
                        realm.Add(_lp);
                    }
                    foreach(LespakketLes _lpl in lespakketLessen)
                    {
                        realm.Add(_lpl);
                    }

                    foreach(Les _l in les.create)
                    {
                        realm.Add(_l);
                    }
                    foreach(LesVak _lv in lesVakken)
                    {
                        realm.Add(_lv);
                    }

                    foreach(Vak _vak in vak.create)
                    {
                        realm.Add(_vak);
                    }

                    foreach(Content c in content)
                    {
                        realm.Add(c);
                    }
                    foreach(ContentListItem item in contentListItems)
                    {
                        realm.Add(item);
                    }

                    foreach(ContentExtra c in contentExtra)
                    {
                        realm.Add(c);
                    }
                    foreach(ContentExtraListItem item in contentExtraListItems)
                    {
                        realm.Add(item);
                    }

                    // If any Add throws, this Commit is skipped, and disposing the uncommitted
                    // transaction rolls the write back, so no row from this batch is stored and
                    // the method returns false.
                    trans.Commit();
                    Console.WriteLine("Inserting done");
                }
                return true;
            }
            catch(Exception ex)
            {
                // The exception goes to App.Capture and stops there, and the caller only sees
                // false.
                App.Capture(ex);
                return false;
            }
        }

        /// <summary>
        /// Clears all nine record types in one write. On failure the exception is captured and the
        /// method completes normally, which is why Sync carries on with the insert.
        /// </summary>
        public async Task WhipeAllData()
        {
            try{
                Realm realm = await Realm.GetInstanceAsync();
                using (var transaction = realm.BeginWrite())
                {
                    // Link tables and list item tables are cleared along with their parents, so no
                    // rows from the previous data set are left behind to be read by the getters.
                    realm.RemoveAll<Content>();
                    realm.RemoveAll<ContentExtra>();
                    realm.RemoveAll<Les>();
                    realm.RemoveAll<ContentListItem>();
                    realm.RemoveAll<ContentExtraListItem>();
                    realm.RemoveAll<Vak>();
                    realm.RemoveAll<Lespakket>();
                    realm.RemoveAll<LespakketLes>();
                    realm.RemoveAll<LesVak>();

                    transaction.Commit();
                }
            }
            catch(Exception ex){
                App.Capture(ex);
            }
            
        }


        /// <summary>
        /// Applies the update lists. Scalar fields are changed in place; link rows are reconciled
        /// against the incoming id lists; content list items are removed and rebuilt. New link and
        /// list rows are collected first and added at the end of the same transaction.
        /// </summary>
        public void UpdateData()
        {
            
            // These rows are only queued while the loops run and are added just before the commit.
            List<ContentListItem> contentListItems = new List<ContentListItem>();
            List<ContentExtraListItem> contentExtraListItems = new List<ContentExtraListItem>();

            List<LesVak> lesVakken = new List<LesVak>();
            List<LespakketLes> lespakketLessen = new List<LespakketLes>();
           // The instance belongs to the calling thread. Under Sync that is the pool thread, and
           // UpdateContent later opens an instance on this same thread, which is how it sees the
           // open transaction.
           Realm realm = Realm.GetInstance();

            using (var transaction = realm.BeginWrite())
            {

                foreach(Vak _vak in vak.update)
                {
                    // A vak that is not stored is skipped, as the les and lespakket loops skip
                    // missing rows.
                    Vak v = realm.All<Vak>().Where(x => x.id == _vak.id).FirstOrDefault();
                    // The content update below runs whether or not the vak row was found, so
                    // blocks for an unknown vak id are still stored.
                    if (v != null)
                    {
                        v.creationdate = _vak.creationdate;
                        v.updatedate = _vak.updatedate;
                        v.titel = _vak.titel;
                    }

                    // UpdateContent writes within this open write transaction.
                    contentListItems.AddRange(UpdateContent(_vak.beschrijving,_vak.id));
                }

                foreach(Les _les in les.update)
                {
                    // Every stored row with this id is updated, not just the first one found.
                    List<Les> storedLessen = realm.All<Les>().Where(x => x.id == _les.id).ToList();
                    foreach(Les storedLes in storedLessen)
                    {
                        storedLes.creationdate = _les.creationdate;
                        storedLes.updatedate = _les.updatedate;
                        storedLes.titel = _les.titel;
                        storedLes.vakken_label = _les.vakken_label;
                    }

                    contentListItems.AddRange(UpdateContent(_les.beschrijving,_les.id));
                    contentExtraListItems.AddRange(UpdateContentExtra(_les.beschrijving_extra,_les.id));

                    foreach(int vak in _les.vakken)
                    {
                        foreach(Les storedLes in realm.All<Les>().Where(v => v.id == _les.id).ToList())
                        {
                            storedLes.creationdate = _les.creationdate;
                            storedLes.updatedate = _les.updatedate;
                            storedLes.titel = _les.titel;
                        }

                        // This check only sees rows that are already stored, because queued LesVak
                        // rows are added after the loops. If an id appears twice in the incoming
                        // vakken, two rows get queued for it.
                        if(realm.All<LesVak>().Where(l => l.les_id == _les.id && l.vak_id == vak).ToList().Count == 0)
                        {
                            lesVakken.Add(new LesVak(){les_id = _les.id, vak_id = vak});
                        }
                    }
                    // Works over a ToList snapshot so the removals do not change the collection
                    // being walked. For example, with stored vakken {3,5} and incoming [5,7] for
                    // les 12, the code queues (12,7) above and removes (12,3) here.
                    foreach(LesVak _lv in realm.All<LesVak>().Where(l => l.les_id == _les.id).ToList())
                    {
                        if(!_les.vakken.Contains(_lv.vak_id))
                        {
                            realm.RemoveRange(realm.All<LesVak>().Where(l => l.les_id == _les.id && l.vak_id == _lv.vak_id));
                        }
                    }
                }

                // Lespakket updates change the scalar fields of every matching row, then reconcile
                // the LespakketLes links against the incoming lessen list in the same way as les
                // and vak.
                foreach(Lespakket _lp in lespakket.update)
                {
                    List<Lespakket> lps = realm.All<Lespakket>().Where(lp => lp.id == _lp.id).ToList();

                    foreach(Lespakket lp in lps)
                    {
                        lp.creationdate = _lp.creationdate;
                        lp.updatedate = _lp.updatedate;
                        lp.titel = _lp.titel;
                        lp.info = _lp.info;
                    }

                    foreach(int les in _lp.lessen)
                    {
                        // An empty incoming lessen list queues nothing here, and the loop below
                        // then removes every stored link for this lespakket.
                        if(realm.All<LespakketLes>().Where(lp => lp.lespakket_id == _lp.id && lp.les_id == les).ToList().Count == 0)
                        {
                            lespakketLessen.Add(new LespakketLes(){lespakket_id = _lp.id, les_id = les});
                        }
                    }

                    foreach(LespakketLes _lpl in realm.All<LespakketLes>().Where(lp => lp.lespakket_id == _lp.id).ToList())
                    {
                        if(!_lp.lessen.Contains(_lpl.les_id))
                        {
                            realm.RemoveRange(realm.All<LespakketLes>().Where(l => l.lespakket_id == _lpl.lespakket_id && l.les_id == _lpl.les_id));
                        }
                    }
                }

                // Queued rows are added only after every RemoveRange has run, so a later
                // UpdateContent for the same parent id and block index cannot delete items built
                // earlier in this pass.
                foreach(LesVak _lv in lesVakken)
                {
                    realm.Add(_lv);
                }
                foreach(LespakketLes _lpl in lespakketLessen)
                {
                    realm.Add(_lpl);
                }

                foreach(ContentListItem item in contentListItems){
                    realm.Add(item);
                }
                foreach(ContentExtraListItem item in contentExtraListItems){
                    realm.Add(item);
                }

                // If anything throws before this point, disposal rolls back every change made in
                // this call, and the exception propagates to the caller.
                transaction.Commit();
            }
        }

        /// <summary>
        /// For each incoming content block, copies its text fields onto the stored block with the
        /// same index under parent id, or stores it when there is none, then deletes that block's
        /// old list items. The returned replacement items are added later by the caller.
        /// </summary>
        public List<ContentListItem> UpdateContent(List<Content> _content, int id)
        {

           List<ContentListItem> contentListItems = new List<ContentListItem>();

            foreach(Content content in _content)
            {
                // The parent id is written onto the incoming block before the lookup and before a
                // possible Add, so a newly stored block carries it and the list items built below
                // read it from here.
                content.content_id = id;
                Realm realm = Realm.GetInstance();
                // Joins the write that UpdateData holds open; Realm allows one write a thread.
                using (var transaction = realm.IsInTransaction ? null : realm.BeginWrite())
                {
                    // Stored blocks are matched by (content_index, parent id). An incoming block
                    // with a new index matches nothing and is created here.
                    List<Content> contents = realm.All<Content>().Where(c => c.content_index == content.content_index && c.content_id == id).ToList();
                    // The incoming object itself becomes the stored row. With stored indexes {0,1}
                    // and incoming {0,1,2} under parent 12, blocks 0 and 1 are updated and block 2
                    // is added. A stored block whose index no longer arrives stays, along with its
                    // list items.
                    if (contents.Count == 0)
                    {
                        realm.Add(content);
                    }
                    
                    // For a block that was just added, the list is empty and this loop does
                    // nothing.
                    foreach(Content c in contents)
                    {
                        c.content_tekst = content.content_tekst;
                        c.content_type = content.content_type;
                        c.content_titel = content.content_titel;
                        c.content_lees_meer = content.content_lees_meer;
                    }

                    // Old list items are removed only for the indexes that arrive in this payload,
                    // matched on the same pair of keys the getters use.
                    realm.RemoveRange(realm.All<ContentListItem>().Where(c => c.content_id == content.content_id && c.content_parent_index == content.content_index));

                    // When the outer write is active, transaction is null: using skips disposing
                    // it, and committing is left to UpdateData.
                    transaction?.Commit();
                }
                // The four list kinds are rebuilt after the delete; the caller adds them.
                contentListItems.AddRange(UpdateContentListItems(content.content_list_bullet,content,ContentType.list_bullet));
                // The lists are rebuilt in the order bullet, numbers, afbeeldingen, videos. The
                // order does not affect reads, because GetContentListData filters by kind and
                // sorts by list_index.
                contentListItems.AddRange(UpdateContentListItems(content.content_list_numbers,content,ContentType.list_numbers));
                contentListItems.AddRange(UpdateContentListItems(content.content_afbeeldingen,content,ContentType.afbeeldingen));
                contentListItems.AddRange(UpdateContentListItems(content.content_videos,content,ContentType.videos));
            }
           return contentListItems;
        }
        /// <summary>
        /// Mirrors UpdateContent for extra blocks, matching stored rows on content_extra_index and
        /// content_extra_id and returning the rebuilt extra list items without storing them.
        /// </summary>
        public List<ContentExtraListItem> UpdateContentExtra(List<ContentExtra> _contentExtra, int id)
        {
            List<ContentExtraListItem> contentExtraListItems = new List<ContentExtraListItem>();

            foreach(ContentExtra contentExtra in _contentExtra)
            {
                // As in UpdateContent, the parent id must be set before the query and the Add so
                // the stored block and its items point at the les.
                contentExtra.content_extra_id = id;
                Realm realm = Realm.GetInstance();
                using (var transaction = realm.IsInTransaction ? null : realm.BeginWrite())
                {
                    List<ContentExtra> contents = realm.All<ContentExtra>().Where(c => c.content_extra_index == contentExtra.content_extra_index && c.content_extra_id == id).ToList();
                    if (contents.Count == 0)
                    {
                        realm.Add(contentExtra);
                    }

                    foreach(ContentExtra c in contents)
                    {
                        c.content_extra_tekst = contentExtra.content_extra_tekst;
                        c.content_extra_type = contentExtra.content_extra_type;
                        c.content_extra_titel = contentExtra.content_extra_titel;
                        c.content_extra_lees_meer = contentExtra.content_extra_lees_meer;
                    }
                    // Removes the old extra items of this block only, keyed by the parent id and
                    // this block's index.
                    realm.RemoveRange(realm.All<ContentExtraListItem>().Where(c => c.content_extra_id == contentExtra.content_extra_id 
                                                                                && c.content_extra_parent_index == contentExtra.content_extra_index));

                    transaction?.Commit();
                }
                
                contentExtraListItems.AddRange(UpdateContentExtraListItems(contentExtra.content_extra_list_bullet,contentExtra,ContentType.list_bullet));
                contentExtraListItems.AddRange(UpdateContentExtraListItems(contentExtra.content_extra_list_numbers,contentExtra,ContentType.list_numbers));
                contentExtraListItems.AddRange(UpdateContentExtraListItems(contentExtra.content_extra_afbeeldingen,contentExtra,ContentType.afbeeldingen));
                contentExtraListItems.AddRange(UpdateContentExtraListItems(contentExtra.content_extra_videos,contentExtra,ContentType.videos));

            }
            Console.WriteLine("contentExtraListItems.Count: "+contentExtraListItems.Count);

            return contentExtraListItems;
        }

        /// <summary>
        /// Tags each incoming item with the list kind, parent id and block index, rewrites image
        /// and video entries, and returns the items for the caller to add. The input items are
        /// modified in place.
        /// </summary>
        public List<ContentListItem> UpdateContentListItems(List<ContentListItem> listitems, Content content,ContentType type)
        {
            List<ContentListItem> contentListItems = new List<ContentListItem>(listitems.Count);

            foreach(ContentListItem item in listitems)
            {
                // The list kind, as SaveContentListItem stores it: GetContentListData filters on
                // the list kind name.
                item.content_type = type.ToString();
                // Both parent keys are assigned before the file name below is built, because that
                // name reads item.content_parent_index.
                item.content_id = content.content_id;
                item.content_parent_index = content.content_index;
                
                if(type == ContentType.afbeeldingen)
                {
                    if(item.content != null)
                    {
                        // Images with no content are left as they are. Otherwise the name passed
                        // is parent id, block index and list index, so content_id 12, block 2 and
                        // list_index 0 give "/12_2_0".
                        item.content = ImageDownloader.Download(item.content, "/"+content.content_id+"_"+item.content_parent_index+"_"+item.list_index);
                    }
                }

                if(type == ContentType.videos)
                {
                    // The incoming video value is kept in content_url before content is replaced
                    // with what VideoUrlCreator.Create returns.
                    item.content_url = item.content;

                    item.content = VideoUrlCreator.Create(item.content, "/"+content.content_id+"_"+item.content_parent_index+"_"+item.list_index);
                    videos.Add(item);
                }

                contentListItems.Add(item);
            }

            return contentListItems;
        }

        /// <summary>
        /// The extra-content counterpart of UpdateContentListItems, with the same tagging, the same
        /// naming scheme and the same video handling, collecting videos into videosExtra.
        /// </summary>
        public List<ContentExtraListItem> UpdateContentExtraListItems(List<ContentExtraListItem> listitems,ContentExtra contentExtra, ContentType type)
        {
            List<ContentExtraListItem> contentExtraListItems = new List<ContentExtraListItem>(listitems.Count);

            foreach(ContentExtraListItem item in listitems)
            {
                item.content_extra_type = type.ToString();
                item.content_extra_id = contentExtra.content_extra_id;
                item.content_extra_parent_index = contentExtra.content_extra_index;

                if(type == ContentType.afbeeldingen)
                {
                    if(item.content_extra != null)
                    {
                        item.content_extra = ImageDownloader.Download(item.content_extra, "/"+contentExtra.content_extra_id+"_"+item.content_extra_parent_index+"_"+item.list_index);
                    }
                }

                if(type == ContentType.videos)
                {
                    item.content_extra_url = item.content_extra;

                    item.content_extra = VideoUrlCreator.Create(item.content_extra, "/"+contentExtra.content_extra_id+"_"+item.content_extra_parent_index+"_"+item.list_index);
                    videosExtra.Add(item);
                }

                contentExtraListItems.Add(item);
            }

            return contentExtraListItems;
        }

        /// <summary>
        /// Removes only Vak, Les and Lespakket rows by id, in a single write. Their link rows and
        /// content rows are left in place, and an id with no stored row removes nothing.
        /// </summary>
        public void DeleteData()
        {
            Realm realm = Realm.GetInstance();
            using (var transaction = realm.BeginWrite())
            {

                foreach(int id in vak.delete)
                {
                    realm.RemoveRange(realm.All<Vak>().Where(_vak => _vak.id == id));
                }
                foreach(int id in les.delete)
                {
                    realm.RemoveRange(realm.All<Les>().Where(_les => _les.id == id));
                }
                foreach(int id in lespakket.delete)
                {
                    realm.RemoveRange(realm.All<Lespakket>().Where(_lp => _lp.id == id));
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Sets the parent id on every block and flattens its four list kinds into one item list.
        /// Nothing is stored here; InsertData adds both lists inside its transaction.
        /// </summary>
        public ContentSet GetContentSet(List<Content> _content, int id)
        {
            ContentSet cs = new ContentSet()
                                        {
                                           content = new List<Content>(_content.Count),
                                            contentListItems = new List<ContentListItem>()
                                        };
            foreach(Content c in _content)
            {
                // This must happen before SaveContentListItem runs, because that method copies
                // content_id from the block onto each item.
                c.content_id = id;
                cs.content.Add(c);

                // Items are gathered in the order afbeeldingen, videos, numbers, bullet. Each
                // item's kind is stored, so this order does not affect how they are read back.
                List<ContentListItem> iAfbeeldingen = SaveContentListItem(c.content_afbeeldingen,c,ContentType.afbeeldingen);
                List<ContentListItem> iVideos = SaveContentListItem(c.content_videos,c,ContentType.videos);
                List<ContentListItem> iListNumbers = SaveContentListItem(c.content_list_numbers,c,ContentType.list_numbers);
                List<ContentListItem> iListBullet = SaveContentListItem(c.content_list_bullet,c,ContentType.list_bullet);

                cs.contentListItems.AddRange(iAfbeeldingen);
                cs.contentListItems.AddRange(iVideos);
                cs.contentListItems.AddRange(iListNumbers);
                cs.contentListItems.AddRange(iListBullet);
            }
            return cs;
        }

        /// <summary>
        /// Same flattening as GetContentSet for extra blocks, except that a failure while building
        /// one block's items is captured and the next block is processed.
        /// </summary>
        public ContentExtraSet GetContentExtraSet(List<ContentExtra> _contentextra, int id)
        {
            ContentExtraSet ces = new ContentExtraSet();
            ces.contentExtra = new List<ContentExtra>(_contentextra.Count);
            ces.contentExtraListItems = new List<ContentExtraListItem>();
            foreach(ContentExtra c in _contentextra)
            {
                c.content_extra_id = id;
                ces.contentExtra.Add(c);
                // This log line sits outside the try, so a null afbeeldingen list throws out of
                // the method instead of being captured.
                Console.WriteLine("content_extra_afbeeldingen: "+c.content_extra_afbeeldingen.Count);
                // The four AddRange calls come only after all four builds succeed, so if the
                // videos build throws, that block keeps its ContentExtra row but contributes no
                // list items at all.
                try 
                {
                    List<ContentExtraListItem> iAfbeeldingen = SaveContentExtraListItem(c.content_extra_afbeeldingen,c,ContentType.afbeeldingen);
                    List<ContentExtraListItem> iVideos = SaveContentExtraListItem(c.content_extra_videos,c,ContentType.videos);
                    List<ContentExtraListItem> iListNumbers = SaveContentExtraListItem(c.content_extra_list_numbers,c,ContentType.list_numbers);
                    List<ContentExtraListItem> iListBullet = SaveContentExtraListItem(c.content_extra_list_bullet,c,ContentType.list_bullet);


                    ces.contentExtraListItems.AddRange(iAfbeeldingen);
                    ces.contentExtraListItems.AddRange(iVideos);
                    ces.contentExtraListItems.AddRange(iListNumbers);
                    ces.contentExtraListItems.AddRange(iListBullet);
                }
                catch(Exception ex)
                {
                    // Errors here go straight to App.SENTRY instead of App.Capture.
                    App.SENTRY.Capture(new SharpRaven.Data.SentryEvent(ex));
                }
                
            }
            return ces;
        }

        /// <summary>
        /// Insert-path twin of UpdateContentListItems, producing items tagged with the same keys
        /// and file names that GetContentListData and the update path rely on.
        /// </summary>
        public List<ContentListItem> SaveContentListItem(List<ContentListItem> listitems, Content content, ContentType type)
        {
            List<ContentListItem> contentListItems = new List<ContentListItem>();

            foreach(ContentListItem item in listitems)
            {
                item.content_id = content.content_id;
                item.content_parent_index = content.content_index;
                item.content_type = type.ToString();

                if(type == ContentType.afbeeldingen)
                {
                    if(item.content != null)
                    {
                        item.content = ImageDownloader.Download(item.content, "/"+content.content_id+"_"+item.content_parent_index+"_"+item.list_index);
                    }
                }

                if(type == ContentType.videos)
                {
                    item.content_url = item.content;

                    item.content = VideoUrlCreator.Create(item.content, "/"+content.content_id+"_"+item.content_parent_index+"_"+item.list_index);
                    videos.Add(item);
                }

                contentListItems.Add(item);
            }

            return contentListItems;
        }

        /// <summary>
        /// Insert-path twin of UpdateContentExtraListItems, with the same keys, naming and video
        /// capture into videosExtra.
        /// </summary>
        public List<ContentExtraListItem> SaveContentExtraListItem(List<ContentExtraListItem> listitems, ContentExtra contentExtra, ContentType type)
        {
            List<ContentExtraListItem> contentExtraListItems = new List<ContentExtraListItem>();

            foreach(ContentExtraListItem item in listitems)
            {
                item.content_extra_id = contentExtra.content_extra_id;
                item.content_extra_parent_index = contentExtra.content_extra_index;
                item.content_extra_type = type.ToString();

                if(type == ContentType.afbeeldingen)
                {
                    if(item.content_extra != null)
                    {
                        item.content_extra = ImageDownloader.Download(item.content_extra, "/"+contentExtra.content_extra_id+"_"+item.content_extra_parent_index+"_"+item.list_index);
                    }
                }

                if(type == ContentType.videos)
                {
                    item.content_extra_url = item.content_extra;

                    item.content_extra = VideoUrlCreator.Create(item.content_extra, "/"+contentExtra.content_extra_id+"_"+item.content_extra_parent_index+"_"+item.list_index);
                    videosExtra.Add(item);
                }

                contentExtraListItems.Add(item);
            }

            return contentExtraListItems;
        }

        /*Getters*/
        public static List<Lespakket> GetLespaketten()
        {
            // Any Realm failure is captured and an empty list is returned, so callers never
            // receive null from this getter.
            try 
            {
                // The count logged here comes from a separate query run before the one whose
                // result is returned.
                Console.WriteLine("GetLespaketten: " + Realm.GetInstance().All<Lespakket>().OrderBy(l => l._id).Count());
                return Realm.GetInstance().All<Lespakket>().OrderBy(l => l._id).ToList<Lespakket>();
            }
            catch (Exception ex){
                App.Capture(ex);
                return new List<Lespakket>();
            }
        }

        /// <summary>
        /// Filters on _id, while the sync methods match on id. An unmatched value returns an empty
        /// list.
        /// </summary>
        public static List<Lespakket> GetLespaketten(int _id){
            try 
            {
                return Realm.GetInstance().All<Lespakket>().Where(l => l._id == _id).OrderBy(l => l._id).ToList<Lespakket>();
            }
            catch (Exception ex){
                App.Capture(ex);
                return new List<Lespakket>();
            }
        }

        /// <summary>
        /// Unlike the other getters, this one has no catch, so Realm exceptions reach the caller.
        /// </summary>
        public static List<Les> GetLessen()
        {
            return Realm.GetInstance().All<Les>().OrderBy(l => l._id).ToList<Les>();
        }

        /// <summary>
        /// Follows the LespakketLes rows for this lespakket id in _id order and appends the
        /// matching lessen. Links to les 4 and then les 2 give [les 4, les 2], and a link whose les
        /// is gone adds nothing.
        /// </summary>
        public static List<Les> GetLessen(int id)
        {
            List<Les> lessen = new List<Les>();
            try 
            {
                foreach(LespakketLes lespakketles in Realm.GetInstance().All<LespakketLes>().Where(l => l.lespakket_id == id).OrderBy(l => l._id).ToList())
                {
                     lessen.AddRange(Realm.GetInstance().All<Les>().Where(les => les.id == lespakketles.les_id).OrderBy(l => l._id).ToList());
                }
                return lessen;
            }
            catch (Exception ex){
                // Returns whatever lessen were gathered before the failure, which may be only part
                // of the list.
                App.Capture(ex);
                return lessen;
            }
        }

        public static List<Vak> GetVakken()
        {
            try {
                return Realm.GetInstance().All<Vak>().OrderBy(v => v._id).ToList<Vak>();
            }
            catch (Exception ex){
                App.Capture(ex);
                return new List<Vak>();
            }
        }

        /// <summary>
        /// First throws when no les has this id. That exception is caught like any other, so null
        /// means either not found or failed while loading its content.
        /// </summary>
        public static Les GetLes(int id)
        {
            try 
            {
                Les les = Realm.GetInstance().All<Les>().Where(_l => _l.id == id).First();
                // Fills the description lists from the content tables, keyed by the same id used
                // as content_id when the les was synced.
                les.beschrijving = GetContent(id);
                les.beschrijving_extra = GetContentExtra(id);
                return les;
            }
            catch (Exception ex)
            {
                App.Capture(ex);
                return null;
            }
        }  

        /// <summary>
        /// Same lookup as GetLes, but without extra content, and it returns null when the vak is
        /// missing or loading fails.
        /// </summary>
        public static Vak GetVak(int id)
        {
            try 
            {
                Vak vak = Realm.GetInstance().All<Vak>().Where(_v => _v.id == id).First();
                vak.beschrijving = GetContent(id);
                return vak;
            }
            catch (Exception ex)
            {
                App.Capture(ex);
                return null;
            }
        }

        /// <summary>
        /// Loads the blocks for a parent id in _id order and attaches their four list kinds, found
        /// as they are written: by the parent id and the block's content_index.
        /// </summary>
        public static List<Content> GetContent(int parent_id)
        {
            try 
            {
                List<Content> content = Realm.GetInstance().All<Content>()
                                                            .Where(c => c.content_id == parent_id)
                                                            .OrderBy(c => c._id).ToList<Content>();

                foreach(Content c in content)
                {
                    c.content_afbeeldingen = GetContentListData(c.content_id,c.content_index,ContentType.afbeeldingen);
                    c.content_videos = GetContentListData(c.content_id,c.content_index,ContentType.videos);
                    c.content_list_bullet = GetContentListData(c.content_id,c.content_index,ContentType.list_bullet);
                    c.content_list_numbers = GetContentListData(c.content_id,c.content_index,ContentType.list_numbers);
                }

                return content;
            }
            catch (Exception ex)
            {
                // A failure while loading the blocks or their lists yields an empty list, never a
                // partly filled one.
                App.Capture(ex);
                return new List<Content>();
            }
            
        }

        /// <summary>
        /// Extra-content counterpart of GetContent, loading extra blocks by parent id in _id order
        /// and attaching their four list kinds by parent id and block index.
        /// </summary>
        public static List<ContentExtra> GetContentExtra(int parent_id)
        {
            try 
            {
                List<ContentExtra> content_extra = Realm.GetInstance().All<ContentExtra>()
                                                            .Where(c => c.content_extra_id == parent_id)
                                                            .OrderBy(c => c._id).ToList<ContentExtra>();
                foreach(ContentExtra c in content_extra)
                {
                    c.content_extra_afbeeldingen = GetContentExtraListData(c.content_extra_id,c.content_extra_index,ContentType.afbeeldingen);
                    c.content_extra_videos = GetContentExtraListData(c.content_extra_id,c.content_extra_index,ContentType.videos);
                    c.content_extra_list_bullet = GetContentExtraListData(c.content_extra_id,c.content_extra_index,ContentType.list_bullet);
                    c.content_extra_list_numbers = GetContentExtraListData(c.content_extra_id,c.content_extra_index,ContentType.list_numbers);
                }  
                return content_extra;
            }
            catch (Exception ex)
            {
                App.Capture(ex);
                return new List<ContentExtra>();
            }
        }

        /// <summary>
        /// Returns one list kind of one block, in list_index order. An unknown combination gives an
        /// empty list, and a failure is captured and also gives an empty list.
        /// </summary>
        public static List<ContentListItem> GetContentListData(int content_id, int content_parent_index, ContentType type)
        {
            try 
            {
                // The name is computed before the query so the predicate compares against a plain
                // string value, which matches the type.ToString() written at sync time.
                string _type = type.ToString();
                return Realm.GetInstance().All<ContentListItem>()
                                        .Where(c => c.content_id == content_id && c.content_parent_index == content_parent_index && c.content_type == _type)
                                        .OrderBy(c => c.list_index).ToList<ContentListItem>();
            }
            catch (Exception ex)
            {
                App.Capture(ex);
                return new List<ContentListItem>();
            }
        }

        /// <summary>
        /// Extra-content counterpart of GetContentListData, with the same three keys, the same
        /// list_index ordering and the same empty result on failure.
        /// </summary>
        public static List<ContentExtraListItem> GetContentExtraListData(int content_extra_id, int content_extra_parent_index, ContentType type)
        {
            try 
            {
                string _type = type.ToString();
                return Realm.GetInstance().All<ContentExtraListItem>()
                                        .Where(c => c.content_extra_id == content_extra_id && c.content_extra_parent_index == content_extra_parent_index && c.content_extra_type == _type)
                                        .OrderBy(c => c.list_index).ToList<ContentExtraListItem>();
            }
            catch (Exception ex)
            {
                App.Capture(ex);
                return new List<ContentExtraListItem>();
            }
        }

        /*Debug Stuff*/
        public void Debug()
        {
            // Assumes the parsing constructor ran, because every container is dereferenced here.
            Console.WriteLine("lespakket.update: "+lespakket.update.Count);
            Console.WriteLine("lespakket.create: "+lespakket.create.Count);
            Console.WriteLine("lespakket.delete: "+lespakket.delete.Count);

            Console.WriteLine("les.update: "+les.update.Count);
            Console.WriteLine("les.create: "+les.create.Count);
            Console.WriteLine("les.delete: "+les.delete.Count);

            Console.WriteLine("vak.update: "+vak.update.Count);
            Console.WriteLine("vak.create: "+vak.create.Count);
            Console.WriteLine("vak.delete: "+vak.delete.Count);
        }

        /// <summary>
        /// Pairs a parent's blocks with their flattened list items, as GetContentSet returns them
        /// and InsertData consumes them.
        /// </summary>
        public class ContentSet{
            public List<Content> content { get; set; }
            public List<ContentListItem> contentListItems { get; set; }
        }

        /// <summary>
        /// The extra-content pair built by GetContentExtraSet. If item building fails for a block,
        /// its list items may be fewer than its blocks would suggest.
        /// </summary>
        public class ContentExtraSet{
            public List<ContentExtra> contentExtra { get; set; }
            public List<ContentExtraListItem> contentExtraListItems { get; set; }
        }
    }
}
