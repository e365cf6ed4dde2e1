/*
 * Parses handheld scan codes by the layout rules stored in sm_inventory_analysis, scans them into
 * a box and confirms the box. It also covers the refusals for repeated, foreign, short and unknown
 * codes. The static constructor seeds the layout rules once for the class, and each test registers
 * its own item and codes in wh_pool_uniquecode before scanning.
 */
using System.Linq;
using Xunit;

namespace WMSService.Tests
{
    /// <summary>
    /// Box and unique-code scanning. A code is type (1) + item (6) + production date (8) + serial (4) + line (2).
    /// </summary>
    public class ScanningTests
    {
        static ScanningTests()
        {
            // Each row gives a field's start offset and length, for example type at 0 for 1
            // character, item at 1 for 6, and date at 7 for 8.
            Service.Sql("insert into sm_inventory_analysis(typecode,startbit,endbit) values ('5',21,0),('3',0,1),('0',1,6),('1',7,8),('2',15,4),('4',19,2)");
        }

        static string Code(string type, string item, string serial)
        {
            // An item code of 6 characters yields a 21-character code: 1 + 6 + 8 + 4 + 2.
            string sn = type + item + "20260301" + serial + "L1";
            // The code is registered in the pool so that parsing can find it.
            Service.Sql("insert into wh_pool_uniquecode(uniquecode,ordertype,invcode,producedate,isline) values ('" + sn + "','" + type + "','" + item + "','2026-03-01','L1')");
            return sn;
        }

        static void Item(string item)
        {
            // Marks the item as unique-code controlled in W19 and gives it a barcode equal to its
            // code.
            Service.Sql("insert into bd_inventoryinfo(invcode,invname,unitcode,package) values ('" + item + "','Goods','PCS',1);"
                + "insert into bd_inventory_property(warehousecode,invcode,ctrstatus,isuniquecode) values ('W19','" + item + "','0','Y');"
                + "insert into bd_barcodeinfo(invcode,barcode) values ('" + item + "','" + item + "')");
        }

        [Fact]
        public void PackScannedCodesIntoABox()
        {
            Item("INV19A");
            string a = Code("6", "INV19A", "0001"), b = Code("6", "INV19A", "0002"), box = Code("9", "INV19A", "0001");
            // Parsing returns status, type, item, date text, serial and the date with dashes.
            Assert.Equal(new[] { "0", "6", "INV19A", "20260301", "0001", "2026-03-01" },
                Service.Call("PrasUniqueCode", "warehouseCode", "W19", "SN", a, "dostatus", "InBox", "scanman", "u19", "DBNo", "0", "Language", "zh_cn"));
            Assert.Equal(new[] { "0", "1" }, Service.Call("InBox_ScanSN", "warehousecode", "W19", "invcode", "INV19A", "InvSN", a, "doman", "u19", "DBNo", "0"));
            // Each scan answers the running count of codes in the box: 1, then 2.
            Assert.Equal(new[] { "0", "2" }, Service.Call("InBox_ScanSN", "warehousecode", "W19", "invcode", "INV19A", "InvSN", b, "doman", "u19", "DBNo", "0"));

            Assert.Equal(new[] { "0", "装箱完成" }, Service.Call("InBox_Confirm", "invcode", "INV19A", "BoxSN", box, "doman", "u19", "DBNo", "0"));
            // Confirming ties both scanned codes to the box, giving two rows with status 1.
            Assert.Equal(new[] { box, box }, Service.Sql("select boxsn from wh_inbox where invcode='INV19A' and status='1'").ToArray());
            // A box code that is already used is refused.
            Assert.Equal(new[] { "1", "该箱号已被使用，请更换箱号。" }, Service.Call("InBox_CheckScan", "Sntype", "9", "SNNo", box, "doman", "u19", "DBNo", "0"));
        }

        [Fact]
        public void ACodeScannedTwiceOrOfTheWrongShapeIsRefused()
        {
            Item("INV19B");
            string a = Code("6", "INV19B", "0001");
            Assert.Equal("0", Service.Call("InBox_ScanSN", "warehousecode", "W19", "invcode", "INV19B", "InvSN", a, "doman", "u19b", "DBNo", "0")[0]);
            string[] parse = { "warehouseCode", "W19", "SN", a, "dostatus", "InBox", "scanman", "u19b", "DBNo", "0", "Language", "zh_cn" };
            // The same user parsing a code already scanned gets "A" rather than an error code.
            Assert.Equal(new[] { "A", "重复扫描" }, Service.Call("PrasUniqueCode", parse).Take(2));
            // parse[7] is the scanman value, so the next call comes from another user.
            parse[7] = "u19c";
            Assert.Equal(new[] { "1", "该唯一码正被其他人扫描" }, Service.Call("PrasUniqueCode", parse).Take(2));

            // Twenty characters is one short of the layout, so parsing refuses with -1.
            parse[3] = a.Substring(0, 20);
            Assert.Equal(new[] { "-1", "唯一码长度不符合解析规则" }, Service.Call("PrasUniqueCode", parse).Take(2));
            // This code has the right shape, but serial 9999 was never registered in the pool.
            parse[3] = "6INV19B202603019999L1";
            Assert.Equal(new[] { "1", "唯一码6INV19B202603019999L1不存在" }, Service.Call("PrasUniqueCode", parse).Take(2));
        }
    }
}
