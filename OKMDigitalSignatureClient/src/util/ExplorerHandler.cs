/*
 * Receives either the list of chosen documents or a cancellation.
 */
using com.quasato.sdk4csharp.bean;
using System.Collections.Generic;

namespace com.quasato.util
{
    public interface ExplorerHandler
    {
        void selectButtonAccepted(List<Document> documents);
        void explorerButtonCancelled();
    }
}
