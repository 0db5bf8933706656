// Stand-in for the document server's SDK that keeps the repository in a local folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using com.quasato.sdk4csharp.exception;

namespace com.quasato.sdk4csharp.impl
{
    // The repository folder named by the host, with its node index.
    internal sealed class LocalRepository
    {
        internal const string RootPath = "/okm:root";
        internal const string IndexFileName = ".okm-nodes";

        // One lock for every instance, so two sessions on the same folder in one
        // process never read or write the index at the same time.
        private static readonly object indexLock = new object();

        private readonly string host;

        internal LocalRepository(string host)
        {
            this.host = host;
        }

        // Runs an action against a freshly loaded index under the lock and saves
        // the index if the action changed it. Any failure becomes OKMRestException.
        internal T run<T>(Func<NodeIndex, T> action)
        {
            lock (indexLock)
            {
                try
                {
                    NodeIndex index = NodeIndex.load(getHostFolder());
                    T result = action(index);
                    index.saveIfChanged();
                    return result;
                }
                catch (OKMRestException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new OKMRestException("Repository error: " + ex.Message, ex);
                }
            }
        }

        internal void run(Action<NodeIndex> action)
        {
            run<bool>(index =>
            {
                action(index);
                return true;
            });
        }

        // The local folder of the repository; throws when it does not exist.
        private string getHostFolder()
        {
            if (string.IsNullOrEmpty(host))
            {
                throw new OKMRestException("No repository host configured");
            }
            string folder;
            if (host.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                Uri uri;
                if (!Uri.TryCreate(host, UriKind.Absolute, out uri) || !uri.IsFile)
                {
                    throw new OKMRestException("Invalid repository host: " + host);
                }
                folder = uri.LocalPath;
            }
            else if (host.Contains("://"))
            {
                throw new OKMRestException("Repository host is not a local folder: " + host);
            }
            else
            {
                folder = host;
            }
            try
            {
                folder = Path.GetFullPath(folder);
            }
            catch (Exception ex)
            {
                throw new OKMRestException("Invalid repository host: " + host, ex);
            }
            string trimmed = folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (trimmed.Length > 0 && Path.GetPathRoot(folder) != folder)
            {
                folder = trimmed;
            }
            if (!Directory.Exists(folder))
            {
                throw new OKMRestException("Repository folder not found: " + folder);
            }
            return folder;
        }
    }

    // The index file in the repository folder: one line per node,
    // "uuid TAB path TAB flags", flags being a comma-separated list of
    // "checkedout" and "signed". Lines starting with '#' are comments.
    internal sealed class NodeIndex
    {
        internal sealed class Entry
        {
            public string uuid;
            public string path;
            public bool checkedOut;
            public bool signed;
        }

        private const string CheckedOutFlag = "checkedout";
        private const string SignedFlag = "signed";

        private readonly string hostFolder;
        private readonly List<Entry> entries = new List<Entry>();
        private readonly Dictionary<string, Entry> byUuid = new Dictionary<string, Entry>(StringComparer.Ordinal);
        private readonly Dictionary<string, Entry> byPath = new Dictionary<string, Entry>(StringComparer.Ordinal);
        private bool changed;

        private NodeIndex(string hostFolder)
        {
            this.hostFolder = hostFolder;
        }

        private string indexFile
        {
            get { return Path.Combine(hostFolder, LocalRepository.IndexFileName); }
        }

        // Reads the index, dropping lines that are malformed, duplicated or name
        // a path that no longer exists (the folder may have been edited by hand).
        internal static NodeIndex load(string hostFolder)
        {
            NodeIndex index = new NodeIndex(hostFolder);
            if (!File.Exists(index.indexFile))
            {
                return index;
            }
            foreach (string line in File.ReadAllLines(index.indexFile, Encoding.UTF8))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] parts = line.Split('\t');
                Guid guid;
                string path = parts.Length >= 2 ? tryNormalize(parts[1]) : null;
                if (parts.Length < 2 || !Guid.TryParse(parts[0].Trim(), out guid) || path == null)
                {
                    index.changed = true;
                    continue;
                }
                Entry entry = new Entry();
                entry.uuid = guid.ToString("D");
                entry.path = path;
                if (parts.Length >= 3)
                {
                    foreach (string flag in parts[2].Split(','))
                    {
                        string name = flag.Trim().ToLowerInvariant();
                        entry.checkedOut |= name == CheckedOutFlag;
                        entry.signed |= name == SignedFlag;
                    }
                }
                if (index.byUuid.ContainsKey(entry.uuid) || index.byPath.ContainsKey(entry.path) || !index.exists(entry.path))
                {
                    index.changed = true;
                    continue;
                }
                index.add(entry);
            }
            return index;
        }

        internal void saveIfChanged()
        {
            if (!changed)
            {
                return;
            }
            StringBuilder text = new StringBuilder();
            text.Append("# uuid\tpath\tflags (checkedout,signed)\n");
            foreach (Entry entry in entries)
            {
                List<string> flags = new List<string>();
                if (entry.checkedOut)
                {
                    flags.Add(CheckedOutFlag);
                }
                if (entry.signed)
                {
                    flags.Add(SignedFlag);
                }
                text.Append(entry.uuid).Append('\t').Append(entry.path).Append('\t').Append(string.Join(",", flags)).Append('\n');
            }
            string temp = indexFile + ".tmp";
            File.WriteAllText(temp, text.ToString(), new UTF8Encoding(false));
            if (File.Exists(indexFile))
            {
                File.Delete(indexFile);
            }
            File.Move(temp, indexFile);
            changed = false;
        }

        internal void markChanged()
        {
            changed = true;
        }

        private void add(Entry entry)
        {
            entries.Add(entry);
            byUuid[entry.uuid] = entry;
            byPath[entry.path] = entry;
        }

        // The entry of an existing node, assigning a uuid the first time it is seen.
        internal Entry entryFor(string path)
        {
            Entry entry;
            if (!byPath.TryGetValue(path, out entry))
            {
                entry = new Entry();
                entry.uuid = Guid.NewGuid().ToString("D");
                entry.path = path;
                add(entry);
                changed = true;
            }
            return entry;
        }

        // A node given by uuid or by repository path; throws when it is unknown.
        internal Entry resolve(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new OKMRestException("No node uuid or path given");
            }
            if (id.StartsWith("/"))
            {
                string path = normalize(id);
                if (!exists(path))
                {
                    throw new OKMRestException("Path not found: " + id);
                }
                return entryFor(path);
            }
            Guid guid;
            Entry entry;
            if (!Guid.TryParse(id.Trim(), out guid) || !byUuid.TryGetValue(guid.ToString("D"), out entry))
            {
                throw new OKMRestException("Unknown node uuid: " + id);
            }
            return entry;
        }

        internal Entry resolveFolder(string id)
        {
            Entry entry = resolve(id);
            if (!Directory.Exists(localPath(entry.path)))
            {
                throw new OKMRestException("Not a folder: " + entry.path);
            }
            return entry;
        }

        internal Entry resolveDocument(string id)
        {
            Entry entry = resolve(id);
            if (!File.Exists(localPath(entry.path)))
            {
                throw new OKMRestException("Not a document: " + entry.path);
            }
            return entry;
        }

        // Child folders or documents of a folder, sorted by name, each with its uuid.
        internal List<Entry> children(Entry folder, bool folders)
        {
            string local = localPath(folder.path);
            string[] found = folders ? Directory.GetDirectories(local) : Directory.GetFiles(local);
            List<string> names = new List<string>();
            foreach (string item in found)
            {
                string name = Path.GetFileName(item);
                if (isValidName(name) && !isHidden(folder.path, name))
                {
                    names.Add(name);
                }
            }
            names.Sort(StringComparer.Ordinal);
            List<Entry> result = new List<Entry>();
            foreach (string name in names)
            {
                result.Add(entryFor(childPath(folder.path, name)));
            }
            return result;
        }

        internal static string childPath(string parent, string name)
        {
            if (!isValidName(name) || isHidden(parent, name))
            {
                throw new OKMRestException("Invalid node name: " + name);
            }
            return parent + "/" + name;
        }

        internal bool exists(string path)
        {
            string local = localPath(path);
            return File.Exists(local) || Directory.Exists(local);
        }

        // The local file or folder of a normalized repository path.
        internal string localPath(string path)
        {
            if (path == LocalRepository.RootPath)
            {
                return hostFolder;
            }
            string relative = path.Substring(LocalRepository.RootPath.Length + 1);
            return Path.Combine(hostFolder, relative.Replace('/', Path.DirectorySeparatorChar));
        }

        // A repository path without trailing '/', or an exception when malformed.
        internal static string normalize(string path)
        {
            string result = tryNormalize(path);
            if (result == null)
            {
                throw new OKMRestException("Invalid repository path: " + path);
            }
            return result;
        }

        internal static string tryNormalize(string path)
        {
            if (path == null)
            {
                return null;
            }
            string trimmed = path.Length > 1 ? path.TrimEnd('/') : path;
            if (trimmed == LocalRepository.RootPath)
            {
                return trimmed;
            }
            if (!trimmed.StartsWith(LocalRepository.RootPath + "/"))
            {
                return null;
            }
            string[] segments = trimmed.Substring(LocalRepository.RootPath.Length + 1).Split('/');
            for (int i = 0; i < segments.Length; i++)
            {
                if (!isValidName(segments[i]) || (i == 0 && isHidden(LocalRepository.RootPath, segments[i])))
                {
                    return null;
                }
            }
            return trimmed;
        }

        private static bool isValidName(string name)
        {
            if (string.IsNullOrEmpty(name) || name == "." || name == "..")
            {
                return false;
            }
            if (name.IndexOfAny(new char[] { '/', '\\', '\t', '\r', '\n' }) >= 0)
            {
                return false;
            }
            return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        // The index file and its temporary copy are not nodes.
        private static bool isHidden(string parent, string name)
        {
            return parent == LocalRepository.RootPath
                && (name == LocalRepository.IndexFileName || name == LocalRepository.IndexFileName + ".tmp");
        }
    }
}
