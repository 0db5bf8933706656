// Stand-in for the document server's SDK that keeps the repository in a local folder.
namespace com.quasato.sdk4csharp.bean
{
    public class Document
    {
        public string uuid { get; set; }
        public string path { get; set; }
        public bool convertibleToPdf { get; set; }
    }

    public class Folder
    {
        public string uuid { get; set; }
        public string path { get; set; }
    }

    public class Mail
    {
        public string uuid { get; set; }
        public string path { get; set; }
    }

    public class Record
    {
        public string uuid { get; set; }
        public string path { get; set; }
    }
}
