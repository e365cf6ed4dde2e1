// Shared helpers example (scripts/example.sh helpers): Session, StringExtension, DictionaryExtension,
// ClsStatus, Info and an h5 response.
using System;
using System.Collections.Generic;
using WMSService;
using WmsTools.OrderStatus;

class Example
{
    static void Main()
    {
        // A Session is created only to store an attribute, and a second instance reads it back on
        // the next lines. The printout shows whether attributes are visible across instances.
        new Session().setAttribute("warehouseCode", "01");
        var session = new Session();
        Console.WriteLine("Session warehouseCode = " + session.getAttribute("warehouseCode") + ", date = " + session.getAttribute("date"));
        Console.WriteLine("GetInFormat: " + "01,0'2".GetInFormat());
        // Row 0 holds '0' and null, in the form of a query status row, and the data rows follow.
        // The argument passed is 0.
        Console.WriteLine("GetDataList: " + new string[,] { { "0", null }, { "A1", "1" }, { "A2", "2" } }.GetDataList(0));
        Console.WriteLine("GetValue: " + new Dictionary<string, string> { { "invCode", "I01" } }.GetValue("invCode"));
        Console.WriteLine("PickStatus.occupy = " + ClsStatus.PickStatus.occupy + ", ReceiptStatus.receiptHz = " + ClsStatus.ReceiptStatus.receiptHz);
        var info = new Info { AlertNo = "1", AlertInfo = "no stock" };
        Console.WriteLine("Info: " + info.AlertNo + " " + info.AlertInfo);
        // One data row is held as a dictionary, then serialized with Json.NET to print the
        // response's JSON shape.
        var reply = new WMSService.h5.ResponseData { Code = 0, Count = 1, Data = new List<Dictionary<string, string>> { new Dictionary<string, string> { { "invcode", "I01" } } } };
        Console.WriteLine("h5: " + Newtonsoft.Json.JsonConvert.SerializeObject(reply));
    }
}
