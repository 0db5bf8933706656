/*
 * Reports true only for an existing directory, false for files or missing paths.
 */
using System.IO;

namespace com.quasato.util
{
    public class FileUtil
    {
        public static bool IsDirectorySimple(string path)
        {
            return Directory.Exists(path);
        }
    }
}
