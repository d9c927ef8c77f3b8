/*
 * Holds one WebServiceConfig row; GetPriceData multiplies Timeout by 1000 to get milliseconds.
 */
using System;

namespace TSALDIPriceUpload.Entity
{
    public class WebServiceConfigAttributes
    {
        public string HostName { get; set; }
        public string Password { get; set; }
        public string UserName { get; set; }
        public Int32 Timeout { get; set; }

    }
}
