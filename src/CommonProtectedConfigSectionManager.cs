/*
 * Looks up string values in the protectedSettings configuration section, loading the section once
 * into a static NameValueCollection and answering later lookups from that cache.
 */
using System.Xml.Serialization;
using System.Collections.Specialized;
using System.Configuration;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web.UI;


namespace SELROTEC.ACSystem.Fxn.Util
{
    public static class CommonProtectedConfigSectionManager
    {
        /// <summary>
        /// app.configにあるprotectedSettingのセクション名
        /// </summary>
        private static readonly string ProtectedSectionName = "protectedSettings";
        /// <summary>
        /// protectedSection用のNameValueCollection
        /// </summary>
        private static NameValueCollection _nameValues = null;

        /// <summary>
        /// プロパティにアクセスしたアセンブリのprotectedSetting内で定義されたものを返す
        /// </summary>
        /// <param name="keyName">キー</param>
        /// <returns>値</returns>
        public static string GetProtectedConfigValue(string keyName)
        {
            // The section is fetched on first use and reused for the life of the process. A key
            // that is absent returns null; if the section itself is absent, GetSection returns
            // null and the indexer below throws NullReferenceException.
            if (_nameValues == null)
            {
                //アセンブリの呼び出し元のprotectedセクションを読み込んでおく
                _nameValues = (NameValueCollection)ConfigurationManager.GetSection(ProtectedSectionName);
            }
            return _nameValues[keyName];
        }
    }
}
