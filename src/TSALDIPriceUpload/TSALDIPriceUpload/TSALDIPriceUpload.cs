/*
 * Uploads each store item's price and current discount to a web service whenever the clock matches
 * a configured minute. The constructor sets up the logger, configuration, store and database
 * objects and reads this store's service host, credentials and timeout. ReadPrice then starts a
 * thread that checks the time every 59 seconds. On a match, data flows from GetPriceData through
 * SelectPriceData and ReaderSQL, is serialized to JSON, signed by GetTokenValue and posted through
 * InvokeWebService and HttpHelper. Helpers are made on first use and reused, and errors are caught
 * along the way so the loop keeps running.
 */
using System;
using System.Collections.Generic;
using TPDotnet.Base.SystemEnvironment;
using TPDotnet.Base.Service;
using System.Threading;
using TSALDIPriceUpload.Entity;
using System.Linq;
using System.Data.OleDb;
using TSALDIPriceUpload.Utils;

namespace TSALDIPriceUpload
{
    public class TSALDIPriceUpload
    {
        private CryptoHelper _crypto;
        private JsonHelper _jsonHelper;
        private HttpHelper _httpHelper;

        private TPBaseLogging tpLog;
        private TPApplConfig tpAppConfig;
        private TPStoreConfig StoreConfig;
        private TPDatabase TPDB;
        /// <summary>
        /// Set only in the constructor, so changes to the WebServiceConfig table take effect after
        /// a restart; null if reading failed.
        /// </summary>
        private WebServiceConfigAttributes webServiceConfig;


        /// <summary>
        /// Each helper is created on its first request and the same instance is returned afterward.
        /// </summary>
        public CryptoHelper CryptoFactory()
        {
            if (_crypto == null)
            {
                _crypto = new CryptoHelper();
            }
            return _crypto;
        }

        public JsonHelper JsonFactory()
        {
            if (_jsonHelper == null)
            {
                _jsonHelper = new JsonHelper();
            }
            return _jsonHelper;
        }


        /// <summary>
        /// A logger passed on later calls is ignored, since the helper built on the first call is
        /// returned.
        /// </summary>
        public HttpHelper HttpFactory(TPBaseLogging tpLog)
        {
            if (_httpHelper == null)
            {
                _httpHelper = new HttpHelper(tpLog);
            }
            return _httpHelper;
        }

        /// <summary>
        ///   构造函数
        /// </summary>
        public TSALDIPriceUpload()
        {

            string functionName = "TSALDIPriceUpload";

            try
            {

                tpLog = new TPBaseLogging(GetType().Name);
                tpLog.WriteFunctionEnter(this, functionName);
                tpAppConfig = new TPApplConfig(true);
                this.StoreConfig = new TPStoreConfig();
                this.TPDB = new TPDatabase();
                // StoreConfig and TPDB must already be set, because GetWebServiceConfig uses both
                // to query this store's service row.
                webServiceConfig = GetWebServiceConfig();
                // GetWebServiceConfig returns null only when it throws. A missing row gives an
                // object with null strings and a zero Timeout, which passes this check.
                if (webServiceConfig == null)
                {
                    tpLog.WriteLogError(this, functionName, "POSBI03WebService is null, Please Check WebServiceConfig！ ");
                }

            }
            catch (Exception e)
            {
                tpLog.WriteLogError(this, functionName, e.Message);
            }
        }

        /// <summary>
        /// 读取商品价格并上传至3rd系统
        /// </summary>
        public void ReadPrice()
        {
            // A new Thread is a foreground thread by default, so it keeps the process running, and
            // DoPrice's loop has no exit.
            Thread t = new Thread(new ThreadStart(DoPrice));
            t.Start();
        }

        private void DoPrice()
        {
            string functionName = "DoPrice";
            tpLog.WriteFunctionEnter(this, functionName);
            // Each pass checks the clock, uploads on a match, then sleeps 59 seconds. Since 59 s
            // is less than a minute, two checks can land in the same minute, for example at
            // 02:30:00.5 and 02:30:59.5, and both upload.
            while (true)
            {
                try
                {
                    //读取接受StartSleepTime的时间，比较时间相同时，运行。
                    if (checkNormalRunTime())
                    {
                        GetPriceData();
                    }
                    //间隔59秒检查一次
                    Thread.Sleep(59000);
                }
                catch (Exception e)
                {
                    tpLog.WriteLogError(this, functionName, e, 0, 2);
                }
            }
        }

        /// <summary>
        /// 检查时间
        /// </summary>
        /// <returns></returns>
        public bool checkNormalRunTime()
        {
            // Both sides are parsed as integers, so a setting of "0230" or "230" matches 02:30
            // (TsTime "0230" → 230). An empty or non-numeric setting makes Int32.Parse throw into
            // DoPrice's catch.
            string TsTime = System.DateTime.Now.ToString("HHmm");
            string StartSleepTime = Defines.StartSleep(tpAppConfig);
            if (Int32.Parse(TsTime) == Int32.Parse(StartSleepTime))
                return true;
            else
                tpLog.WriteLogInfo(this,"checkNormalRunTime","the time is not running time");
            return false;
        }

        public void GetPriceData()
        {
            string methodName = "GetPriceData";
            tpLog.WriteFunctionEnter(this, methodName);

            try
            {

                // When the query fails this is null, and reading Data.Count then throws; the catch
                // logs it and nothing is sent.
                TSALDIPriceUploadDataResponse data = SelectPriceData();
                tpLog.WriteLogWarning(this, methodName, "Query Item Status Data Sucessful, And Data Count is :" + data.Data.Count);
                // The same requestData string goes to GetTokenValue and to InvokeWebService, so
                // the signed text and the posted body are identical.
                string requestData = JsonFactory().DataConvertToJson<TSALDIPriceUploadDataResponse>(data);
                // The service row's UserName and Password act as the app key and signing secret; a
                // null webServiceConfig makes this throw into the catch.
                String appKey = webServiceConfig.UserName;
                String Secret_key = webServiceConfig.Password;
                String method = "POSM15";
                // 14-digit local time, so 14:05:09 ends in 140509; it goes into both the signature
                // and the query string.
                String Timestamp = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                String token = GetTokenValue(appKey, Secret_key, method, Timestamp, requestData);

                String hostName = webServiceConfig.HostName;
                // HostName is placed directly before "pos", so the stored host must already end
                // with the path separator.
                string URL = string.Format("{0}pos?method={1}&appkey={2}&timestamp={3}&token={4}", hostName, method, appKey, Timestamp, token);
                // lTimeout is treated as seconds: 30 becomes 30000 ms.
                int timeOut = webServiceConfig.Timeout * 1000;
                string result = InvokeWebService(URL, requestData, timeOut);
                tpLog.WriteLogWarning(this, methodName, "Result:" + result);


            }
            catch (Exception e)
            {
                tpLog.WriteLogError(this, methodName, e.Message);

            }
        }

        private TSALDIPriceUploadDataResponse SelectPriceData()
        {
            string methodName = "SelectPriceData";
            tpLog.WriteFunctionEnter(this, methodName);

            // The discount window compares the current time as a 14-character yyyymmddhhmmss
            // string with szDateFrom+szTimeFrom and szDateTo+szTimeTo. This is a string
            // comparison, so it orders correctly only when those columns have matching widths.
            // Qualifiers with bActive 0 join without a time check.
            try
            {
                // Builds one row per store and item in POSIdentity, priced with
                // dbo.IMfn_GetUnitPrice for today's yyyymmdd date. Discount lines join when both
                // their begin and end numbers equal the item ID. '%' takes a percentage off (unit
                // price 10, dValue 20 → 10 × 80/100 = 8), '$' subtracts an amount (10 − 2 = 8),
                // and 'F' sets the price to dValue. discountPrice is the lowest result and NULL
                // with no discount; CurrentPrice then falls back to the unit price.
                string strSql = string.Format(@"
                select  
                        convert(nvarchar(10), getdate(), 112) as szDate,
                        a.lRetailStoreID,
                        a.szPOSItemID,
		                a.szDesc, 
		                dbo.IMfn_GetUnitPrice(a.szPOSItemID, convert(nvarchar(10), getdate(), 112)) as OriginalPrice,
                        min(case 
			                    when discount.szTypeCode = '%' then dbo.IMfn_GetUnitPrice(a.szPOSItemID, convert(nvarchar(10), getdate(), 112)) * ((100 - discount.dValue)/100)
			                    when discount.szTypeCode = '$' then dbo.IMfn_GetUnitPrice(a.szPOSItemID, convert(nvarchar(10), getdate(), 112)) - discount.dValue
			                    when discount.szTypeCode = 'F' then discount.dValue
		                        end) as discountPrice,			 
                        min(isnull(case
			                    when discount.szTypeCode = '%' then dbo.IMfn_GetUnitPrice(a.szPOSItemID, convert(nvarchar(10), getdate(), 112)) * ((100 - discount.dValue)/100)
			                    when discount.szTypeCode = '$' then dbo.IMfn_GetUnitPrice(a.szPOSItemID, convert(nvarchar(10), getdate(), 112)) - discount.dValue
			                    when discount.szTypeCode = 'F' then discount.dValue
		                        end ,
                                dbo.IMfn_GetUnitPrice(a.szPOSItemID, convert(nvarchar(10), getdate(), 112))
                                 )) as CurrentPrice
                from POSIdentity a
                left join(
                    select b.szDiscountID,
                    a.szItemQualifierID, a.szQualifierTypeCode, a.szBeginNumber, a.szEndNumber,        
                    d.szRuleIdentifierID, d.szLineTypeCodeID, d.szTypeCode, d.dValue,
		            c.szDiscountTimeQualifierID, c.szDateFrom + c.szTimeFrom as startTime, c.szDateTo + c.szTimeTo as endTime,
                    CONVERT(varchar(11),GETDATE(),112)+REPLACE(CONVERT(varchar(12),GETDATE(),108),':','') as currrentTime
                from DiscountItemQualifierElementDetail a
                inner join DiscountAffiliation b on
                a.szItemQualifierID = b.szItemQualifierID and b.szLineTypeCodeID = 'DiscLine' and b.bActivated = -1
	            inner join DiscountRule d on b.szRuleIdentifierID = d.szRuleIdentifierID and d.szLineTypeCodeID = 'DiscLine'
                inner join DiscountTimeQualifier c on (b.szDiscountTimeQualifierID = c.szDiscountTimeQualifierID and c.bActive = -1 
	                and CONVERT(varchar(11),GETDATE(),112)+REPLACE(CONVERT(varchar(12),GETDATE(),108),':','') 
    	            between c.szDateFrom + c.szTimeFrom  and c.szDateTo + c.szTimeTo) 
	                or (b.szDiscountTimeQualifierID = c.szDiscountTimeQualifierID and c.bActive = 0) 
	                or b.szItemQualifierID = null
                    ) discount on
                    a.szPOSItemID = discount.szBeginNumber and a.szPOSItemID = discount.szEndNumber
                    group by a.lRetailStoreID, a.szPOSItemID , a.szDesc , 
                    dbo.IMfn_GetUnitPrice(a.szPOSItemID, convert(nvarchar(10), getdate(), 112)) ");

                // ReaderSQL catches its own errors and returns null, which is passed on here.
                return ReaderSQL(strSql);

            }
            catch (Exception e)
            {
                tpLog.WriteLogError(this, methodName, e.Message);
                return null;
            }
        }

        public string GetTokenValue(string appKey, string secretKey, string Method, string Timestamp, string requestData)
        {
            string token = string.Empty;
            // With appKey "k", method "POSM15" and timestamp "T" this gives
            // "appkeykmethodPOSM15timestampT". The secret goes in front and the JSON body after,
            // and the uppercase hex MD5 of the whole text is the token.
            string parameters = string.Format("appkey{0}method{1}timestamp{2}", appKey, Method, Timestamp);
            string signContent = string.Format("{0}{1}{2}", secretKey, parameters, requestData);

            try
            {
                CryptoHelper MDFactory = CryptoFactory();
                token = MDFactory.MD5EncryptUpper(signContent);
            }
            catch (Exception)
            {
                token = string.Empty;
            }
            return token;
        }

        private string InvokeWebService(string URL, string postDataStr, int timeOut)
        {
            string functionName = "InvokeWebService";
            string resultStr = string.Empty;
            try
            {
                // With an empty URL or body, for example after serialization failed, no request is
                // sent and the result is empty.
                if (string.IsNullOrEmpty(URL) || string.IsNullOrEmpty(postDataStr))
                {
                    return resultStr;
                }
                // The full URL, including app key and token, and the whole body are written to the
                // log.
                tpLog.WriteLogWarning(this, functionName, string.Format("URL:{0} / postDataStr:{1}", URL, postDataStr));
                HttpHelper httpHelper = HttpFactory(tpLog);
                //如接口明确要求使用POST请求，保留HttpPostFormRequest方法入参不变，否则默认Http请求Post参数设置为Json格式数据
                resultStr = httpHelper.HttpPostJsonRequest(URL, postDataStr, timeOut);
                tpLog.WriteLogWarning(this, functionName, "Result:" + resultStr);
            }
            catch (Exception e)
            {
                tpLog.WriteLogError(this, functionName, e.Message);
                resultStr = string.Empty;
            }
            return resultStr;
        }

        public TSALDIPriceUploadDataResponse ReaderSQL(string strSQL)
        {
            string functionName = "ReaderSQL";
            TSALDIPriceUploadDataResponse data = new TSALDIPriceUploadDataResponse();
            try
            {
                using (OleDbCommand dbCMD = new OleDbCommand())
                {
                    dbCMD.Connection = TPDB.GetConnectionToGlobalTPDB(false);
                    dbCMD.Connection.Open();
                    dbCMD.CommandText = strSQL;
                    var dbCMDReader = dbCMD.ExecuteReader();
                    // Data is created before reading, so a query with no rows gives an empty list
                    // rather than null.
                    if (data.Data == null) data.Data = new List<TSALDIPriceUploadResponse>();
                    while (dbCMDReader.Read())
                    {
                        TSALDIPriceUploadResponse tsp = new TSALDIPriceUploadResponse();
                        tsp.szDate = dbCMDReader["szDate"].ToString();
                        tsp.lRetailStoreID = dbCMDReader["lRetailStoreID"].ToString();
                        tsp.szPOSItemID = dbCMDReader["szPOSItemID"].ToString();
                        // Values pass through ToString and Convert.ToDecimal and are rounded to
                        // two places with Math.Round's default to-even rule, so 2.345 becomes 2.34
                        // and 2.355 becomes 2.36. A NULL OriginalPrice or CurrentPrice gives an
                        // empty string that Convert.ToDecimal rejects, and the whole result
                        // becomes null.
                        tsp.originalPrice = Math.Round(Convert.ToDecimal(dbCMDReader["OriginalPrice"].ToString()), 2);
                        // A NULL discountPrice means no discount matched, and it is sent as 0.
                        if (dbCMDReader["discountPrice"] is System.DBNull)
                        {
                            tsp.discountPrice = 0;
                        }
                        else
                        {
                            tsp.discountPrice = Math.Round(Convert.ToDecimal(dbCMDReader["discountPrice"].ToString()), 2);
                        }
                        tsp.currentPrice = Math.Round(Convert.ToDecimal(dbCMDReader["CurrentPrice"].ToString()), 2);
                        data.Data.Add(tsp);
                    }
                }
            }
            catch (Exception e)
            {
                tpLog.WriteLogError(this, functionName, e.Message);
                return null;
            }
            return data;
        }

        public WebServiceConfigAttributes GetWebServiceConfig()
        {
            string functionName = "GetWebServiceConfig";
 
            // Because it starts from an empty object, a store with no matching row still gets an
            // object back, with null strings and a zero Timeout.
            WebServiceConfigAttributes webserviceattri = new WebServiceConfigAttributes();
            try
            {
                using (OleDbCommand dbCMD = new OleDbCommand())
                {
                    dbCMD.Connection = TPDB.GetConnectionToGlobalTPDB(false);
                    dbCMD.Connection.Open();
                    // OLE DB binds '?' parameters by position, so the name given to AddWithValue
                    // plays no part in matching; the store ID is passed as a string.
                    dbCMD.CommandText = string.Format("SELECT szHostName, szUserName, szPassword, lTimeout FROM WebServiceConfig WHERE lRetailStoreID = ? AND szWSName = N'{0}' AND bActive = -1", "POSBI03WebService");
                    dbCMD.Parameters.AddWithValue("lRetailStoreID", this.StoreConfig.MyStoreId.ToString());
                    var dbCMDReader = dbCMD.ExecuteReader();
                    // If several active rows match, each overwrites the last, so the final row
                    // read wins.
                    while (dbCMDReader.Read())
                    {
                        webserviceattri.HostName = dbCMDReader["szHostName"].ToString();
                        webserviceattri.UserName = dbCMDReader["szUserName"].ToString();
                        webserviceattri.Password = dbCMDReader["szPassword"].ToString();
                        // A NULL lTimeout gives an empty string that Convert.ToInt32 rejects, so
                        // the method returns null.
                        webserviceattri.Timeout = Convert.ToInt32(dbCMDReader["lTimeout"].ToString());
                    }

                }
            }
            catch (Exception e)
            {
                tpLog.WriteLogError(this, functionName, e.Message);
                return null;
            }
            return webserviceattri;
        }

    }
}
