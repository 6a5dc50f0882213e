// Stands in for the SharpSvn package and hands on to the svn command line client.
// SvnClient: each call runs `svn ... --non-interactive` once and reads what svn printed (--xml
// where a result is read). Paths may come in Windows form ("C:\wc\a\"): '\' becomes '/' and a
// trailing separator is dropped. A failed run throws the exception chosen from svn's error codes
// (see SvnExceptions.cs) unless the code was added with AddExpectedError; then the call returns
// false.

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace SharpSvn
{
    public class SvnClient
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);
        private static readonly Regex ErrorLine = new Regex(@"\b([EW])(\d{6}): ?(.*)$");

        private readonly SvnAuthentication _authentication = new SvnAuthentication();

        public static string AdministrativeDirectoryName
        {
            get { return ".svn"; }
        }

        public SvnAuthentication Authentication
        {
            get { return _authentication; }
        }

        /// <summary>svn checkout URL PATH --depth D [-r HEAD] [--force].</summary>
        public bool CheckOut(Uri url, string path, SvnCheckOutArgs args)
        {
            var a = new List<string> { "checkout", Target(url.AbsoluteUri), LocalPath(path) };
            AddDepth(a, "--depth", args.Depth);
            if (args.Revision != null && args.Revision.RevisionType == SvnRevisionType.Head)
            {
                a.Add("-r");
                a.Add("HEAD");
            }
            if (args.AllowObstructions)
            {
                a.Add("--force");
            }
            return Run(a, args, url, false) != null;
        }

        /// <summary>svn update of all paths in one run, in the given order.</summary>
        public bool Update(ICollection<string> paths, SvnUpdateArgs args)
        {
            SvnUpdateResult result;
            return UpdateAll(paths, args, out result);
        }

        public bool Update(string path)
        {
            SvnUpdateResult result;
            return UpdateAll(new[] { path }, new SvnUpdateArgs(), out result);
        }

        public bool Update(string path, SvnUpdateArgs args, out SvnUpdateResult result)
        {
            return UpdateAll(new[] { path }, args, out result);
        }

        private bool UpdateAll(ICollection<string> paths, SvnUpdateArgs args, out SvnUpdateResult result)
        {
            result = null;
            var a = new List<string> { "update" };
            AddDepth(a, args.KeepDepth ? "--depth" : "--set-depth", args.Depth);
            foreach (string path in paths)
            {
                // svn update takes no --targets file, so the paths go on the command line.
                a.Add(Target(LocalPath(path)));
            }
            if (Run(a, args, null, false) == null)
            {
                return false;
            }
            result = new SvnUpdateResult();
            return true;
        }

        /// <summary>svn propset NAME -F valuefile [--depth D] PATH.</summary>
        public bool SetProperty(string target, string propertyName, string value, SvnSetPropertyArgs args)
        {
            string valueFile = TempFile(value ?? string.Empty);
            try
            {
                var a = new List<string> { "propset", propertyName, "-F", valueFile };
                AddDepth(a, "--depth", args.Depth);
                a.Add(Target(LocalPath(target)));
                return Run(a, args, null, false) != null;
            }
            finally
            {
                File.Delete(valueFile);
            }
        }

        /// <summary>
        /// svn commit of the paths with the log message. result holds the new revision, or stays
        /// null when svn committed nothing.
        /// </summary>
        public bool Commit(ICollection<string> paths, SvnCommitArgs args, out SvnCommitResult result)
        {
            result = null;
            string message = TempFile(args.LogMessage ?? string.Empty);
            string targets = TargetsFile(paths);
            try
            {
                var a = new List<string> { "commit", "-F", message, "--encoding", "UTF-8", "--targets", targets };
                string output = Run(a, args, null, true);
                if (output == null)
                {
                    return false;
                }
                Match m = Regex.Match(output, @"Committed revision (\d+)\.");
                if (m.Success)
                {
                    result = new SvnCommitResult(long.Parse(m.Groups[1].Value));
                }
                return true;
            }
            finally
            {
                File.Delete(message);
                File.Delete(targets);
            }
        }

        /// <summary>svn status --xml [--depth D] [-v] [-u] PATH; one entry per path svn reported.</summary>
        public bool GetStatus(string path, SvnStatusArgs args, out Collection<SvnStatusEventArgs> statuses)
        {
            statuses = new Collection<SvnStatusEventArgs>();
            var a = new List<string> { "status", "--xml" };
            AddDepth(a, "--depth", args.Depth);
            if (args.RetrieveAllEntries)
            {
                a.Add("-v");
            }
            if (args.RetrieveRemoteStatus)
            {
                a.Add("-u");
            }
            a.Add(Target(LocalPath(path)));
            string output = Run(a, args, null, false);
            if (output == null)
            {
                return false;
            }
            var doc = new XmlDocument();
            doc.LoadXml(output);
            foreach (XmlElement entry in doc.SelectNodes("/status/target/entry"))
            {
                var wcStatus = (XmlElement)entry.SelectSingleNode("wc-status");
                string item = wcStatus == null ? "none" : wcStatus.GetAttribute("item");
                statuses.Add(new SvnStatusEventArgs(ToStatus(item)));
            }
            return true;
        }

        /// <summary>svn add [--parents] PATH.</summary>
        public bool Add(string path, SvnAddArgs args)
        {
            var a = new List<string> { "add" };
            if (args.AddParents)
            {
                a.Add("--parents");
            }
            a.Add(Target(LocalPath(path)));
            return Run(a, args, null, false) != null;
        }

        /// <summary>svn list --xml URL: the immediate children of one folder.</summary>
        public bool GetList(Uri target, out Collection<SvnListEventArgs> list)
        {
            list = new Collection<SvnListEventArgs>();
            string output = Run(new List<string> { "list", "--xml", Target(target.AbsoluteUri) }, null, target, false);
            var doc = new XmlDocument();
            doc.LoadXml(output);
            foreach (XmlElement listElement in doc.SelectNodes("/lists/list"))
            {
                string baseUrl = listElement.GetAttribute("path").TrimEnd('/') + "/";
                foreach (XmlElement entry in listElement.SelectNodes("entry"))
                {
                    string name = entry.SelectSingleNode("name").InnerText;
                    string kind = entry.GetAttribute("kind");
                    SvnNodeKind nodeKind = kind == "dir" ? SvnNodeKind.Directory
                        : kind == "file" ? SvnNodeKind.File : SvnNodeKind.Unknown;
                    var entryUri = new Uri(baseUrl + EscapeName(name) + (nodeKind == SvnNodeKind.Directory ? "/" : ""));
                    list.Add(new SvnListEventArgs(name, entryUri, new SvnDirEntry(nodeKind)));
                }
            }
            return true;
        }

        // ---- running svn ----

        /// <summary>
        /// Runs svn with the arguments. Returns stdout; null when svn failed with an expected
        /// error; throws otherwise. Warnings (W...) count as failures: they are the errors the
        /// command line client reports and then goes on past, e.g. "not a working copy".
        /// </summary>
        private string Run(List<string> arguments, SvnClientArgs args, Uri credentialUri, bool englishMessages)
        {
            arguments.Add("--non-interactive");
            AddCredentials(arguments, credentialUri);

            var psi = new ProcessStartInfo("svn", JoinArguments(arguments))
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Utf8,
                StandardErrorEncoding = Utf8,
            };
            SetLocale(psi, englishMessages);

            string stdout, stderr;
            int exitCode;
            using (Process p = Process.Start(psi))
            {
                var readOut = p.StandardOutput.ReadToEndAsync();
                stderr = p.StandardError.ReadToEnd();
                stdout = readOut.Result;
                p.WaitForExit();
                exitCode = p.ExitCode;
            }

            var errors = new List<KeyValuePair<int, string>>();
            foreach (string line in stderr.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Match m = ErrorLine.Match(line.TrimEnd('\r'));
                if (m.Success)
                {
                    errors.Add(new KeyValuePair<int, string>(int.Parse(m.Groups[2].Value), m.Groups[3].Value));
                }
                else if (errors.Count > 0)
                {
                    // A message that runs over more than one line.
                    var last = errors[errors.Count - 1];
                    errors[errors.Count - 1] = new KeyValuePair<int, string>(last.Key, last.Value + Environment.NewLine + line.TrimEnd('\r'));
                }
            }
            if (exitCode == 0 && errors.Count == 0)
            {
                return stdout;
            }
            if (errors.Count == 0)
            {
                errors.Add(new KeyValuePair<int, string>(0, stderr.Trim()));
            }
            if (args != null)
            {
                foreach (var error in errors)
                {
                    if (args.ExpectedErrors.Contains(error.Key))
                    {
                        return null;
                    }
                }
            }
            throw SvnException.FromErrors(errors, 0);
        }

        private void AddCredentials(List<string> arguments, Uri uri)
        {
            ICredentials credentials = _authentication.DefaultCredentials;
            NetworkCredential credential = credentials == null ? null : credentials.GetCredential(uri, string.Empty);
            if (credential == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(credential.UserName))
            {
                arguments.Add("--username");
                arguments.Add(credential.UserName);
            }
            if (!string.IsNullOrEmpty(credential.Password))
            {
                arguments.Add("--password");
                arguments.Add(credential.Password);
            }
            // The given credentials are used for this run only and not stored by svn.
            arguments.Add("--no-auth-cache");
        }

        /// <summary>
        /// svn takes paths in the locale's character set, so the character type is made UTF-8.
        /// Where the output text is read (commit, update) the messages are made English.
        /// </summary>
        private static void SetLocale(ProcessStartInfo psi, bool englishMessages)
        {
            var env = psi.EnvironmentVariables;
            string all = env["LC_ALL"];
            string ctype = !string.IsNullOrEmpty(all) ? all : !string.IsNullOrEmpty(env["LC_CTYPE"]) ? env["LC_CTYPE"] : env["LANG"];
            if (ctype == null || !Regex.IsMatch(ctype, "utf-?8", RegexOptions.IgnoreCase))
            {
                ctype = "C.UTF-8";
            }
            env.Remove("LC_ALL");
            env["LC_CTYPE"] = ctype;
            if (englishMessages)
            {
                env["LC_MESSAGES"] = "C";
            }
            else if (!string.IsNullOrEmpty(all))
            {
                env["LC_MESSAGES"] = all;
            }
        }

        // ---- arguments ----

        private static void AddDepth(List<string> arguments, string option, SvnDepth depth)
        {
            string name;
            switch (depth)
            {
                case SvnDepth.Empty: name = "empty"; break;
                case SvnDepth.Files: name = "files"; break;
                case SvnDepth.Children: name = "immediates"; break;
                case SvnDepth.Infinity: name = "infinity"; break;
                default: return;
            }
            arguments.Add(option);
            arguments.Add(name);
        }

        /// <summary>"C:\wc\a\" style to "C:/wc/a": '\' to '/', no trailing separator.</summary>
        private static string LocalPath(string path)
        {
            string p = path.Replace('\\', '/');
            while (p.Length > 1 && p.EndsWith("/"))
            {
                p = p.Substring(0, p.Length - 1);
            }
            return p;
        }

        /// <summary>svn reads "name@x" as a peg revision; a final '@' keeps an '@' in a name literal.</summary>
        private static string Target(string target)
        {
            return target.IndexOf('@') >= 0 ? target + "@" : target;
        }

        /// <summary>Percent-escapes a name for a URL path segment; RFC 3986 path characters stay.</summary>
        private static string EscapeName(string name)
        {
            var sb = new StringBuilder();
            foreach (byte b in Utf8.GetBytes(name))
            {
                char c = (char)b;
                if (b < 128 && (char.IsLetterOrDigit(c) || "-._~!$&'()*+,;=:@".IndexOf(c) >= 0))
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append('%').Append(b.ToString("X2"));
                }
            }
            return sb.ToString();
        }

        private static SvnStatus ToStatus(string item)
        {
            switch (item)
            {
                case "unversioned": return SvnStatus.NotVersioned;
                case "normal": return SvnStatus.Normal;
                case "added": return SvnStatus.Added;
                case "missing": return SvnStatus.Missing;
                case "deleted": return SvnStatus.Deleted;
                case "replaced": return SvnStatus.Replaced;
                case "modified": return SvnStatus.Modified;
                case "merged": return SvnStatus.Merged;
                case "conflicted": return SvnStatus.Conflicted;
                case "ignored": return SvnStatus.Ignored;
                case "obstructed": return SvnStatus.Obstructed;
                case "external": return SvnStatus.External;
                case "incomplete": return SvnStatus.Incomplete;
                default: return SvnStatus.None;
            }
        }

        private static string TempFile(string content)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, content, Utf8);
            return file;
        }

        /// <summary>A --targets file: one path a line, so that no path passes through the command line.</summary>
        private static string TargetsFile(ICollection<string> paths)
        {
            var sb = new StringBuilder();
            foreach (string path in paths)
            {
                sb.Append(Target(LocalPath(path))).Append('\n');
            }
            return TempFile(sb.ToString());
        }

        /// <summary>
        /// One command line from the arguments. Anything but plain characters goes in double
        /// quotes with '"' and '\' escaped, which Mono's and Windows' splitting both undo.
        /// </summary>
        private static string JoinArguments(List<string> arguments)
        {
            var sb = new StringBuilder();
            foreach (string arg in arguments)
            {
                if (sb.Length > 0)
                {
                    sb.Append(' ');
                }
                if (arg.Length > 0 && Regex.IsMatch(arg, @"^[A-Za-z0-9_./:=+,%@-]+$"))
                {
                    sb.Append(arg);
                }
                else
                {
                    sb.Append('"').Append(arg.Replace("\\", "\\\\").Replace("\"", "\\\"")).Append('"');
                }
            }
            return sb.ToString();
        }
    }
}
