namespace com.quasato.util
{
    public class Constants
    {
        /// <summary>
        /// Values match MainForm's STATUS_* codes.
        /// </summary>
        public enum docState
        {
            SIGNING = 1,
            SIGNED = 2,
            ERROR = 3,
            DOCUMENT_EXISTS = 4,
            SIGNED_UPDATED = 5
        }
    }
}
