// Stand-in for the Realm database (Realm NuGet package, not served here): the members the app calls.
// Objects live in memory, one list a type; a committed write saves them (without [Ignored] members)
// to default.realm.json in the Personal folder, read back at the first GetInstance. As Realm does, it
// refuses a second write on a thread that has one open.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Realms
{
    /// <summary>
    /// This is empty here; Realm's RealmObject tracks whether an object is managed, and these
    /// objects stay plain.
    /// </summary>
    public class RealmObject { }

    [AttributeUsage(AttributeTargets.Property)] public class PrimaryKeyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property)] public class IndexedAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property)] public class IgnoredAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class PreserveAttribute : Attribute { }

    public class Realm : IDisposable
    {
        static Realm instance;
        static readonly object sync = new object();

        readonly string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "default.realm.json");
        readonly JObject stored;
        readonly Dictionary<Type, IList> tables = new Dictionary<Type, IList>();
        readonly Stack<Transaction> writes = new Stack<Transaction>();

        Realm()
        {
            stored = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        public static Realm GetInstance()
        {
            lock (sync) return instance ?? (instance = new Realm());
        }

        public static Task<Realm> GetInstanceAsync() => Task.FromResult(GetInstance());

        List<T> Table<T>()
        {
            lock (sync)
            {
                if (!tables.TryGetValue(typeof(T), out var list))
                    tables[typeof(T)] = list = stored[typeof(T).FullName]?.ToObject<List<T>>() ?? new List<T>();
                return (List<T>)list;
            }
        }

        public IQueryable<T> All<T>() where T : RealmObject
        {
            // Returns a copy, so later writes don't show in it; Realm's results are live and
            // update.
            lock (sync) return Table<T>().ToList().AsQueryable();
        }

        public bool IsInTransaction
        {
            get { lock (sync) return writes.Any(w => w.thread == Environment.CurrentManagedThreadId); }
        }

        public Transaction BeginWrite()
        {
            lock (sync)
            {
                if (IsInTransaction) throw new InvalidOperationException("The Realm is already in a write transaction on this thread.");
                var t = new Transaction(this);
                writes.Push(t);
                return t;
            }
        }

        /// <summary>
        /// Neither [PrimaryKey] nor a second Add of the same key is checked here, whereas Realm
        /// throws on a duplicate primary key.
        /// </summary>
        public void Add<T>(T obj) where T : RealmObject
        {
            lock (sync)
            {
                var list = Table<T>();
                list.Add(obj);
                Log(() => list.Remove(obj));
            }
        }

        public void RemoveRange<T>(IQueryable<T> objects) where T : RealmObject
        {
            lock (sync)
            {
                var list = Table<T>();
                foreach (var obj in objects.ToList())
                {
                    int index = list.IndexOf(obj);
                    if (index < 0) continue;
                    list.RemoveAt(index);
                    Log(() => list.Insert(Math.Min(index, list.Count), obj));
                }
            }
        }

        public void RemoveAll<T>() where T : RealmObject => RemoveRange(All<T>());

        /// <summary>The one shared instance stays open for the next GetInstance.</summary>
        public void Dispose() { }

        void Log(Action undo)
        {
            if (writes.Count == 0) throw new InvalidOperationException("Cannot modify managed objects outside of a write transaction.");
            writes.Peek().undo.Add(undo);
        }

        void End(Transaction t, bool commit)
        {
            lock (sync)
            {
                if (writes.Count == 0 || writes.Peek() != t) return;
                writes.Pop();
                if (!commit)
                {
                    for (int i = t.undo.Count - 1; i >= 0; i--) t.undo[i]();
                    return;
                }
                if (writes.Count > 0)
                {
                    writes.Peek().undo.AddRange(t.undo);
                    return;
                }
                // Only tables touched since the file was read are rewritten; types never read keep
                // their stored JSON unchanged.
                foreach (var table in tables) stored[table.Key.FullName] = JArray.FromObject(table.Value, JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new StoredMembers() }));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, stored.ToString());
            }
        }

        public class Transaction : IDisposable
        {
            readonly Realm realm;
            internal readonly List<Action> undo = new List<Action>();
            internal readonly int thread = Environment.CurrentManagedThreadId;
            bool done;

            internal Transaction(Realm realm) { this.realm = realm; }

            public void Commit()
            {
                done = true;
                realm.End(this, true);
            }

            public void Dispose()
            {
                if (!done) realm.End(this, false);
                done = true;
            }
        }

        class StoredMembers : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (member.GetCustomAttribute<IgnoredAttribute>() != null) property.Ignored = true;
                return property;
            }
        }
    }
}
