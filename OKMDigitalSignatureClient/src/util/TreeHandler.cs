/*
 * Receives either a folder path with its fldUuid, or a cancellation.
 */
namespace com.quasato.util
{
    public interface TreeHandler
    {
        void treeButtonAccepted(string fldPath, string fldUuid);
        void treeButtonCancelled();
    }
}
