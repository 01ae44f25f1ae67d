// Stand-in for the Firebase Realtime Database SDK: one in-memory JSON tree shared by every
// database URL, with real paths, writes, reads and the queries the game uses (OrderByChild,
// EqualTo, LimitToLast) under Firebase's ordering rules. The tree is loaded at first use from one
// JSON file (FIREBASE_DATABASE_FILE, default firebase-database.json in the working folder) and
// written back after each write. Every call returns an already completed task.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Database
{
    public sealed class FirebaseDatabase
    {
        static FirebaseDatabase defaultInstance;

        FirebaseDatabase()
        {
        }

        public static FirebaseDatabase DefaultInstance
        {
            get
            {
                if (defaultInstance == null)
                {
                    defaultInstance = new FirebaseDatabase();
                }
                return defaultInstance;
            }
        }

        public DatabaseReference RootReference
        {
            get { return new DatabaseReference(new string[0]); }
        }
    }

    public static class ServerValue
    {
        // A placeholder the database replaces with its own time in milliseconds since 1970.
        public static object Timestamp
        {
            get { return new Dictionary<string, object> { { DatabaseTree.ServerValueKey, "timestamp" } }; }
        }
    }

    public class Query
    {
        internal readonly string[] path;
        internal string orderByChild;
        internal bool hasEqualTo;
        internal object equalTo;
        internal int limitToLast = -1;

        internal Query(string[] path)
        {
            this.path = path;
        }

        Query Copy()
        {
            var query = new Query(path);
            query.orderByChild = orderByChild;
            query.hasEqualTo = hasEqualTo;
            query.equalTo = equalTo;
            query.limitToLast = limitToLast;
            return query;
        }

        public Query OrderByChild(string pathString)
        {
            var query = Copy();
            query.orderByChild = pathString;
            return query;
        }

        /// <summary>
        /// Only the string form is here. Firebase's Query also has EqualTo overloads for double and
        /// bool values.
        /// </summary>
        public Query EqualTo(string value)
        {
            var query = Copy();
            query.hasEqualTo = true;
            query.equalTo = value;
            return query;
        }

        public Query LimitToLast(int limit)
        {
            var query = Copy();
            query.limitToLast = limit;
            return query;
        }

        public Task<DataSnapshot> GetValueAsync()
        {
            return Task.FromResult(DatabaseTree.Read(this));
        }
    }

    public sealed class DatabaseReference : Query
    {
        internal DatabaseReference(string[] path)
            : base(path)
        {
        }

        // Accepts "a", "a/b" and "/a/b/"; empty segments are dropped, so "" is this node.
        public DatabaseReference Child(string pathString)
        {
            return new DatabaseReference(path.Concat(DatabaseTree.Split(pathString)).ToArray());
        }

        // null (or an empty object) deletes the node.
        public Task SetValueAsync(object value)
        {
            try
            {
                // A List or array gives a faulted task here, because ToNode accepts no IList.
                // Firebase takes a List<object> and stores it under the keys 0, 1, 2 and so on.
                DatabaseTree.Write(path, value);
                return Task.CompletedTask;
            }
            catch (ArgumentException e)
            {
                return Task.FromException(e);
            }
        }

        public Task RemoveValueAsync()
        {
            DatabaseTree.Write(path, null);
            return Task.CompletedTask;
        }
    }

    public sealed class DataSnapshot
    {
        readonly string key;
        // A copy of the data when read: null, a leaf (long, double, bool, string) or a
        // Dictionary<string, object> of nodes; children holds them in the order to enumerate.
        readonly object node;
        readonly List<DataSnapshot> children;

        internal DataSnapshot(string key, object node, List<DataSnapshot> children)
        {
            this.key = key;
            this.node = node;
            this.children = children;
        }

        internal static DataSnapshot Of(string key, object node)
        {
            var children = new List<DataSnapshot>();
            var map = node as Dictionary<string, object>;
            if (map != null)
            {
                foreach (var childKey in map.Keys.OrderBy(k => k, DatabaseTree.KeyOrder))
                {
                    children.Add(Of(childKey, map[childKey]));
                }
            }
            return new DataSnapshot(key, node, children);
        }

        public string Key
        {
            get { return key; }
        }

        // long for integers, double for other numbers, bool, string, Dictionary<string, object>
        // for objects, null when absent.
        public object Value
        {
            // Array-like data (keys 0, 1, 2 …) still comes back as a Dictionary here, where
            // Firebase returns such a node as a List<object>.
            get { return node; }
        }

        public object GetValue(bool useExportFormat)
        {
            // useExportFormat is ignored, so this is always the same as Value. Firebase's export
            // format also carries the node's priority.
            return Value;
        }

        public IEnumerable<DataSnapshot> Children
        {
            get { return children; }
        }

        public bool HasChildren
        {
            get { return children.Count > 0; }
        }

        public DataSnapshot Child(string pathString)
        {
            string[] segments = DatabaseTree.Split(pathString);
            if (segments.Length == 0)
            {
                return this;
            }
            return Of(segments[segments.Length - 1], DatabaseTree.Find(node, segments));
        }
    }

    // The one tree behind every reference, and its file.
    static class DatabaseTree
    {
        internal const string ServerValueKey = ".sv";
        internal static readonly IComparer<string> KeyOrder = Comparer<string>.Create(CompareKeys);

        static readonly object Gate = new object();
        static bool loaded;
        static string filePath;
        static object root;

        static DatabaseTree() { Engine.Resetting += () => { loaded = false; root = null; }; }

        internal static string[] Split(string pathString)
        {
            return (pathString ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        internal static object Find(object node, IEnumerable<string> segments)
        {
            foreach (string segment in segments)
            {
                var map = node as Dictionary<string, object>;
                if (map == null || !map.TryGetValue(segment, out node))
                {
                    return null;
                }
            }
            return node;
        }

        internal static DataSnapshot Read(Query query)
        {
            string key = query.path.Length == 0 ? null : query.path[query.path.Length - 1];
            object node;
            lock (Gate)
            {
                Load();
                node = Copy(Find(root, query.path));
            }
            var map = node as Dictionary<string, object>;
            if (map == null || (query.orderByChild == null && !query.hasEqualTo && query.limitToLast < 0))
            {
                return DataSnapshot.Of(key, node);
            }

            var entries = map.Select(pair => new KeyValuePair<string, object>(pair.Key, SortValue(query, pair)))
                .Where(pair => !query.hasEqualTo || CompareValues(pair.Value, query.equalTo) == 0)
                .OrderBy(pair => pair, Comparer<KeyValuePair<string, object>>.Create((a, b) =>
                {
                    int result = CompareValues(a.Value, b.Value);
                    return result != 0 ? result : CompareKeys(a.Key, b.Key);
                }))
                .Select(pair => pair.Key)
                .ToList();
            if (query.limitToLast >= 0 && entries.Count > query.limitToLast)
            {
                entries = entries.GetRange(entries.Count - query.limitToLast, query.limitToLast);
            }

            var kept = new Dictionary<string, object>();
            var children = new List<DataSnapshot>();
            foreach (string childKey in entries)
            {
                kept[childKey] = map[childKey];
                children.Add(DataSnapshot.Of(childKey, map[childKey]));
            }
            return new DataSnapshot(key, kept.Count > 0 ? kept : null, children);
        }

        // What a child is ordered by: the value at orderByChild under it, or else its key.
        static object SortValue(Query query, KeyValuePair<string, object> child)
        {
            if (query.orderByChild == null)
            {
                return child.Key;
            }
            return Find(child.Value, Split(query.orderByChild));
        }

        internal static void Write(string[] path, object value)
        {
            lock (Gate)
            {
                Load();
                object node = ToNode(value, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                if (path.Length == 0)
                {
                    root = node;
                }
                else
                {
                    var parents = new List<Dictionary<string, object>>();
                    var map = root as Dictionary<string, object>;
                    if (map == null)
                    {
                        root = map = new Dictionary<string, object>();
                    }
                    for (int i = 0; i < path.Length - 1; i++)
                    {
                        parents.Add(map);
                        object next;
                        var nextMap = map.TryGetValue(path[i], out next) ? next as Dictionary<string, object> : null;
                        if (nextMap == null)
                        {
                            nextMap = new Dictionary<string, object>();
                            map[path[i]] = nextMap;
                        }
                        map = nextMap;
                    }
                    if (node == null)
                    {
                        map.Remove(path[path.Length - 1]);
                    }
                    else
                    {
                        map[path[path.Length - 1]] = node;
                    }
                    // An object left empty is no node at all.
                    for (int i = parents.Count - 1; i >= 0 && map.Count == 0; i--)
                    {
                        parents[i].Remove(path[i]);
                        map = parents[i];
                    }
                    if (((Dictionary<string, object>)root).Count == 0)
                    {
                        root = null;
                    }
                }
                Save();
            }
        }

        // Turns what the caller passes into a node; nulls and empty objects become null.
        static object ToNode(object value, long now)
        {
            if (value == null)
            {
                return null;
            }
            if (value is string || value is bool)
            {
                return value;
            }
            if (value is int || value is long)
            {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            if (value is double)
            {
                return Number((double)value);
            }
            var dictionary = value as IDictionary;
            if (dictionary != null)
            {
                if (dictionary.Count == 1 && dictionary.Contains(ServerValueKey))
                {
                    if ("timestamp".Equals(dictionary[ServerValueKey]))
                    {
                        return now;
                    }
                    throw new ArgumentException("Unknown server value " + dictionary[ServerValueKey]);
                }
                var map = new Dictionary<string, object>();
                foreach (DictionaryEntry entry in dictionary)
                {
                    object child = ToNode(entry.Value, now);
                    if (child != null)
                    {
                        map[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = child;
                    }
                }
                return map.Count > 0 ? map : null;
            }
            throw new ArgumentException("The database cannot store a " + value.GetType().Name);
        }

        // Whole numbers are stored (and read back) as long.
        static object Number(double number)
        {
            if (Math.Floor(number) == number && number >= -9.2e18 && number <= 9.2e18)
            {
                return (long)number;
            }
            return number;
        }

        static object Copy(object node)
        {
            var map = node as Dictionary<string, object>;
            if (map == null)
            {
                return node;
            }
            var copy = new Dictionary<string, object>();
            foreach (var pair in map)
            {
                copy[pair.Key] = Copy(pair.Value);
            }
            return copy;
        }

        // Keys: those that read as 32-bit integers first, in numeric order, then the rest as text.
        static int CompareKeys(string a, string b)
        {
            int x, y;
            bool aInt = IsInteger(a, out x);
            bool bInt = IsInteger(b, out y);
            if (aInt && bInt)
            {
                return x.CompareTo(y);
            }
            if (aInt != bInt)
            {
                return aInt ? -1 : 1;
            }
            return string.CompareOrdinal(a, b);
        }

        static bool IsInteger(string key, out int value)
        {
            return int.TryParse(key, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value)
                && value.ToString(CultureInfo.InvariantCulture) == key;
        }

        // Values: null < false < true < numbers < strings < objects (objects tie).
        static int CompareValues(object a, object b)
        {
            int rankA = Rank(a), rankB = Rank(b);
            if (rankA != rankB)
            {
                return rankA.CompareTo(rankB);
            }
            if (rankA == 3)
            {
                if (a is long && b is long)
                {
                    return ((long)a).CompareTo((long)b);
                }
                return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
            }
            if (rankA == 4)
            {
                return string.CompareOrdinal((string)a, (string)b);
            }
            return 0;
        }

        static int Rank(object value)
        {
            if (value == null) return 0;
            if (value is bool) return (bool)value ? 2 : 1;
            if (value is long || value is double) return 3;
            if (value is string) return 4;
            return 5;
        }

        // Loaded again when the file setting changes (a test's next session in a folder of its own).
        static void Load()
        {
            string setting = Environment.GetEnvironmentVariable("FIREBASE_DATABASE_FILE");
            string path = Path.GetFullPath(string.IsNullOrEmpty(setting) ? "firebase-database.json" : setting);
            if (loaded && path == filePath)
            {
                return;
            }
            loaded = true;
            root = null;
            filePath = path;
            if (!File.Exists(filePath))
            {
                return;
            }
            using (var document = JsonDocument.Parse(File.ReadAllText(filePath)))
            {
                root = FromJson(document.RootElement);
            }
        }

        static object FromJson(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                {
                    var map = new Dictionary<string, object>();
                    foreach (var property in element.EnumerateObject())
                    {
                        object child = FromJson(property.Value);
                        if (child != null && property.Name.Length > 0)
                        {
                            map[property.Name] = child;
                        }
                    }
                    return map.Count > 0 ? map : null;
                }
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                {
                    long whole;
                    if (element.TryGetInt64(out whole))
                    {
                        return whole;
                    }
                    return Number(element.GetDouble());
                }
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        static void Save()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
                {
                    if (root == null)
                    {
                        writer.WriteStartObject();
                        writer.WriteEndObject();
                    }
                    else
                    {
                        WriteJson(writer, root);
                    }
                }
                File.WriteAllText(filePath, Encoding.UTF8.GetString(stream.ToArray()) + Environment.NewLine);
            }
        }

        static void WriteJson(Utf8JsonWriter writer, object node)
        {
            var map = node as Dictionary<string, object>;
            if (map != null)
            {
                writer.WriteStartObject();
                foreach (string key in map.Keys.OrderBy(k => k, KeyOrder))
                {
                    writer.WritePropertyName(key);
                    WriteJson(writer, map[key]);
                }
                writer.WriteEndObject();
            }
            else if (node is string)
            {
                writer.WriteStringValue((string)node);
            }
            else if (node is bool)
            {
                writer.WriteBooleanValue((bool)node);
            }
            else if (node is long)
            {
                writer.WriteNumberValue((long)node);
            }
            else
            {
                writer.WriteNumberValue((double)node);
            }
        }
    }
}
