// Stand-in for the document server's SDK that keeps the repository in a local folder.
namespace com.quasato.sdk4csharp.util
{
    public static class PathUtils
    {
        // Last segment of a repository path: "/okm:root/a/b.pdf" gives "b.pdf".
        public static string getName(string path)
        {
            if (path == null)
            {
                return null;
            }
            return path.Substring(path.LastIndexOf('/') + 1);
        }

        // The document's file name, the same as getName.
        public static string getDocumentName(string path)
        {
            return getName(path);
        }

        // Everything before the last '/': "/okm:root/a/b.pdf" gives "/okm:root/a".
        public static string getParentPath(string path)
        {
            if (path == null)
            {
                return null;
            }
            int last = path.LastIndexOf('/');
            return last < 0 ? string.Empty : path.Substring(0, last);
        }
    }
}
