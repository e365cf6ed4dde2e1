namespace WMSQueryTemplet { public class Sys_QueryAdd : Sys_Query_Templet { public string ColName, ColRemark; } public class Sys_QueryAdd_Detail : Sys_Query_Templet { public string ColName, ColRemark;} public class Sys_QueryDe_Button : Sys_Query_Templet {public string ButtonParm;} public class Sys_QueryDe_PrintInfo : Sys_Query_Templet {} public class Sys_QueryDe_DelCheck : Sys_Query_Templet {public string CheckSQL;} }
namespace WMSService.HZ.出库.RF { public class PickFunction {} }
namespace RF.ReceiptStorage { public class StockFunction {} }
namespace WMSService { public class KeyValueItem { public string Key, Value, Tag; } }
