/*
 * Tests how sync data turns into local store content. The first test feeds SyncObject hand-built
 * JSON, reads curricula, lessons, courses, blocks and list items back through SyncObject and
 * MELNEMEX, and then syncs a second batch of updates. The other two tests edit the server's copy
 * of data.json and check what a restart, or WordpressWebRequest.WP_Request, brings into the store
 * and onto the screens.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TeltaRen.Tests
{
    public class SyncTests
    {
        /// <summary>
        /// Builds one content block in the shape the sync JSON uses. The items become entries with
        /// list_index 0, 1 and so on, and they fill only the array named by type. For type "videos"
        /// with one item, content_videos holds content = item, list_index = 0 and label "item 0",
        /// and the other three arrays stay empty.
        /// </summary>
        static object Block(int index, string type, string titel = "", string tekst = "", string leesMeer = "", string[] items = null)
        {
            // A null items becomes an empty list, so a text-only block carries four empty arrays.
            var list = (items ?? new string[0]).Select((c, i) => new { content = c, list_index = i, label = "item " + i }).ToArray();
            return new
            {
                content_index = index, content_type = type, content_titel = titel, content_tekst = tekst, content_lees_meer = leesMeer,
                content_afbeeldingen = type == "afbeeldingen" ? list : new object[0],
                content_videos = type == "videos" ? list : new object[0],
                content_list_numbers = type == "list_numbers" ? list : new object[0],
                content_list_bullet = type == "list_bullet" ? list : new object[0],
            };
        }

        /// <summary>
        /// Same shape as Block, for beschrijving_extra, with each field prefixed content_extra_.
        /// The title is "Extra " plus the index, lees_meer is empty and items have no label. Unlike
        /// Block, items may not be null here.
        /// </summary>
        static object ExtraBlock(int index, string type, string tekst, string[] items)
        {
            var list = items.Select((c, i) => new { content_extra = c, list_index = i }).ToArray();
            return new
            {
                content_extra_index = index, content_extra_type = type, content_extra_titel = "Extra " + index, content_extra_tekst = tekst, content_extra_lees_meer = "",
                content_extra_afbeeldingen = type == "afbeeldingen" ? list : new object[0],
                content_extra_videos = type == "videos" ? list : new object[0],
                content_extra_list_numbers = type == "list_numbers" ? list : new object[0],
                content_extra_list_bullet = type == "list_bullet" ? list : new object[0],
            };
        }

        [Fact]
        public void SyncStoresCurriculaLessonsCoursesAndTheirBlocks()
        {
            // Starts from an empty database; this test calls SyncObject directly and creates no
            // server.
            WordpressWebRequest.ResetDB().Wait();
            string media = Path.Combine(Home.Folder, "media");
            Directory.CreateDirectory(media);
            // Only a.png is written to disk. v.mp4 and missing.png get file URIs with no file
            // behind them.
            File.WriteAllBytes(Path.Combine(media, "a.png"), new byte[] { 1, 2, 3 });
            string image = new Uri(Path.Combine(media, "a.png")).AbsoluteUri;
            string video = new Uri(Path.Combine(media, "v.mp4")).AbsoluteUri;
            string missing = new Uri(Path.Combine(media, "missing.png")).AbsoluteUri;

            // Each section has create, update and delete lists. Lessons 11 and 12 belong to
            // curriculum 1, lesson 13 belongs to curriculum 2, and lesson 11 links courses 21 and
            // 22.
            var syncdata = new
            {
                syncdata = new
                {
                    lespakket = new
                    {
                        create = new object[] {
                            new { id = 1, updatedate = "1", titel = "Pakket een", info = "<blue>Over</blue> een", lessen = new[] { 11, 12 } },
                            new { id = 2, updatedate = "1", titel = "Pakket twee", info = "twee", lessen = new[] { 13 } } },
                        update = new object[0], delete = new int[0]
                    },
                    les = new
                    {
                        create = new object[] {
                            new { id = 11, updatedate = "1", titel = "Les een", vakken = new[] { 21, 22 }, vakken_label = "Vak A, Vak B",
                                beschrijving = new[] {
                                    Block(0, "list_bullet", "Doel", "Tekst<br />een", "http://lees.example/meer", new[] { "rij 1", "rij 2" }),
                                    Block(1, "afbeeldingen", items: new[] { image, image }),
                                    Block(2, "videos", items: new[] { video }),
                                    Block(3, "list_numbers", items: new[] { "stap 1" }) },
                                beschrijving_extra = new[] { ExtraBlock(0, "list_bullet", "extra tekst", new[] { "extra rij" }) } },
                            new { id = 12, updatedate = "1", titel = "Les twee", vakken = new int[0], vakken_label = "", beschrijving = new object[0], beschrijving_extra = new object[0] },
                            new { id = 13, updatedate = "1", titel = "Les drie", vakken = new int[0], vakken_label = "", beschrijving = new object[0], beschrijving_extra = new object[0] } },
                        update = new object[0], delete = new int[0]
                    },
                    vak = new
                    {
                        create = new object[] {
                            new { id = 21, updatedate = "1", titel = "Vak A", beschrijving = new[] { Block(0, "list_bullet", "Vak tekst", "a", items: new[] { "vak rij" }) } },
                            new { id = 22, updatedate = "1", titel = "Vak B", beschrijving = new[] { Block(0, "afbeeldingen", items: new[] { missing }) } } },
                        update = new object[0], delete = new int[0]
                    },
                    message = new { whipe = false, lang = "en" }
                }
            };

            Assert.True(new SyncObject(JsonConvert.SerializeObject(syncdata)).Sync());

            // GetLessen(1) is expected to return only curriculum 1's lessons, in the order the
            // create list gave them.
            Assert.Equal(new[] { "Pakket een", "Pakket twee" }, SyncObject.GetLespaketten().Select(l => l.titel));
            Assert.Equal(new[] { "Les een", "Les twee" }, SyncObject.GetLessen(1).Select(l => l.titel));
            Les les = SyncObject.GetLes(11);
            Assert.Equal(new[] { "list_bullet", "afbeeldingen", "videos", "list_numbers" }, les.beschrijving.Select(c => c.content_type));
            Assert.Equal(new[] { "rij 1", "rij 2" }, les.beschrijving[0].content_list_bullet.Select(i => i.content));
            Assert.Equal("extra rij", les.beschrijving_extra.Single().content_extra_list_bullet.Single().content_extra);
            // GetContentListData looks items up by lesson id, block index and type; here that is
            // block 0 of lesson 11.
            Assert.Equal(new[] { "rij 1", "rij 2" }, MELNEMEX.GetContentListData(11, 0, ContentType.list_bullet).Select(i => i.content));
            var images = MELNEMEX.GetContentListData(11, 1, ContentType.afbeeldingen);
            // Image items are stored under local paths of the form /images/lesson_block_item/file
            // name. The second image of block 1 in lesson 11 becomes /images/11_1_1/a.png, so the
            // two identical URIs still get separate paths.
            Assert.Equal(new[] { "/images/11_1_0/a.png", "/images/11_1_1/a.png" }, images.Select(i => i.content));
            var videoItem = MELNEMEX.GetContentListData(11, 2, ContentType.videos).Single();
            // A video keeps its source URI in content_url, while content holds a local path built
            // the same way as for images.
            Assert.Equal(video, videoItem.content_url);
            Assert.Equal("/videos/11_2_0/v.mp4", videoItem.content);
            Assert.Equal("extra rij", MELNEMEX.GetContentExtraListData(11, 0, ContentType.list_bullet).Single().content);
            Vak vak = SyncObject.GetVak(21);
            Assert.Equal("Vak A", vak.titel);
            Assert.Equal("Vak tekst", vak.beschrijving.Single().content_titel);
            // The lang value in the sync message set Settings.Language to en.
            Assert.Equal("en", Settings.Language);
            string downloaded = Path.Combine(Home.Folder, "images/11_1_0/a.png");
            // The download may finish after Sync returns, so the test polls up to 50 times at 100
            // ms, about five seconds, before asserting that the file exists.
            for (int i = 0; i < 50 && !File.Exists(downloaded); i++) System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(downloaded));

            // An update for a course that isn't stored is passed over; a block with a new index is stored.
            var empty = new { create = new object[0], update = new object[0], delete = new int[0] };
            var update = new
            {
                syncdata = new
                {
                    lespakket = empty,
                    les = new { create = new object[0], delete = new int[0], update = new[] {
                        new { id = 12, updatedate = "2", titel = "Les twee nieuw", vakken = new int[0], vakken_label = "",
                            beschrijving = new[] { Block(0, "list_bullet", items: new[] { "nieuwe rij" }) }, beschrijving_extra = new object[0] } } },
                    vak = new { create = new object[0], delete = new int[0], update = new[] { new { id = 99, updatedate = "2", titel = "Onbekend", beschrijving = new object[0] } } },
                    message = new { whipe = false, lang = "en" }
                }
            };
            Assert.True(new SyncObject(JsonConvert.SerializeObject(update)).Sync());
            Les twee = SyncObject.GetLes(12);
            Assert.Equal("Les twee nieuw", twee.titel);
            // Lesson 12 had no blocks before, so its single list_bullet block with "nieuwe rij"
            // comes entirely from the update.
            Assert.Equal("nieuwe rij", twee.beschrijving.Single().content_list_bullet.Single().content);
        }

        [Fact]
        public void ServerChangesReachTheStoreAndTheLessonPage()
        {
            var server = new Server();
            var phone = Screen.Start(server, "en");
            phone.Touch("tap", "[Continue]");
            phone.LoginAs("juf@school.example", "gym123");

            // Edits the server file after login. The first lesson (id 201 in the assertions below)
            // gets a new title, course list and first block, the second lesson loses its courses,
            // the second course entry (302) is removed, and the first curriculum now lists lessons
            // 201 and 203.
            JObject data = server.Data;
            var les = (JObject)data["les"][0];
            les["titel"] = "Les 1: Klauteren";
            les["updatedate"] = "2024-02-01 10:00";
            les["vakken"] = new JArray(301);
            les["beschrijving"][0]["content_tekst"] = "Nieuwe doelen";
            les["beschrijving"][0]["content_list_bullet"] = JArray.FromObject(new[] { new { list_index = 0, content = "Alleen het klimrek" } });
            data["les"][1]["vakken"] = new JArray();
            data["les"][1]["updatedate"] = "2024-02-01 10:00";
            data["vak"][1].Remove();
            data["lespakket"][0]["lessen"] = new JArray(201, 203);
            data["lespakket"][0]["updatedate"] = "2024-02-01 10:00";
            server.Save(data);

            // The store assertions that follow Restart expect the new phone to have synced the
            // edited file while starting, before any touch.
            phone = Screen.Restart(server);
            Assert.Equal("Les 1: Klauteren", SyncObject.GetLes(201).titel);
            Assert.Equal(new[] { "Alleen het klimrek" }, MELNEMEX.GetContentListData(201, 0, ContentType.list_bullet).Select(i => i.content));
            // Course 302 is gone from the file, so the store is expected to no longer hold it.
            Assert.Null(SyncObject.GetVak(302));
            // The new lessen array of curriculum 101 leaves two lessons, in this order.
            Assert.Equal(new[] { "Les 1: Klauteren", "Les 3: Springen" }, SyncObject.GetLessen(101).Select(l => l.titel));

            string screen = phone.Touch("tap", "row: Les 1: Klauteren");
            Assert.Contains("\"Nieuwe doelen\"", screen);
            Assert.Contains("\"Alleen het klimrek\"", screen);
            Assert.DoesNotContain("Matten eronder", screen);
            // With vakken now [301], the Courses list is expected to show the Klimmen row and no
            // Balanceren row.
            screen = phone.Touch("tap", "[Courses]");
            Assert.Contains("row: Course 1 | Klimmen", screen);
            Assert.DoesNotContain("Balanceren", screen);
        }

        [Fact]
        public void WhipeAndResetStartFromAnEmptyStore()
        {
            var server = new Server();
            Screen.Start(server, "en");
            Assert.True(new WordpressLogin().Login("juf@school.example", "gym123").valid);
            Assert.True(WordpressWebRequest.WP_Request(true, true).Result);
            Assert.Equal(2, SyncObject.GetLespaketten().Count);

            // Another language: the server answers whipe and creates everything anew.
            Settings.Language = "de";
            Assert.True(WordpressWebRequest.WP_Request(true, false).Result);
            Assert.True(WordpressWebRequest.data.message.whipe);
            // After the whipe the ids match the server file exactly, with nothing left from the
            // first sync.
            Assert.Equal(new[] { 101, 102 }, SyncObject.GetLespaketten().Select(l => l.id));
            Assert.Equal(3, SyncObject.GetLessen().Count);

            // A new login in the same language: the server sends creates only, for what it has.
            JObject data = server.Data;
            // Removes the second curriculum from the file. After the next sync only 101 is
            // expected in the store, while the lesson count stays at three.
            data["lespakket"][1].Remove();
            server.Save(data);
            Assert.True(WordpressWebRequest.WP_Request(true, true).Result);
            Assert.False(WordpressWebRequest.data.message.whipe);
            Assert.Equal(new[] { 101 }, SyncObject.GetLespaketten().Select(l => l.id));
            Assert.Equal(3, SyncObject.GetLessen().Count);
        }
    }
}
