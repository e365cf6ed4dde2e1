/*
 * Exercises the handheld's quality calls against seeded stock: grade lookup, inspection apply and
 * commit, direct grade scan, finished-goods apply by location, container change and ripeness
 * change. It checks the stock row, the QC order tables, change logs and uploaded photo files. Each
 * test uses its own warehouse prefix, and the Stock helper seeds the rows every test starts from.
 * Photos travel as a JSON array of image strings in data, with a matching array of file names in
 * data_names.
 */
using System.Linq;
using Xunit;

namespace WMSService.Tests
{
    /// <summary>
    /// Quality control: a batch's grade (an item of the same grade group) changed on the handheld, directly
    /// or through an inspection order, with the photos it uploads.
    /// </summary>
    public class QualityTests
    {
        // a 4x4 red PNG
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAQAAAAECAIAAAAmkwkpAAAAEElEQVR4nGP4z8AARwzEcQCukw/x0F8jngAAAABJRU5ErkJggg==";

        // Stock of grade wh+A in location wh-01, batch wh+P; grades wh+A and wh+B form one group.
        static string Stock(string wh)
        {
            // Seeds two items with package 1 in one grade group, plus a single unfrozen ('0')
            // stock row of 10 units with ripeness R1.
            Service.Sql("insert into bd_inventoryinfo(invcode,invname,package,unitcode) values ('" + wh + "A','一等品',1,'箱'),('" + wh + "B','二等品',1,'箱');" +
                "insert into bd_inventorygroup_dy(groupcode,invcode) values ('" + wh + "G','" + wh + "A'),('" + wh + "G','" + wh + "B');" +
                "insert into wh_stock(warehousecode,ownercode,erp_warehouseid,storagecode,invcode,num,tasknum,freezestatus,producenum,ripeness) values ('" + wh + "','" + wh + "O','E','" + wh + "-01','" + wh + "A',10,0,'0','" + wh + "P','R1')");
            // Reads the id of the warehouse's only stock row as text. Because each test uses a
            // different warehouse code, taking [0] picks that row.
            return Service.Sql("select cast(id as varchar) from wh_stock where warehousecode='" + wh + "'")[0];
        }

        static string[] Apply(string wh, string grade, string data)
        {
            // Sends a single file name, a.png, whatever data holds. The tests pass either one
            // image or an empty string.
            return Service.Call("Commit_QCApply", "warehousecode", wh, "producenum", wh + "P", "data", data, "data_names", "[\"a.png\"]",
                "N_invcode", grade, "remark", "r", "zrzx", "Z", "ProCJ", "C", "userID", "qc", "DBNo", "0");
        }

        [Fact]
        public void InspectionOrder_FreezesTheBatchThenChangesItsGrade()
        {
            string id = Stock("W28");
            // Grade choices come from the group of the item's grade, so W28B is listed for W28A.
            Assert.Contains("<string>W28B</string>", Service.Post("/WMSService/WmsImpl.asmx/Get_LevelList_KeyValue", "warehousecode", "W28", "invcode", "W28A", "userID", "qc", "DBNo", "0"));
            // An item with no grade group gets a message instead of a list.
            Assert.Contains("该批次的商品未维护等级分组", Service.Post("/WMSService/WmsImpl.asmx/Get_LevelList_KeyValue", "warehousecode", "W28", "invcode", "NONE", "userID", "qc", "DBNo", "0"));

            // Applying for inspection creates a QC order and freezes the batch's stock, as the
            // next checks show.
            Assert.Equal(new[] { "0", "操作成功" }, Apply("W28", "W28B", "[\"" + Png + "\"]"));

            string qc = Service.Sql("select ordercode from QC_order_h where warehousecode='W28'")[0];
            Assert.Equal("1", Service.Sql("select freezestatus from wh_stock where id=" + id)[0]);
            // the photo is kept under the web root's upload folder and listed under the PDAUpLoadUrl address
            string real = Service.Sql("select FilePath_Real_O from sys_UpLoadFile where ordercode='" + qc + "'")[0];
            Assert.True(System.IO.File.Exists(real), real);
            Assert.EndsWith("/upload/img_o/" + System.IO.Path.GetFileName(real), Service.Sql("select FilePath_O from sys_UpLoadFile where ordercode='" + qc + "'")[0]);
            // A second application for the same batch is refused, even without a photo.
            Assert.Equal(new[] { "1", "已存在该批次的检验申请，不能重复申请" }, Apply("W28", "W28B", ""));

            Assert.Contains("<string>W28B</string>", Service.Post("/WMSService/WmsImpl.asmx/GetQCInfo", "warehouseCode", "W28", "ordercode", qc, "producenum", "W28P", "userID", "qc", "DBNo", "0"));

            // Y_invcode is the current grade and N_invcode the grade to change to.
            string[] r = Service.Call("Commit_QC", "warehousecode", "W28", "ordercode", qc, "producenum", "W28P", "data", "", "data_names", "",
                "Y_invcode", "W28A", "N_invcode", "W28B", "remark", "ok", "userID", "qc", "DBNo", "0");

            Assert.Equal(new[] { "0", "操作成功" }, r);
            // The same stock row now carries the new grade and is unfrozen again.
            Assert.Equal("W28B|0", Service.Sql("select invcode+'|'+freezestatus from wh_stock where id=" + id)[0]);
            // Committing sets the order header status to 1, and the body keeps the new grade.
            Assert.Equal("1|W28B", Service.Sql("select h.status+'|'+b.N_invcode from QC_order_h h, QC_order_b b where h.ordercode=b.ordercode and h.ordercode='" + qc + "'")[0]);
            // The change is logged as two movements in id order: 10 out under the old grade (-10),
            // then 10 in under the new one.
            Assert.Equal(new[] { "-10.0000", "10.0000" }, Service.Sql("select cast(cnum as varchar) from wh_stock_changeinfo where stockid=" + id + " order by id").ToArray());
        }

        [Fact]
        public void QCScan_MergesIntoStockOfTheNewGradeAndRefusesTheSameGrade()
        {
            string id = Stock("Q8Q");
            // Adds stock of grade B: 5 in location -02, and 4 in location -01, the same location
            // and batch as the grade A row.
            Service.Sql("insert into wh_stock(warehousecode,ownercode,erp_warehouseid,storagecode,invcode,num,tasknum,freezestatus,producenum) values ('Q8Q','Q8QO','E','Q8Q-02','Q8QB',5,0,'0','Q8QP')," +
                "('Q8Q','Q8QO','E','Q8Q-01','Q8QB',4,0,'0','Q8QP')");

            // Choosing the grade the stock already has is refused with code 1.
            Assert.Equal(new[] { "1", "当前选择的等级与库存等级相同，不需要修改" }, Service.Call("Commit_QCScan", "warehousecode", "Q8Q", "producenum", "Q8QP", "data", "", "data_names", "",
                "Y_invcode", "Q8QA", "N_invcode", "Q8QA", "remark", "", "zrzx", "Z", "ProCJ", "C", "userID", "qc", "DBNo", "0"));
            string[] r = Service.Call("Commit_QCScan", "warehousecode", "Q8Q", "producenum", "Q8QP", "data", "", "data_names", "",
                "Y_invcode", "Q8QA", "N_invcode", "Q8QB", "remark", "", "zrzx", "Z", "ProCJ", "C", "userID", "qc", "DBNo", "0");

            Assert.Equal(new[] { "0", "操作成功" }, r);
            // The grade A row is removed instead of being relabelled.
            Assert.Empty(Service.Sql("select id from wh_stock where id=" + id));
            // Its 10 units are added to the grade B row in the same location: 4 + 10 = 14 in -01,
            // while -02 stays at 5.
            Assert.Equal(new[] { "Q8Q-01|14.0000", "Q8Q-02|5.0000" }, Service.Sql("select storagecode+'|'+cast(num as varchar) from wh_stock where warehousecode='Q8Q' order by storagecode").ToArray());
            // The scan still leaves a QC order header, with status 1 and billtype 0.
            Assert.Equal("1|0", Service.Sql("select status+'|'+billtype from QC_order_h where warehousecode='Q8Q'")[0]);
        }

        [Fact]
        public void FinishedGoods_ApplyByLocationThenFindTheOrderByBatch()
        {
            string id = Stock("Q8C");
            // The location lookup lists the stock held in Q8C-01.
            Assert.Contains("<string>Q8C-01</string>", Service.Post("/WMSService/WmsImpl.asmx/GetInvInfo_StorageCode", "warehouseCode", "Q8C", "StorageCode", "Q8C-01", "userID", "qc", "DBNo", "0"));
            // The batch lookup within that location returns the item's unit.
            Assert.Contains("<string>箱</string>", Service.Post("/WMSService/WmsImpl.asmx/GetInvInfo_Producenum", "warehouseCode", "Q8C", "StorageCode", "Q8C-01", "Producenum", "Q8CP", "userID", "qc", "DBNo", "0"));

            // The finished-goods application names the location and the stock row id instead of
            // the batch.
            string[] r = Service.Call("Commit_QCApply_CP", "warehousecode", "Q8C", "storagecode", "Q8C-01", "data", "", "data_names", "", "N_invcode", "Q8CB",
                "remark", "", "zrzx", "Z", "ProCJ", "C", "userID", "qc", "StockID", id, "DBNo", "0");

            Assert.Equal(new[] { "0", "操作成功" }, r);
            // With ordercode empty, the order is found by location and batch. It shows the
            // requested grade and the quantity 10.
            string page = Service.Post("/WMSService/WmsImpl.asmx/GetQCInfo_CP", "warehouseCode", "Q8C", "ordercode", "", "storagecode", "Q8C-01", "userID", "qc", "DBNo", "0", "producenum", "Q8CP");
            Assert.Contains("<string>Q8CB</string>", page);
            Assert.Contains("<string>10</string>", page);
            // An empty batch gets a prompt to scan the batch first.
            Assert.Contains("请先扫描批次", Service.Post("/WMSService/WmsImpl.asmx/GetQCInfo_CP", "warehouseCode", "Q8C", "ordercode", "", "storagecode", "Q8C-01", "userID", "qc", "DBNo", "0", "producenum", ""));
        }

        [Fact]
        public void ContainerChange_SavesItsPhotoUnderTheWebRootAndThePalletRuleHandsItBack()
        {
            string id = Stock("Q8K");
            // The RequestService.aspx entry point takes the method name as a parameter and answers
            // with JSON.
            var r = Newtonsoft.Json.Linq.JObject.Parse(Service.Post("/WMSService/HttpRequest/RequestService.aspx", "method", "Commit_ContainerTypeChange", "warehousecode", "Q8K",
                "producenum", "Q8KP", "data", "[\"" + Png + "\"]", "data_names", "[\"k.png\"]", "N_ContainerType", "T2", "N_ContainerCnt", "3", "remark", "r", "userID", "qc", "DBNo", "0"));

            // The message sits under key "1" in the second element of detail.
            Assert.Equal("操作成功", (string)r["detail"][1]["1"]);
            // containercnt is cast to int so that 3 compares as "3".
            Assert.Equal("T2|3", Service.Sql("select containertype+'|'+cast(cast(containercnt as int) as varchar) from wh_stock where id=" + id)[0]);
            // The change log keeps the new container type, count and remark.
            Assert.Equal("T2|3|r", Service.Sql("select N_ContainerType+'|'+N_ContainerCnt+'|'+remark from wh_invinfochangelog where warehousecode='Q8K'")[0]);
            // file[0] is the photo's path on disk and file[1] the address it is served from.
            string[] file = Service.Sql("select FilePath_Real_O from sys_UpLoadFile where warehousecode='Q8K' union all select FilePath_O from sys_UpLoadFile where warehousecode='Q8K'").ToArray();
            Assert.Contains("/src/upload/img_o/", file[0]);
            // Downloading the served address returns as many bytes as the saved file holds.
            Assert.Equal(new System.IO.FileInfo(file[0]).Length, new System.Net.WebClient().DownloadData(file[1]).Length);

            // Seeds a Ti/Hi palletizing rule for the item, plus an upload row keyed by the item
            // code that points at the file saved above.
            Service.Sql("insert into bd_inventoryinfo_zp(warehousecode,invcode,Ti,Hi) values ('Q8K','Q8KA',6,4);" +
                "insert into sys_UpLoadFile(warehousecode,ordercode,FilePath_Real_O,FileName_New) values ('Q8K','Q8KA','" + file[0] + "','mp.png')");
            var pictures = Newtonsoft.Json.Linq.JObject.Parse(Service.Post("/WMSService/HttpRequest/RequestService.aspx", "method", "DownPicture_MP", "warehouseCode", "Q8K",
                "IDs", "", "invcode", "Q8KA", "userID", "qc", "DBNo", "0"));
            // The answer ends with the "@$@" separator followed by the stored file name.
            Assert.EndsWith("@$@mp.png", (string)pictures["detail"][1]["1"]);
        }

        [Fact]
        public void Ripeness_IsLoggedAndChanged()
        {
            string id = Stock("Q8R");
            // Changes the batch's ripeness from R1 to R2 and uploads one photo.
            string[] r = Service.Call("Commit_ripeness", "warehousecode", "Q8R", "producenum", "Q8RP", "data", "[\"" + Png + "\"]", "data_names", "[\"b.png\"]", "N_ripeness", "R2", "userID", "qc", "DBNo", "0");

            Assert.Equal(new[] { "0", "操作成功" }, r);
            Assert.Equal("R2", Service.Sql("select ripeness from wh_stock where id=" + id)[0]);
            // The log row records both the old and the new ripeness.
            string log = Service.Sql("select cast(id as varchar) from wh_invinfochangelog where warehousecode='Q8R' and Y_ripeness='R1' and N_ripeness='R2'")[0];
            // The uploaded photo is filed under the id of that log row.
            Assert.Equal(log, Service.Sql("select ordercode from sys_UpLoadFile where warehousecode='Q8R'")[0]);
            // Asking for the ripeness the stock already has is refused with code 1.
            Assert.Equal(new[] { "1", "当前选择的成熟度与库存成熟度相同，不需要修改" }, Service.Call("Commit_ripeness", "warehousecode", "Q8R", "producenum", "Q8RP", "data", "", "data_names", "", "N_ripeness", "R2", "userID", "qc", "DBNo", "0"));
        }
    }
}
