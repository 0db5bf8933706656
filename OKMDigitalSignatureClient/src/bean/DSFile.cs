/*
 * Carries a file's integer status, two path strings that start empty, and a sign flag that starts
 * false.
 */
namespace com.quasato.bean
{
    public class DSFile
    {
        public int status { get; set; }
        public string path { get; set; } = string.Empty;
        public string okmPath { get; set; } = string.Empty;
        public bool sign { get; set; } = false;
    }
}
