// Stand-in for TPDotnet.Base.SystemEnvironment of the TP.net framework, a host that can't be had here.
// TPApplConfig reads the application's config XML named by the environment variable TP_APPL_CONFIG;
// TPStoreConfig.MyStoreId comes from TP_STORE_ID.
using System;
using System.Xml;

namespace TPDotnet.Base.SystemEnvironment
{
    public class TPApplConfig
    {
        public TPApplConfig(bool readConfig)
        {
        }

        public void GetUniqueParameterByXPath<T>(string xpath, ref T value)
        {
            XmlDocument config = new XmlDocument();
            config.Load(Environment.GetEnvironmentVariable("TP_APPL_CONFIG"));
            XmlNode node = config.SelectSingleNode(xpath);
            if (node != null)
            {
                value = (T)Convert.ChangeType(node.InnerText, typeof(T));
            }
        }
    }

    public class TPStoreConfig
    {
        public int MyStoreId
        {
            get { return Convert.ToInt32(Environment.GetEnvironmentVariable("TP_STORE_ID")); }
        }
    }

    public static class TPBaseSysConfig
    {
        public static string MyMachineName
        {
            get { return Environment.MachineName; }
        }
    }
}
