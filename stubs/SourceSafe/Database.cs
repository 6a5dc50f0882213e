// Stands in for the SourceSafe server that the COM interops reach (ssapi.dll behind
// Microsoft.SourceSafe2005 and Microsoft.SourceSafe6): VSSDatabaseClass of both namespaces opens
// a plain on-disk database and serves it through the interop interfaces. There is no COM here.
//
// Layout (the README has an example):
//   srcsafe.ini          "Data_Path = data" and "Users_Txt = users.txt" (both optional, these
//                        are the defaults; relative to the ini's folder)
//   users.txt            one user a line: "name password" (name alone: empty password)
//   data/                the root project $/
//     project.txt        optional: the project's own records (labels) and "deleted: yes"
//     ProjA/             a project: a folder without history.txt
//       hello.txt/       a file: a folder holding history.txt and one content file per version
//         history.txt    records "key: value", blank-line separated; see Record below
//         1, 2, ...      raw content of versions 1, 2, ...
// Text files: '#' in column 0 starts a comment line; a line starting with a space or tab
// continues the previous value (joined with "\n").
// One store (SourceSafeStandIn.Store) serves both namespaces; only the thin classes differ.

namespace SourceSafeStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>One record of a history.txt or project.txt: a version, a label or both.</summary>
    internal sealed class Record
    {
        public int Number;
        public string User = string.Empty;
        public DateTime Date;
        public string Action = string.Empty;
        public string Comment = string.Empty;
        public string Label = string.Empty;
        public string LabelComment = string.Empty;

        public bool IsLabel
        {
            get { return Label.Length > 0 || LabelComment.Length > 0; }
        }
    }

    /// <summary>A project or file as its folder holds it; read when the item is looked up.</summary>
    internal sealed class Node
    {
        public const string FileRecords = "history.txt";
        public const string ProjectRecords = "project.txt";

        public Node Parent;
        public string Dir;
        public string Name;
        public string Spec;
        public bool IsProject;
        public bool Deleted;
        public bool? BinaryFlag;
        public string Physical;
        public List<Record> Records = new List<Record>(); // ascending by number

        public static Node Load(string dir, string name, Node parent)
        {
            var node = new Node { Parent = parent, Dir = dir, Name = name };
            node.Spec = parent == null ? "$/" : (parent.Parent == null ? "$/" + name : parent.Spec + "/" + name);
            string fileRecords = Path.Combine(dir, FileRecords);
            node.IsProject = parent == null || !File.Exists(fileRecords);
            string records = node.IsProject ? Path.Combine(dir, ProjectRecords) : fileRecords;
            if (File.Exists(records))
                node.Parse(records);
            node.Records = node.Records.OrderBy(r => r.Number).ToList();
            if (string.IsNullOrEmpty(node.Physical))
                node.Physical = DerivePhysical(node.Spec);
            return node;
        }

        /// <summary>Child projects first, then files, each in name order (ignoring case).</summary>
        public List<Node> Children(bool includeDeleted)
        {
            var nodes = new List<Node>();
            if (!IsProject)
                return nodes;
            foreach (string dir in Directory.GetDirectories(Dir))
            {
                Node child = Load(dir, Path.GetFileName(dir), this);
                if (includeDeleted || !child.Deleted)
                    nodes.Add(child);
            }
            return nodes.OrderBy(n => n.IsProject ? 0 : 1)
                .ThenBy(n => n.Name, StringComparer.OrdinalIgnoreCase)
                .ThenBy(n => n.Name, StringComparer.Ordinal).ToList();
        }

        /// <summary>The child folder of that name: exact case first, else ignoring case.</summary>
        public Node Child(string name)
        {
            if (!IsProject)
                return null;
            string[] dirs = Directory.GetDirectories(Dir);
            string dir = dirs.FirstOrDefault(d => Path.GetFileName(d) == name)
                ?? dirs.FirstOrDefault(d => string.Equals(Path.GetFileName(d), name, StringComparison.OrdinalIgnoreCase));
            return dir == null ? null : Load(dir, Path.GetFileName(dir), this);
        }

        /// <summary>Content of version n: file "n", else that of the nearest earlier version; null if none.</summary>
        public byte[] ContentAt(int number)
        {
            if (IsProject)
                return null;
            foreach (Record r in Records.Where(r => r.Number <= number).OrderByDescending(r => r.Number))
            {
                string path = Path.Combine(Dir, r.Number.ToString(CultureInfo.InvariantCulture));
                if (File.Exists(path))
                    return File.ReadAllBytes(path);
            }
            return null;
        }

        private void Parse(string path)
        {
            string[] lines = File.ReadAllLines(path);
            var block = new List<KeyValuePair<string, string>>();
            int blockStart = 0;
            int lastNumber = 0;
            for (int i = 0; i <= lines.Length; i++)
            {
                string line = i < lines.Length ? lines[i] : string.Empty;
                if (line.StartsWith("#"))
                    continue;
                if (line.Trim().Length == 0)
                {
                    if (block.Count > 0)
                        lastNumber = ParseBlock(block, path, blockStart, lastNumber);
                    block.Clear();
                    continue;
                }
                if ((line[0] == ' ' || line[0] == '\t') && block.Count > 0)
                {
                    var last = block[block.Count - 1];
                    block[block.Count - 1] = new KeyValuePair<string, string>(last.Key, last.Value + "\n" + line.Trim());
                    continue;
                }
                int colon = line.IndexOf(':');
                if (colon <= 0)
                    throw new FormatException(string.Format("{0}, line {1}: expected \"key: value\"", path, i + 1));
                if (block.Count == 0)
                    blockStart = i + 1;
                block.Add(new KeyValuePair<string, string>(line.Substring(0, colon).Trim().ToLowerInvariant(), line.Substring(colon + 1).Trim()));
            }
        }

        private int ParseBlock(List<KeyValuePair<string, string>> block, string path, int startLine, int lastNumber)
        {
            Record r = null;
            bool hasDate = false;
            foreach (var kv in block)
            {
                string where = string.Format("{0}, record at line {1}, key \"{2}\"", path, startLine, kv.Key);
                switch (kv.Key)
                {
                    case "deleted": Deleted = ParseBool(kv.Value, where); continue;
                    case "binary": BinaryFlag = ParseBool(kv.Value, where); continue;
                    case "physical": Physical = kv.Value; continue;
                }
                if (r == null)
                    r = new Record { Number = lastNumber + 1 };
                switch (kv.Key)
                {
                    case "version":
                        if (!int.TryParse(kv.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out r.Number) || r.Number < 1)
                            throw new FormatException(where + ": not a version number: " + kv.Value);
                        break;
                    case "user": r.User = kv.Value; break;
                    case "date": r.Date = ParseDate(kv.Value, where); hasDate = true; break;
                    case "action": r.Action = kv.Value; break;
                    case "comment": r.Comment = kv.Value; break;
                    case "label": r.Label = kv.Value; break;
                    case "labelcomment": r.LabelComment = kv.Value; break;
                    default: throw new FormatException(where + ": unknown key");
                }
            }
            if (r == null)
                return lastNumber;
            if (!hasDate)
                throw new FormatException(string.Format("{0}, record at line {1}: no date", path, startLine));
            Records.Add(r);
            return r.Number;
        }

        private static bool ParseBool(string value, string where)
        {
            switch (value.ToLowerInvariant())
            {
                case "yes": case "true": case "1": return true;
                case "no": case "false": case "0": return false;
            }
            throw new FormatException(where + ": expected yes or no, not " + value);
        }

        private static readonly string[] DateFormats = { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss" };

        private static DateTime ParseDate(string value, string where)
        {
            DateTime date;
            if (!DateTime.TryParseExact(value, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                throw new FormatException(where + ": expected a date like 2005-03-01 10:00:00, not " + value);
            return date;
        }

        /// <summary>Eight uppercase letters from an FNV-1a hash of the lowercased spec.</summary>
        private static string DerivePhysical(string spec)
        {
            ulong h = 14695981039346656037UL;
            foreach (byte b in Encoding.UTF8.GetBytes(spec.ToLowerInvariant()))
            {
                h ^= b;
                h *= 1099511628211UL;
            }
            var sb = new StringBuilder(8);
            for (int i = 0; i < 8; i++)
            {
                sb.Append((char)('A' + (int)(h % 26)));
                h /= 26;
            }
            return sb.ToString();
        }
    }

    /// <summary>One entry of an item's history: the record and the item it belongs to (the
    /// item itself, or an ancestor project for a label applied to that project).</summary>
    internal sealed class HistoryEntry
    {
        public Record Record;
        public View Item;
    }

    /// <summary>An item as the interop sees it: a node, either current or as of one version.</summary>
    internal sealed class View
    {
        public readonly Node Node;
        public readonly int? Pinned;

        public View(Node node, int? pinned)
        {
            Node = node;
            Pinned = pinned;
        }

        public int VersionNumber
        {
            get { return Pinned ?? (Node.Records.Count == 0 ? 0 : Node.Records[Node.Records.Count - 1].Number); }
        }

        public int Type
        {
            get { return Node.IsProject ? Microsoft.SourceSafe2005.VSSItemType.VSSITEM_PROJECT : Microsoft.SourceSafe2005.VSSItemType.VSSITEM_FILE; }
        }

        public byte[] Content
        {
            get { return Node.ContentAt(VersionNumber); }
        }

        /// <summary>The "binary:" setting; without one, whether the content holds a NUL byte.</summary>
        public bool Binary
        {
            get
            {
                if (Node.BinaryFlag.HasValue)
                    return Node.BinaryFlag.Value;
                byte[] content = Content;
                return content != null && Array.IndexOf(content, (byte)0) >= 0;
            }
        }

        public int Size
        {
            get
            {
                byte[] content = Content;
                return content == null ? 0 : content.Length;
            }
        }

        public int Crc
        {
            get
            {
                byte[] content = Content;
                return content == null ? 0 : Crc32.Compute(content);
            }
        }

        /// <summary>Newest first: the item's own records (up to the pinned version) and the labels
        /// of its ancestor projects dated from the item's first record on, each placed after the
        /// last own record dated at or before it.</summary>
        public List<HistoryEntry> History()
        {
            List<Record> own = Node.Records.Where(r => Pinned == null || r.Number <= Pinned.Value).ToList();
            var list = own.Select(r => new HistoryEntry { Record = r, Item = new View(Node, r.Number) }).ToList();
            DateTime? from = own.Count > 0 ? own[0].Date : (DateTime?)null;
            DateTime? to = Pinned != null && own.Count > 0 ? own[own.Count - 1].Date : (DateTime?)null;
            var ancestors = new List<Node>();
            for (Node p = Node.Parent; p != null; p = p.Parent)
                ancestors.Insert(0, p);
            foreach (Node project in ancestors)
            {
                foreach (Record r in project.Records)
                {
                    if (!r.IsLabel || (from != null && r.Date < from.Value) || (to != null && r.Date > to.Value))
                        continue;
                    int at = list.FindLastIndex(e => e.Record.Date <= r.Date) + 1;
                    list.Insert(at, new HistoryEntry { Record = r, Item = new View(project, r.Number) });
                }
            }
            list.Reverse();
            return list;
        }

        /// <summary>The item as of a version: a number (int or numeric string), a label (own, else an
        /// ancestor project's: the latest own version at that date) or a DateTime.</summary>
        public View AtVersion(object version)
        {
            int number;
            if (version is int || version is short || version is long)
                number = Convert.ToInt32(version, CultureInfo.InvariantCulture);
            else if (version is DateTime)
                number = LatestAt((DateTime)version);
            else if (version is string && int.TryParse(((string)version).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
            }
            else if (version is string)
                number = ByLabel(((string)version).Trim());
            else
                throw new ArgumentException("Version must be a number, a label or a date");
            if (!Node.Records.Any(r => r.Number == number))
                throw new ArgumentException(string.Format("Version not found: {0} has no version {1}", Node.Spec, version));
            return new View(Node, number);
        }

        private int LatestAt(DateTime date)
        {
            Record r = Node.Records.LastOrDefault(x => x.Date <= date);
            return r == null ? -1 : r.Number;
        }

        private int ByLabel(string label)
        {
            Record own = Node.Records.LastOrDefault(r => string.Equals(r.Label, label, StringComparison.OrdinalIgnoreCase));
            if (own != null)
                return own.Number;
            for (Node p = Node.Parent; p != null; p = p.Parent)
            {
                Record r = p.Records.LastOrDefault(x => string.Equals(x.Label, label, StringComparison.OrdinalIgnoreCase));
                if (r != null)
                    return LatestAt(r.Date);
            }
            throw new ArgumentException(string.Format("Version not found: {0} has no label \"{1}\"", Node.Spec, label));
        }

        /// <summary>Writes this version's content to local ('\' taken as '/'; an existing folder gets
        /// the item's Name inside it; missing parent folders are made) and sets local to the path
        /// written. Throws for a project and for a version with no content at or before it.</summary>
        public void Get(ref string local)
        {
            if (Node.IsProject)
                throw new NotSupportedException("Get of a project is not supported by the SourceSafe stand-in: " + Node.Spec);
            if (string.IsNullOrEmpty(local))
                throw new ArgumentException("Get needs a local path for " + Node.Spec);
            byte[] content = Content;
            if (content == null)
                throw new InvalidOperationException(string.Format("{0} has no content at version {1}", Node.Spec, VersionNumber));
            string path = local.Replace('\\', '/');
            if (Directory.Exists(path))
                path = Path.Combine(path, Node.Name);
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            File.WriteAllBytes(path, content);
            local = path;
        }
    }

    /// <summary>An opened database: the data folder and the checked user.</summary>
    internal sealed class Store
    {
        private string dataPath;

        public void Open(string srcSafeIni, string user, string password)
        {
            dataPath = null;
            if (string.IsNullOrEmpty(srcSafeIni))
                throw new ArgumentException("No SourceSafe database (srcsafe.ini) was given");
            string ini = srcSafeIni.Replace('\\', '/');
            if (Directory.Exists(ini))
                ini = Path.Combine(ini, "srcsafe.ini");
            if (!File.Exists(ini))
                throw new FileNotFoundException(string.Format("The SourceSafe database {0} does not exist: no srcsafe.ini there", srcSafeIni), ini);
            string home = Path.GetDirectoryName(Path.GetFullPath(ini));
            string data = "data";
            string users = "users.txt";
            foreach (string raw in File.ReadAllLines(ini))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith(";") || line.StartsWith("#") || eq <= 0)
                    continue;
                string key = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim().Trim('"');
                if (key.Equals("Data_Path", StringComparison.OrdinalIgnoreCase))
                    data = value;
                else if (key.Equals("Users_Txt", StringComparison.OrdinalIgnoreCase))
                    users = value;
            }
            data = Path.Combine(home, data.Replace('\\', '/'));
            users = Path.Combine(home, users.Replace('\\', '/'));
            if (!Directory.Exists(data))
                throw new DirectoryNotFoundException(string.Format("The SourceSafe database {0} has no data folder {1}", srcSafeIni, data));
            if (!File.Exists(users))
                throw new FileNotFoundException(string.Format("The SourceSafe database {0} has no user list {1}", srcSafeIni, users), users);
            string known = null;
            string expected = null;
            foreach (string raw in File.ReadAllLines(users))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                int gap = line.IndexOfAny(new[] { ' ', '\t' });
                string name = gap < 0 ? line : line.Substring(0, gap);
                if (string.Equals(name, user ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                {
                    known = name;
                    expected = gap < 0 ? string.Empty : line.Substring(gap + 1).Trim();
                    break;
                }
            }
            if (known == null)
                throw new Exception(string.Format("User \"{0}\" not found in the SourceSafe database {1}", user, srcSafeIni));
            if (expected != (password ?? string.Empty))
                throw new Exception(string.Format("Invalid password for user \"{0}\"", known));
            dataPath = data;
        }

        /// <summary>"$/", "$/A", "$/A/", "$/A/b.txt", optionally with ";version" (number or label).
        /// The Deleted argument of the interop does not filter: a spec names one folder.</summary>
        public View Find(string spec)
        {
            if (dataPath == null)
                throw new InvalidOperationException("The SourceSafe database is not open");
            string path = spec ?? string.Empty;
            string version = null;
            int semicolon = path.IndexOf(';');
            if (semicolon >= 0)
            {
                version = path.Substring(semicolon + 1);
                path = path.Substring(0, semicolon);
            }
            if (path != "$" && !path.StartsWith("$/"))
                throw NotFound(spec);
            Node node = Node.Load(dataPath, string.Empty, null);
            string[] parts = path.Length <= 2 ? new string[0] : path.Substring(2).Split('/');
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].Length == 0 && i == parts.Length - 1 && node.IsProject)
                    break; // a project's trailing '/'
                node = parts[i].Length == 0 ? null : node.Child(parts[i]);
                if (node == null)
                    throw NotFound(spec);
            }
            var view = new View(node, null);
            return version == null ? view : view.AtVersion(version);
        }

        private static Exception NotFound(string spec)
        {
            return new ArgumentException("The following file or project does not exist: " + spec);
        }
    }

    internal static class Crc32
    {
        private static readonly uint[] Table = MakeTable();

        private static uint[] MakeTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        /// <summary>The common CRC-32 (as zlib's), as a signed int.</summary>
        public static int Compute(byte[] data)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in data)
                crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return unchecked((int)(crc ^ 0xFFFFFFFFu));
        }
    }
}

namespace SourceSafeStandIn
{
    using System.Collections;

    /// <summary>A project's children or a file's history, for both interop namespaces.</summary>
    internal sealed class StandInList : Microsoft.SourceSafe2005.IVSSItems, Microsoft.SourceSafe2005.IVSSVersions,
        Microsoft.SourceSafe6.IVSSItems, Microsoft.SourceSafe6.IVSSVersions
    {
        private readonly IList entries;

        public StandInList(IList entries)
        {
            this.entries = entries;
        }

        public IEnumerator GetEnumerator()
        {
            return entries.GetEnumerator();
        }
    }
}

namespace Microsoft.SourceSafe2005
{
    using System;
    using System.Linq;
    using SourceSafeStandIn;

    /// <summary>The SourceSafe 2005 database, served from the stand-in's on-disk layout.</summary>
    public class VSSDatabaseClass : IVSSDatabase
    {
        private readonly Store store = new Store();

        public void Open(string SrcSafeIni, string Username, string Password)
        {
            store.Open(SrcSafeIni, Username, Password);
        }

        public VSSItem get_VSSItem(string Spec, bool Deleted)
        {
            return new StandInItem(store.Find(Spec));
        }
    }

    internal sealed class StandInItem : VSSItem
    {
        private readonly View view;

        public StandInItem(View view)
        {
            this.view = view;
        }

        public string Spec { get { return view.Node.Spec; } }
        public bool Binary { get { return view.Binary; } }
        public bool Deleted { get { return view.Node.Deleted; } }
        public int Type { get { return view.Type; } }
        public string Name { get { return view.Node.Name; } }
        public int VersionNumber { get { return view.VersionNumber; } }
        public string Physical { get { return view.Node.Physical; } }
        public int CRC { get { return view.Crc; } }
        public int Size { get { return view.Size; } }

        /// <summary>
        /// In this stub iFlags is ignored and a project throws. SourceSafe reads the flags, for
        /// recursion and how writable local files are treated, and can get a whole project.
        /// </summary>
        public void Get(ref string Local, int iFlags)
        {
            view.Get(ref Local);
        }

        public VSSItem get_Version(object Version)
        {
            return new StandInItem(view.AtVersion(Version));
        }

        /// <summary>
        /// iFlags is ignored in this stub, unlike SourceSafe, where the flags shape which history
        /// entries come back.
        /// </summary>
        public IVSSVersions get_Versions(int iFlags)
        {
            return new StandInList(view.History().Select(e => (VSSVersion)new StandInVersion(e)).ToList());
        }

        public IVSSItems get_Items(bool IncludeDeleted)
        {
            return new StandInList(view.Node.Children(IncludeDeleted).Select(n => (VSSItem)new StandInItem(new View(n, null))).ToList());
        }
    }

    internal sealed class StandInVersion : VSSVersion
    {
        private readonly HistoryEntry entry;

        public StandInVersion(HistoryEntry entry)
        {
            this.entry = entry;
        }

        public string Username { get { return entry.Record.User; } }
        public int VersionNumber { get { return entry.Record.Number; } }
        public string Action { get { return entry.Record.Action; } }
        public DateTime Date { get { return entry.Record.Date; } }
        public string Comment { get { return entry.Record.Comment; } }
        public string Label { get { return entry.Record.Label; } }
        public string LabelComment { get { return entry.Record.LabelComment; } }
        public VSSItem VSSItem { get { return new StandInItem(entry.Item); } }
    }
}

namespace Microsoft.SourceSafe6
{
    using System;
    using System.Linq;
    using SourceSafeStandIn;

    /// <summary>The VSS 6.0 database, served from the same store as the 2005 one.</summary>
    public class VSSDatabaseClass : IVSSDatabase
    {
        private readonly Store store = new Store();

        public void Open(string SrcSafeIni, string Username, string Password)
        {
            store.Open(SrcSafeIni, Username, Password);
        }

        public IVSSItem get_VSSItem(string Spec, bool Deleted)
        {
            return new StandInItem(store.Find(Spec));
        }
    }

    internal sealed class StandInItem : IVSSItem
    {
        private readonly View view;

        public StandInItem(View view)
        {
            this.view = view;
        }

        public string Spec { get { return view.Node.Spec; } }
        public bool Binary { get { return view.Binary; } }
        public bool Deleted { get { return view.Node.Deleted; } }
        public int Type { get { return view.Type; } }
        public string Name { get { return view.Node.Name; } }
        public int VersionNumber { get { return view.VersionNumber; } }

        /// <summary>
        /// As in the 2005 item, iFlags is ignored and a project throws, whereas SourceSafe honours
        /// the flags and gets a project's files.
        /// </summary>
        public void Get(ref string Local, int iFlags)
        {
            view.Get(ref Local);
        }

        public IVSSItem get_Version(object Version)
        {
            return new StandInItem(view.AtVersion(Version));
        }

        /// <summary>
        /// iFlags is ignored here too, unlike SourceSafe, where the flags shape the history
        /// returned.
        /// </summary>
        public IVSSVersions get_Versions(int iFlags)
        {
            return new StandInList(view.History().Select(e => (VSSVersion)new StandInVersion(e)).ToList());
        }

        public IVSSItems get_Items(bool IncludeDeleted)
        {
            return new StandInList(view.Node.Children(IncludeDeleted).Select(n => (IVSSItem)new StandInItem(new View(n, null))).ToList());
        }
    }

    internal sealed class StandInVersion : VSSVersion
    {
        private readonly HistoryEntry entry;

        public StandInVersion(HistoryEntry entry)
        {
            this.entry = entry;
        }

        public string Username { get { return entry.Record.User; } }
        public int VersionNumber { get { return entry.Record.Number; } }
        public string Action { get { return entry.Record.Action; } }
        public DateTime Date { get { return entry.Record.Date; } }
        public string Comment { get { return entry.Record.Comment; } }
        public string Label { get { return entry.Record.Label; } }
        public string LabelComment { get { return entry.Record.LabelComment; } }
        public IVSSItem VSSItem { get { return new StandInItem(entry.Item); } }
    }
}
