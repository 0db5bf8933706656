/*
 * Receives either the accepted settings as a ConfigBean or a cancellation.
 */
namespace com.quasato.util
{
    public interface ConfigurationHandler
    {
        void configurationButtonAccepted(ConfigBean configBean);
        void configurationButtonCancelled();
    }
}
