/*
 * Reads the uploader's settings from the application configuration, each through a fixed XPath.
 * Every accessor starts with an empty string and returns whatever GetUniqueParameterByXPath leaves
 * in it.
 */
using System;
using TPDotnet.Base.SystemEnvironment;

namespace TSALDIPriceUpload
{
    class Defines
    {
        /// <summary>
        /// StartSleepTime holds the HHmm run time that checkNormalRunTime compares with the clock,
        /// for example 0230 for 02:30.
        /// </summary>
        const String Start_Sleep = "//StartSleepTime";
        const String WebService_Address = "//WebServiceAddress";
        const string WebService_Key = "//WebServiceReportKey";
        const string APP_Key = "//appKey";
        public static string StartSleep(TPApplConfig tpAppConfig)
        {
            string result = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<String>(Start_Sleep, ref result);
            return result;
        }

        public static string WebService(TPApplConfig tpAppConfig)
        {
            string result = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<String>(WebService_Address, ref result);
            return result;
        }

        public static string WebServiceKey(TPApplConfig tpAppConfig)
        {
            string result = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<String>(WebService_Key, ref result);
            return result;
        }

        public static string APPKey(TPApplConfig tpAppConfig)
        {
            string result = string.Empty;
            tpAppConfig.GetUniqueParameterByXPath<String>(APP_Key, ref result);
            return result;
        }
    }
}
