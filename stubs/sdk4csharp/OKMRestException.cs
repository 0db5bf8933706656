// Stand-in for the document server's SDK that keeps the repository in a local folder.
using System;

// A namespace with no type does not reach the assembly, so callers' "using
// OKMRest.Filter;" would not compile; this internal type keeps it there.
namespace OKMRest.Filter
{
    internal static class NamespaceMarker
    {
    }
}

namespace com.quasato.sdk4csharp.exception
{
    public class OKMRestException : Exception
    {
        public OKMRestException(string message)
            : base(message)
        {
        }

        public OKMRestException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
