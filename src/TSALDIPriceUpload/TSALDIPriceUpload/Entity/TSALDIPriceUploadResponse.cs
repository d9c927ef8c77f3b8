/*
 * Request body for the upload: the wrapper's Data list holds one row per store item, with the
 * query date and the original, discounted and current prices rounded to two places.
 */
using System.Collections.Generic;

namespace TSALDIPriceUpload.Entity
{
    public class TSALDIPriceUploadDataResponse
    {
        public List<TSALDIPriceUploadResponse> Data { get; set; }
    }
    public class TSALDIPriceUploadResponse
    {
        public string szDate { get; set; }        
        public string lRetailStoreID { get; set; }        
        public string szPOSItemID { get; set; }
        public decimal originalPrice { get; set; }
        public decimal discountPrice { get; set; }
        public decimal currentPrice { get; set; }
    }
}
