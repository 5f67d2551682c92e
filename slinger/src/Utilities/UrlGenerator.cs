using System.Configuration;
using htp3.util;

namespace slinger.Utilities
{
    /// <summary>
    /// The directory's URLs; its prefix is the Htp3DirectoryUrlPrefix setting in slinger.exe.config.
    /// </summary>
    public static class UrlGenerator
    {
        public static string GetHtp3DirectoryUrlPrefix()
        {
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(typeof(UrlGenerator).Assembly.Location);
            return configuration.AppSettings.Settings["Htp3DirectoryUrlPrefix"].Value;
        }

        /// <summary>
        /// The collection's page at the directory, or null without both ids.
        /// </summary>
        public static string GetAdminUrl(byte[] registrationId, byte[] collectionId)
        {
            if (registrationId == null || collectionId == null) return null;
            return string.Format("{0}admin?registration={1}&collection={2}", GetHtp3DirectoryUrlPrefix(),
                                 ByteEncoding.BytesToHex(registrationId), ByteEncoding.BytesToHex(collectionId));
        }
    }
}
