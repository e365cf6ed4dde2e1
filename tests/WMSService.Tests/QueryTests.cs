/*
 * Calls the login check and the stock, item, kit and export queries through the running service
 * against rows seeded in the test. Answers come back either as two strings from Service.Call or as
 * XML rows read by Rows. In the XML form, the first row carries the status and message, and any
 * later rows carry data.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace WMSService.Tests
{
    /// <summary>
    /// The login/registration check and the stock and master-data queries, through the running service.
    /// </summary>
    public class QueryTests
    {
        /// <summary>
        /// Posts form fields to the asmx method. Each child element of the XML root becomes one
        /// row, and each grandchild's text becomes one field.
        /// </summary>
        static string[][] Rows(string method, params string[] fields)
        {
            string xml = Service.Post("/WMSService/WmsImpl.asmx/" + method, fields);
            return XElement.Parse(xml).Elements().Select(r => r.Elements().Select(e => e.Value).ToArray()).ToArray();
        }

        [Fact]
        public void CheckLoginAnswersUnknownTypesAndMarksUnregisteredOnes()
        {
            // With no system types at all, the check answers code 1.
            Service.Sql("delete from sys_sysinfo_type");
            string[] none = Service.Call("checkLogin_R_N", "warehouseCode", "W04", "operatorCode", "u04", "DBNo", "0");
            Assert.Equal(new[] { "1", "类型不存在" }, none.Take(2));

            // J04A has a SysValue that is not a key, and J04B has none at all.
            Service.Sql("insert into sys_sysinfo_type(SysType,SysValue) values('J04A','not-a-key'); insert into sys_sysinfo_type(SysType) values('J04B')");
            string[] r = Service.Call("checkLogin_R_N", "warehouseCode", "W04", "operatorCode", "u04", "DBNo", "0");
            Assert.Equal("0", r[0]);
            // Both types are reported as "Y" in the JSON the check returns.
            Assert.Contains("\"J04A\":\"Y\"", r[1]);
            Assert.Contains("\"J04B\":\"Y\"", r[1]);
        }

        [Fact]
        public void StockAndMasterDataQueriesReturnWhatTheRowsHold()
        {
            Service.Sql("insert into bd_unitinfo(unitcode,unitname) values('U04',N'箱');"
                + "insert into BD_TOOLINFO(toolcode,toolname) values('T04',N'托盘04');"
                + "insert into bd_erpstoreinfo(erp_corp,erp_warehouseid,erp_warehousename) values('O04','E04',N'原料仓04');"
                + "insert into bd_storageinfo(warehousecode,storagecode,freezestatus) values('W04','S04','0');"
                + "insert into bd_inventoryinfo(invcode,invname,invspec,unitcode,package,zpnum) values('I04',N'面粉04','25kg','U04',4,40),('F04',N'套装04',null,null,null,null),('C04A',N'子件A',null,null,null,null),('C04B',N'子件B',null,null,null,null);"
                + "insert into BD_INVENTORY_PROPERTY(warehousecode,invcode,isreceiptrate,receiptrate,isgreenhouse) values('W04','I04','Y',1.5,'Y');"
                + "insert into wh_stock(warehousecode,ownercode,areacode,storagecode,palletcode,invcode,producedate,expirydate,producenum,num,tasknum,Containertype,containercnt,erp_warehouseid,freezestatus)"
                + " values('W04','O04','A04','S04','P04','I04','2026-01-01','2027-01-01','B04',10,2,'T04',3,'E04','0');"
                + "insert into bd_bom(BomCode,Invcode_f,ownercode) values('BOM04','F04','O04');"
                + "insert into bd_BomChild(BomCode,Invcode_c,Num) values('BOM04','C04A',2),('BOM04','C04B',1);"
                + "insert into wh_receipt(warehousecode,mergecode,invcode,num,status,BomCode_receipt) values('W04','M04','C04A',4,'0','BOM04'),('W04','M04','C04B',3,'0','BOM04'),('W04','M04','C04B',9,'1','BOM04')");

            string[][] stock = Rows("GetStockInfo_Producenum", "warehouseCode", "W04", "producenum", "B04", "userID", "u04", "DBNo", "0");
            Assert.Equal("0", stock[0][0]);
            // The stock quantity here is the full 10, not reduced by the tasknum of 2. The tool
            // and ERP warehouse codes come back as their names.
            Assert.Equal(new[] { "B04", "面粉04", "10", "托盘04", "3", "原料仓04", "0", "0", "Y", "O04" }, stock[1]);
            string[][] none = Rows("GetStockInfo_Producenum", "warehouseCode", "W04", "producenum", "NOPE", "userID", "u04", "DBNo", "0");
            Assert.Equal(new[] { "1", "该批次没有可用库存" }, none[0].Take(2));

            string[][] ky = Rows("GetKyNum_erpwarehouseid", "warehouseCode", "W04", "storageCode", "S04", "invCode", "I04", "produceDate", "2026-01-01",
                "expiryDate", "2027-01-01", "produceNum", "B04", "erp_warehouseid", "E04", "DBNo", "0");
            // The available quantity is num minus tasknum, 10 - 2 = 8, followed by the task
            // quantity 2.
            Assert.Equal(new[] { "8", "2" }, ky[1]);

            string[] inv = Service.Call("GetInvInfo_KSHF", "warehouseCode", "W04", "invCode", "I04", "DBNo", "0");
            Assert.Equal("0", inv[0]);
            // receiptrate is a number in the JSON, while the flag fields are strings.
            Assert.Contains("\"invname\":\"面粉04\",\"unitcode\":\"U04\",\"invspec\":\"25kg\",\"isreceiptrate\":\"Y\",\"receiptrate\":1.5", inv[1]);
            // isUniqueCode comes back as N and InvType as 0, although the seeded rows set neither.
            Assert.Contains("\"unitname\":\"箱\",\"isUniqueCode\":\"N\",\"InvType\":\"0\",\"zpnum\":40", inv[1]);
            Assert.Equal(new[] { "1", "商品没有商品主档或未维护物流属性" },
                Service.Call("GetInvInfo_KSHF", "warehouseCode", "W04", "invCode", "NOPE", "DBNo", "0"));

            string[] zt = Service.Call("GetZTinfo", "warehousecode", "W04", "userID", "u04", "mergecode", "M04", "DBNo", "0");
            Assert.Equal("0", zt[0]);
            // Only the status '0' receipts of merge M04 count: C04A with 4 and C04B with 3. The
            // status '1' row of 9 is left out, and the title is the BOM parent item's name.
            Assert.Contains("{\"lbl1\":\"C04A\",\"txt1\":\"子件A\",\"num1\":4.0,\"title\":\"套装04\",\"lbl2\":\"C04B\",\"txt2\":\"子件B\",\"num2\":3.0}", zt[1]);

            // Exporting location S04 for count order PD04 copies the stock row into
            // WH_STOCK_CHECKVOUCH.
            Assert.Equal("0", Service.Call("importStock", "warehouseCode", "W04", "orderCode", "PD04", "storageCode", "S04", "operatorCode", "u04", "DBNo", "0")[0]);
            // The row keeps quantity 10, the operator, status 0, the literal barcode text barCode
            // and the pallet code.
            Assert.Equal(new[] { "I04|B04|10.0000|u04|0|barCode|P04" }, Service.Sql("select INVCODE+'|'+producenum+'|'+convert(varchar(20),num)+'|'+doman+'|'+status+'|'+BARCODE+'|'+palletcode"
                + " from WH_STOCK_CHECKVOUCH where ordercode='PD04'"));

            // An unbracketed alias works as well as the bracketed one.
            Assert.Equal(new[] { "0", "QUI=" }, Service.Call("QueryDataList_Byte", "sqltxt", "select convert(varbinary(max), 'AB') as Files", "DBNo", "0"));
            // Two result columns with the same name are refused with code -1.
            Assert.Equal(new[] { "-1", "字段:a多次出现,请检查" }, Service.Call("QueryDataList_Byte", "sqltxt", "select 1 as a, 2 as a", "DBNo", "0"));
        }

        [Fact]
        public void StockByBatchRefusesFrozenStockFrozenStorageAndNonRawGoods()
        {
            // Seeds three batches, each breaking one rule. FZ has frozen stock, FS sits in the
            // frozen location S2, and NR's item has isgreenhouse 'N'.
            Service.Sql("insert into bd_storageinfo(warehousecode,storagecode,freezestatus) values('W04F','S1','0'),('W04F','S2','1');"
                + "insert into BD_INVENTORY_PROPERTY(warehousecode,invcode,isgreenhouse) values('W04F','IR','Y'),('W04F','IN','N');"
                + "insert into wh_stock(warehousecode,storagecode,invcode,producenum,num,freezestatus) values"
                + "('W04F','S1','IR','FZ',1,'1'),('W04F','S2','IR','FS',1,'0'),('W04F','S1','IN','NR',1,'0')");
            // Returns only the status and message of the first XML row for a batch.
            string[] Msg(string batch) => Rows("GetStockInfo_Producenum", "warehouseCode", "W04F", "producenum", batch, "userID", "u04", "DBNo", "0")[0].Take(2).ToArray();
            Assert.Equal(new[] { "1", "该批次已被冻结，不能领用" }, Msg("FZ"));
            Assert.Equal(new[] { "1", "该批次所在库位已被冻结，不能领用" }, Msg("FS"));
            Assert.Equal(new[] { "1", "该批次不是原料，无法领用" }, Msg("NR"));
        }
    }
}
