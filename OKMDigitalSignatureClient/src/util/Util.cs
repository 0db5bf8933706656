using com.quasato.sdk4csharp.impl;
using System;

namespace com.quasato.util
{
    public class Util
    {
        /// <summary>
        /// True when the server answers for its root folder; a failure is logged.
        /// </summary>
        public static bool testConfiguration(OKMWebservices webservice)
        {
            try
            {
                webservice.repository.getRootFolder();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.error("Util (testConfiguration): " + ex.Message);
                return false;
            }
        }
    }
}
