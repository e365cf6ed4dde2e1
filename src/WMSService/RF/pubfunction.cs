/*
 * Turns an entered code into an inventory code: it first looks for an exact inventory match and,
 * only when that query's first cell is "1", searches the barcode table instead. The owner variant
 * filters both queries by owner and joins barcodes to inventory rows.
 */
using System;
using System.Linq;
using System.Web;
namespace WMSService.RF
{
    public class PubFunction
    {
        /// <summary>
        /// 通过条形码取商品编码
        /// </summary>
        public string[,] GetInvcodeByBarcode(string invCode, string sqlWhere, string DBNo)
        {
            //如果是商品编码直接返回值
            string sql = "select invcode from BD_INVENTORYINFO where invcode = '" + SqlText(invCode) + "'";
            string[,] strReturn = api._QueryData(sql, DBNo);
            // Any first cell other than "1" returns the inventory result; "1" falls through to the
            // barcode query.
            if (strReturn[0, 0] != "1")
            {
                return strReturn;
            }

            //通过条形码取货品
            //条码表取
            sql = "select invcode from bd_barcodeinfo Where barcode = '" + SqlText(invCode) + "' " + sqlWhere;
            strReturn = api._QueryData(sql, DBNo);
            
            return strReturn;
        }

        public string[,] GetInvcodeByBarcode_owner(string invCode, string sqlWhere,  string ownercode,string DBNo)
        {
            //如果是商品编码直接返回值
            string sql = "select invcode from BD_INVENTORYINFO where invcode = '" + SqlText(invCode) + "' and ownercode ='" + SqlText(ownercode) + "'";
            string[,] strReturn = api._QueryData(sql, DBNo);
            if (strReturn[0, 0] != "1")
            {
                return strReturn;
            }

            //通过条形码取货品
            //条码表取
            sql = "select bd_inventoryinfo.invcode from bd_barcodeinfo ,bd_inventoryinfo  Where bd_barcodeinfo.invcode =bd_inventoryinfo.invcode and  barcode = '" + SqlText(invCode) + "' and bd_inventoryinfo.ownercode ='" + SqlText(ownercode) + "'" + sqlWhere;
            strReturn = api._QueryData(sql, DBNo);

            return strReturn;
        }

        private static string SqlText(string value)
        {
            // Doubling quotes keeps the value inside its literal: O'Brien becomes O''Brien.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Each instance holds its own WmsImpl, shared by both lookups.
        /// </summary>
        private WmsImpl api = new WmsImpl();
    }
}
