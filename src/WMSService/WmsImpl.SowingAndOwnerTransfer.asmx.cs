/*
 * Exposes RF handheld operations as ASMX web methods, most of which build a new ExTaskFunction,
 * StockFunction or ReceiptFunction per call and hand back its string array unchanged. Results
 * follow a two-slot convention: slot 0 is a status code where "0" means success, and slot 1 is a
 * message or value. Queries through _QueryData return a grid whose row 0 holds the status ("0"
 * rows found, "1" none, otherwise error text in column 1) and whose later rows hold data. The
 * timing-summary methods read enabled Sys_HzConfig rows, invoke each named WmsImpl method by
 * reflection, collect the SQL this produces and run it in one ExecSQLS batch.
 */
using Newtonsoft.Json;
using RF.ReceiptStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.Services;
using WMSService.HZ;
using WMSService.RF;

namespace WMSService
{
    /// <summary>
    /// WmsImpl 的摘要说明
    /// </summary>
    public partial class WmsImpl : System.Web.Services.WebService
    {
        #region RF-备注:【BZ】-表示该方法来源于原WMSService

        /// <summary>
        /// 检测拣货单的容器状态 BZ
        /// </summary>
        [WebMethod]
        public string[] CheckPickPalletcodeStatus_BZ(string warehouseCode, string groupNo, string palletCode, string id, string DBNo)
        {
            // A new ExTaskFunction is built for every request, so this class carries nothing from
            // one call into the next; the array it returns is passed back as is.
            ExTaskFunction ocl_EntityFunction = new ExTaskFunction();
            string[] a = ocl_EntityFunction.CheckPickPalletcodeStatus_BZ(warehouseCode, groupNo, palletCode, id, DBNo);
            return a;
        }

        /// <summary>
        /// 检测拣货单容器在拣货单组中是否存在 RF-BZ
        /// </summary>
        [WebMethod]
        public string[] GetInvcodeByBarCode_BZ(string warehouseCode, string pickCode, string barcode, string DBNo)
        {
            ExTaskFunction ocl_EntityFunction = new ExTaskFunction();
            string[] a = ocl_EntityFunction.GetInvcodeByBarCode_BZ(warehouseCode, pickCode, barcode, DBNo);
            return a;
        }

        /// <summary>
        /// RF 确认任务 BZ
        /// </summary>
        [WebMethod]
        public string[] ConfirmTask_BZ(string warehouseCode, string groupNo, string DBNo)
        {
            ExTaskFunction ocl_EntityFunction = new ExTaskFunction();
            string[] a = ocl_EntityFunction.ConfirmTask_BZ(warehouseCode, groupNo, DBNo);
            return a;
        }

        /// <summary>
        /// 获取RF任务列表,根据user_id  BZ
        /// </summary>
        [WebMethod]
        public string[] GetUnConfirmTask_BZ_BZ(string warehouseCode, string operatorCode, string DBNo)
        {
            ExTaskFunction ocl_StockFunction = new ExTaskFunction();
            string[] a = ocl_StockFunction.GetUnConfirmTask_BZ_BZ(warehouseCode, operatorCode, DBNo);
            return a;
        }

        [WebMethod]
        public string[][] GetOccupyTask_BZ_BZ(string warehouseCode, string palletCode, string operatorCode, string DBNo)
        {
            ExTaskFunction ocl_StockFunction = new ExTaskFunction();
            // The flat string[] from GetOccupyTask_BZ_BZ is reshaped by StringArrayToArray into
            // the jagged string[][] that this web method declares as its return type.
            return StringArrayToArray(ocl_StockFunction.GetOccupyTask_BZ_BZ(warehouseCode, palletCode, operatorCode, DBNo));
        }

        [WebMethod]
        public string[][] GetExNewTask_BZ_BZ(string warehouseCode, string palletCode, string operatorCode, string DBNo)
        {
            ExTaskFunction ocl_StockFunction = new ExTaskFunction();
            // Same reshaping as GetOccupyTask_BZ_BZ, applied to the new-task query for the pallet
            // and operator.
            return StringArrayToArray(ocl_StockFunction.GetExNewTask_BZ_BZ(warehouseCode, palletCode, operatorCode, DBNo));
        }

        [WebMethod]
        public string[] OccupyTask_BZ_BZ(string warehouseCode, string pickCode, string palletCode, string operatorCode, string DBNo)
        {
            ExTaskFunction ocl_StockFunction = new ExTaskFunction();
            // The occupy, check and insert calls share the warehouse, pick code and operator
            // arguments; no ordering between them is checked at this layer.
            return ocl_StockFunction.OccupyTask_BZ_BZ(warehouseCode, pickCode, palletCode, operatorCode, DBNo);
        }

        [WebMethod]
        public string[] Check_WH_PICK_BZ_BZ(string warehouseCode, string pickCode, string operatorCode, string DBNo)
        {
            ExTaskFunction ocl_StockFunction = new ExTaskFunction();
            return ocl_StockFunction.Check_WH_PICK_BZ_BZ(warehouseCode, pickCode, operatorCode, DBNo);
        }

        [WebMethod]
        public string[] Insert_WH_PICK_OCCUPY_BZ_BZ(string warehouseCode, string pickCode, string palletCode, string operatorCode, string DBNo)
        {
            ExTaskFunction ocl_StockFunction = new ExTaskFunction();
            return ocl_StockFunction.Insert_WH_PICK_OCCUPY_BZ_BZ(warehouseCode, pickCode, palletCode, operatorCode, DBNo);
        }

        [WebMethod]
        public string[] GetInvcodeTaskInfo_BZ(string warehouseCode, string pickCode, string barcode, string DBNo)
        {
            ExTaskFunction ocl_StockFunction = new ExTaskFunction();
            return ocl_StockFunction.GetInvcodeTaskInfo_BZ(warehouseCode, pickCode, barcode, DBNo);
        }

        [WebMethod]
        public string[] ConfirmBZ_BZ(string warehouseCode, string pickCode, string invCode, string id, string palletCode, decimal num, string operatorCode, string DBNo)
        {
            // num is received as a decimal and handed over unconverted, unlike the string
            // quantities that checkNewStorageCode takes below.
            ExTaskFunction ocl_StockFunction = new ExTaskFunction();
            return ocl_StockFunction.ConfirmBZ_BZ(warehouseCode, pickCode, invCode, id, palletCode, num, operatorCode, DBNo);
        }

        [WebMethod]
        public string[] ConfirmTask_BZ_BZ(string warehouseCode, string pickCode, bool IsCY, string DBNo)
        {
            // IsCY is a bool here, whereas ConfirmTransOwnerTaskOne below takes its IsCy flag as a
            // string, so clients must send the two in different forms.
            ExTaskFunction ocl_StockFunction = new ExTaskFunction();
            return ocl_StockFunction.ConfirmTask_BZ_BZ(warehouseCode, pickCode, IsCY, DBNo);
        }


        /// <summary>
        /// 检测订单是否存在，并且检测用户是否改订单
        /// </summary>
        [WebMethod]
        public string[] checkStatus(string warehouseCode, string orderCode, string operatorCode, string DBNo)
        {
            ExTaskFunction ocl_Entityfunction = new ExTaskFunction();
            return ocl_Entityfunction.checkStatus(warehouseCode, orderCode, operatorCode, DBNo);
        }




        /// <summary>
        /// 根据条码获取库存容器信息 //CY统一容器
        /// </summary>
        /// <param name="warehouseCode">仓库号</param>
        /// <param name="barcode">条码</param>
        /// <param name="orderCode">单号</param>
        /// <param name="DBNo">数据库链接</param>
        [WebMethod]
        public string[] getCYInStockInvcodeInfo(string warehouseCode, string barcode,string orderCode ,string DBNo)
        {
            ExTaskFunction ocl_Entityfunction = new ExTaskFunction();
                // The order code narrows the barcode lookup; this method and GetCYInStockInvInfo
                // below take identical arguments but call different ExTaskFunction members.
                return ocl_Entityfunction.getCYInStockInvcodeInfo(warehouseCode, barcode, orderCode, DBNo);
        }




        /// <summary>
        /// 根据条码获取库存容器信息
        /// </summary>
        /// <param name="warehouseCode">仓库号</param>
        /// <param name="barcode">条码</param>
        /// <param name="orderCode">单号</param>
        /// <param name="DBNo">数据库链接</param>
        [WebMethod]
        public string[] GetCYInStockInvInfo(string warehouseCode, string barcode, string orderCode, string DBNo)
        {
            ExTaskFunction ocl_Entityfunction = new ExTaskFunction();
            return ocl_Entityfunction.GetCYInStockInvInfo(warehouseCode,  barcode,orderCode, DBNo);
        }

        /// <summary>
        /// 确认上架
        /// </summary>
        [WebMethod]
        public string[] commitCYInstock(string warehouseCode, string erp_Corp, string erp_warehouseId, string oldStorageCode, string newStorageCode, string palletCode, string invCode, string package, decimal orderNum, decimal num, string produceDate, string produceNum, string expiryDate, string receiptType, string id, string operatorCode, string DBNo, string Language, string producenum_in, string producenum_Pro, string producenum_supplier)
        {
            ExTaskFunction ocl_Entityfunction = new ExTaskFunction();
            // Twenty-one arguments are forwarded by position, so adding or reordering a parameter
            // here must be matched in ExTaskFunction.commitCYInstock.
            return ocl_Entityfunction.commitCYInstock(warehouseCode, erp_Corp, erp_warehouseId, oldStorageCode, newStorageCode, palletCode, invCode, package, orderNum, num, produceDate, produceNum, expiryDate, receiptType, id, operatorCode, DBNo, Language, producenum_in, producenum_Pro, producenum_supplier);
        }

        #endregion

        #region RF【转货主方法】

        [WebMethod]
        public string[] CheckOrder(string warehouseCode, string orderCode, string DBNo)
        {
            // The global:: prefix is required because, inside namespace WMSService, the name RF
            // would first bind to the imported WMSService.RF; global:: forces RF.ReceiptStorage to
            // resolve from the root namespace.
            global::RF.ReceiptStorage.StockFunction ocl_StockFunction = new global::RF.ReceiptStorage.StockFunction();
            return ocl_StockFunction.checkOrder(warehouseCode, orderCode, DBNo);
        }

        [WebMethod]
        public string[] GetTransOwnerInvcodeInfoByBarcode(string warehouseCode, string orderCode, string barCode, string storageCode, string produceDate, string expiryDate, string produceNum, string producenum_in, string producenum_pro, string producenum_supplier, string bproducedate, string eproducedate, string DBNo)
        {
            global::RF.ReceiptStorage.StockFunction ocl_StockFunction = new global::RF.ReceiptStorage.StockFunction();
            // The bproducedate and eproducedate pair travels alongside the single produceDate;
            // this layer applies no filtering of its own.
            return ocl_StockFunction.GetTransOwnerInvcodeInfoByBarcode(warehouseCode, orderCode, barCode, storageCode, produceDate, expiryDate, produceNum, producenum_in, producenum_pro, producenum_supplier, bproducedate, eproducedate, DBNo);
        }

        [WebMethod]
        public string[] GetTransOwnerTaskInfo(string warehouseCode, string orderCode, string barCode, string DBNo)
        {
            global::RF.ReceiptStorage.StockFunction ocl_StockFunction = new global::RF.ReceiptStorage.StockFunction();
            return ocl_StockFunction.GetTransOwnerTaskInfo(warehouseCode, orderCode, barCode, DBNo);
        }

        [WebMethod]
        public string[] GetTransOwnerTaskInfo_New(string warehouseCode, string orderCode, string barCode, string id, string DBNo)
        {
            global::RF.ReceiptStorage.StockFunction ocl_StockFunction = new global::RF.ReceiptStorage.StockFunction();
            // Differs from GetTransOwnerTaskInfo only by forwarding the extra id argument to its
            // StockFunction counterpart.
            return ocl_StockFunction.GetTransOwnerTaskInfo_New(warehouseCode, orderCode, barCode, id, DBNo);
        }

        [WebMethod]
        public string[] ConfirmTransOwnerOne(string warehouseCode, string orderCode, string StorageCode, string ypalletcode, string NewStorageCode, string npalletcode, string invCode, string qualitydaynum, string produceDate, string expiryDate, string produceNum, decimal ordernum, decimal num, string erp_corp, string erp_corp_in, string erp_warehouseid, string erp_warehouseid_in, string id, string operatorCode, string DBNo, string Language, string producenum_in, string producenum_Pro, string producenum_supplier, string StockID)
        {
            global::RF.ReceiptStorage.StockFunction ocl_StockFunction = new global::RF.ReceiptStorage.StockFunction();
            // StorageCode with ypalletcode, and NewStorageCode with npalletcode, are sent together
            // with both erp_corp/erp_corp_in and erp_warehouseid/erp_warehouseid_in pairs, and
            // StockID comes last; all 25 arguments are positional.
            return ocl_StockFunction.ConfirmTransOwnerOne(warehouseCode, orderCode, StorageCode, ypalletcode, NewStorageCode, npalletcode, invCode, qualitydaynum, produceDate, expiryDate, produceNum, ordernum, num, erp_corp, erp_corp_in, erp_warehouseid, erp_warehouseid_in, id, operatorCode, DBNo, Language, producenum_in, producenum_Pro, producenum_supplier, StockID);
        }

        [WebMethod]
        public string[] checkStorageCode(string warehouseCode, string storageCode, string orderCode, string invCode, string produceDate, string expiryDate, string produceNum, string producenum_in, string producenum_pro, string producenum_supplier, string bproducedate, string eproducedate, string id, string DBNo)
        {
            global::RF.ReceiptStorage.StockFunction ocl_StockFunction = new global::RF.ReceiptStorage.StockFunction();
            return ocl_StockFunction.checkStorageCode(warehouseCode, storageCode, orderCode, invCode, produceDate, expiryDate, produceNum, producenum_in, producenum_pro, producenum_supplier, bproducedate, eproducedate, id, DBNo);
        }

        [WebMethod]
        public string[] checkNewStorageCode(string warehouseCode, string erp_Corp, string erp_warehouseId, string palletCode, string oldStorageCode, string storageCode, string orderCode, string invCode, string orderNum, string num, string produceNum, string expiryDate, string producedate, string producenum_in, string producenum_pro, string producenum_supplier, string id, string DBNo, string Language)
        {
            global::RF.ReceiptStorage.StockFunction ocl_StockFunction = new global::RF.ReceiptStorage.StockFunction();
            // orderNum and num arrive as strings here, while commitCYInstock takes decimals; this
            // method passes the text through without parsing it.
            return ocl_StockFunction.checkNewStorageCode(warehouseCode, erp_Corp, erp_warehouseId, palletCode, oldStorageCode, storageCode, orderCode, invCode, orderNum, num, produceNum, expiryDate, producedate, producenum_in, producenum_pro, producenum_supplier, id, DBNo, Language);
        }

        [WebMethod]
        public string[] CheckTask_TransOwner(string warehouseCode, string orderCode, string operatorCode, string DBNo)
        {
            global::RF.ReceiptStorage.StockFunction ocl_StockFunction = new global::RF.ReceiptStorage.StockFunction();
            return ocl_StockFunction.CheckTask_TransOwner(warehouseCode, orderCode, operatorCode, DBNo);
        }

        [WebMethod]
        public string[] ConfirmTransOwnerTaskOne(string warehouseCode, string orderCode, string operatorCode, string IsCy, string DBNo)
        {
            global::RF.ReceiptStorage.StockFunction ocl_StockFunction = new global::RF.ReceiptStorage.StockFunction();
            // IsCy is forwarded as a string; how its value is read is left to StockFunction.
            return ocl_StockFunction.ConfirmTransOwnerTaskOne(warehouseCode, orderCode, operatorCode, IsCy, DBNo);
        }

        [WebMethod]
        public string[] DeleteTransOwner_TaskOne(string warehouseCode, string id, string userID, string DBNo)
        {
            global::RF.ReceiptStorage.StockFunction ocl_StockFunction = new global::RF.ReceiptStorage.StockFunction();
            // The deletion is keyed only by warehouse, id and userID; no order code is passed.
            return ocl_StockFunction.DeleteTransOwner_TaskOne(warehouseCode, id, userID, DBNo);
        }

        /// <summary>
        /// 定时任务汇总
        /// </summary>
        /// <param name="WarehouseCode">仓库code</param>
        [WebMethod]
        public string[] TimingSummary_OneByOne(string WarehouseCode)
        {

            // strError doubles as the final result; on the success path it carries ExecSQLS's
            // status and message.
            string[] strError = new string[2];
            string strSql = string.Empty;
            //获取所有货主
            List<string> lstOwner = new List<string>();
            List<string> lstLanguage = new List<string>();
            List<string> lstHzResult = new List<string>();
            //先获取启用多语言的勾选LanguageId
            string strLanguageId = string.Empty;
            // One query returns every enabled language together with the server time in style 120,
            // with dashes, colons and the space removed. This gives a 14-digit yyyyMMddHHmmss
            // stamp that is repeated on each row.
            strSql = "select lanauageID,Replace(Replace(Replace(convert(varchar(20),getdate(),120),'-',''),':',''),' ','') from sys_language where isflag='Y'";
            // WarehouseCode is passed as the second argument of _QueryData and ExecSQLS throughout
            // this method, which is the slot that other methods here fill with DBNo.
            string[,] arrLanguageId = _QueryData(strSql, WarehouseCode);
            // Only status 0 lets the run continue; no rows (1) and any other status both end it
            // with -1.
            if (arrLanguageId[0, 0] == "0")
            {
                for (int i = 1; i < arrLanguageId.GetLongLength(0); i++)
                {
                    lstLanguage.Add(arrLanguageId[i, 0]);
                }
                // Despite its name, strLanguageId holds the timestamp from column 1 of the first
                // data row. It fills placeholder {1} of every collected statement, so all rows of
                // one run share it.
                strLanguageId = arrLanguageId[1, 1];//一个任务汇总用同一个id
            }
            else if (arrLanguageId[0, 0] == "1")
            {
                strError[0] = "-1";
                strError[1] = "系统未设置可用语言";
                return strError;
            }
            else
            {
                strError[0] = "-1";
                strError[1] = "获取系统可用语言出错" + arrLanguageId[0, 1];
                return strError;
            }
            //获取所有货主
            strSql = "select ownercode from bd_ownerinfo";
            // Owner codes are loaded once and reused for every owner-dependent configuration row;
            // an error or an empty owner table ends the run before any method is invoked.
            string[,] arrOnwers = _QueryData(strSql, WarehouseCode);
            if (arrOnwers[0, 0] == "0")
            {
                for (int i = 1; i < arrOnwers.GetLongLength(0); i++)
                {
                    lstOwner.Add(arrOnwers[i, 0]);
                }
            }
            else if (arrOnwers[0, 0] == "1")
            {
                strError[0] = "-1";
                strError[1] = "系统未维护货主主档";
                return strError;
            }
            else
            {
                strError[0] = "-1";
                strError[1] = "获取货主主档出错" + arrOnwers[0, 1];
                return strError;
            }
            string[] lstOwnerNew = lstOwner.ToArray();
            // Only configuration rows whose isshow equals '1' are run; a NULL isshow counts as '0'
            // through isnull.
            strSql = "select TempletID,ButtonFunc,ButtonParm from Sys_HzConfig where isnull(isshow,'0') = '1'";
            string[,] arrHzAll = _QueryData(strSql, WarehouseCode);
            if (arrHzAll[0, 0] == "0")
            {
                for (int i = 1; i < arrHzAll.GetLongLength(0); i++)
                {
                    // TempletID becomes placeholder {0} in the result statement, while ButtonFunc
                    // in column 1 is the WmsImpl method name handed to InvokeMethod.
                    string strHzName = arrHzAll[i, 0].ToString();//方法名称
                    string strButtonName = arrHzAll[i, 1].ToString();//按钮名称
                    string strButtonParm = arrHzAll[i, 2].ToString();//按钮参数
                    // ButtonParm is split on commas into positional tokens. A token containing
                    // storeNo becomes the warehouse code, one containing owner becomes the current
                    // owner code, and any other token is passed as a literal string with double
                    // quotes stripped. Example: storeNo,owner,"A" for owner X gives
                    // [WarehouseCode, X, A].
                    string[] arrHzPara = arrHzAll[i, 2].Split(',');//参数

                    List<Object> lstButtonParam = new List<object>();//传入方法的参数
                    //判断是否有货主参数，有则循环，没有则一次就行
                    if (arrHzAll[i, 2].IndexOf("owner") != -1)
                    {
                        for (int j = 0; j < lstOwnerNew.Length; j++)
                        {
                            // The argument list is reused across owners, so it must be cleared
                            // before each pass, or arguments from earlier owners would pile up and
                            // shift the positional call.
                            lstButtonParam.Clear();
                            for (int k = 0; k < arrHzPara.Length; k++)
                            {
                                // storeNo is tested before owner, so a token containing both words
                                // maps to the warehouse code.
                                if (arrHzPara[k].IndexOf("storeNo") != -1)
                                {
                                    lstButtonParam.Add(WarehouseCode);
                                }
                                else if (arrHzPara[k].IndexOf("owner") != -1)
                                {
                                    lstButtonParam.Add(lstOwnerNew[j]);
                                }
                                else
                                {
                                    lstButtonParam.Add(arrHzPara[k].Replace("\"", ""));
                                }
                            }
                            // Every argument is a string, so the invoked method must take string
                            // parameters in exactly the token order. A count or type mismatch
                            // makes reflection throw, and the exception leaves this web method
                            // before any SQL runs.
                            string[] result = InvokeMethod(strButtonName, lstButtonParam.ToArray());
                            //result顺序1.方法名 2.再按勾选语言循环字符串格式{0}和{1}方法名,语言   3.按勾选货主+模板名称循环插入
                            lstHzResult.Add(string.Format(result[1], strHzName, strLanguageId));
                        }
                    }
                    else
                    {
                        for (int k = 0; k < arrHzPara.Length; k++)
                        {
                            if (arrHzPara[k].IndexOf("storeNo") != -1)
                            {
                                lstButtonParam.Add(WarehouseCode);
                            }
                            else
                            {
                                lstButtonParam.Add(arrHzPara[k].Replace("\"", ""));
                            }
                        }
                        string[] result = InvokeMethod(strButtonName, lstButtonParam.ToArray());
                        //result顺序1.方法名 2.再按勾选语言循环字符串格式{0}和{1}方法名,语言   3.按勾选货主+模板名称循环插入
                        lstHzResult.Add(string.Format(result[1], strHzName, strLanguageId));
                    }
                }

                //lstHzResult插入日志表
                string[] strLogResult = ExecSQLS(lstHzResult.ToArray(), WarehouseCode);
                strError[0] = strLogResult[0];
                strError[1] = strLogResult[1];
            }
            else if (arrHzAll[0, 0] == "1")
            {
                strError[0] = "-1";
                strError[1] = "系统未设置可用的定时任务汇总";
                return strError;
            }
            else
            {
                strError[0] = "-1";
                strError[1] = "获取定时任务汇总列表失败" + arrHzAll[0, 1];
                return strError;
            }
            return strError;
        }

        /// <summary>
        /// 定时任务汇总单语言
        /// </summary>
        /// <param name="WarehouseCode">仓库code</param>
        [WebMethod]
        public string[] TimingSummary_OneByOne_SingleLanguage(string WarehouseCode)
        {

            string[] strError = new string[2];
            string strSql = string.Empty;
            //获取所有货主
            List<string> lstOwner = new List<string>();
            //先清理该仓库的日志
            List<string> lstFinishOne = new List<string>();
            // The delete of this warehouse's earlier log rows is queued first, in the same list as
            // the new log rows. It therefore runs only when the final ExecSQLS is reached, and
            // early returns leave the old log in place.
            lstFinishOne.Add("delete from  wh_TimmingSummary_Log where warehousecode='" + EscapeSqlLiteral(WarehouseCode) + "'");
            //字符串一次执行
            string strResultID = string.Empty;
            // The language is fixed to zh_cn, so ButtonText for every log row is looked up in that
            // language.
            string strLanguageId = "zh_cn";
            //单语言，不用查标记启用语言的语言类型
            strSql = "select ownercode from bd_ownerinfo";
            string[,] arrOnwers = _QueryData(strSql, WarehouseCode);
            if (arrOnwers[0, 0] == "0")
            {
                for (int i = 1; i < arrOnwers.GetLongLength(0); i++)
                {
                    lstOwner.Add(arrOnwers[i, 0]);
                }
            }
            else if (arrOnwers[0, 0] == "1")
            {
                strError[0] = "-1";
                strError[1] = "系统未维护货主主档";
                // Unlike TimingSummary_OneByOne, failures here are also written with InLog; on a
                // query error this includes the failing SQL.
                InLog("自动任务汇总", "系统未维护货主主档", "", WarehouseCode);
                return strError;
            }
            else
            {
                strError[0] = "-1";
                strError[1] = "获取货主主档出错" + arrOnwers[0, 1];
                InLog("自动任务汇总", "获取货主主档出错,错误信息:\r\n" + arrOnwers[0, 1] + "\r\nsql语句:\r\n" + strSql, "", WarehouseCode);
                return strError;
            }
            string[] lstOwnerNew = lstOwner.ToArray();
            // Each configuration row also carries the 14-digit server stamp in column 3, built the
            // same way as in TimingSummary_OneByOne.
            strSql = "select TempletID,ButtonFunc,ButtonParm,Replace(Replace(Replace(convert(varchar(20),getdate(),120),'-',''),':',''),' ','') from Sys_HzConfig where isnull(isshow,'0') = '1'";
            string[,] arrHzAll = _QueryData(strSql, WarehouseCode);
            if (arrHzAll[0, 0] == "0")
            {
                for (int i = 1; i < arrHzAll.GetLongLength(0); i++)
                {
                    string strHzName = arrHzAll[i, 0].ToString();//模板ID
                    string strButtonName = arrHzAll[i, 1].ToString();//方法名称
                    string strButtonParm = arrHzAll[i, 2].ToString();//按钮参数
                    string[] arrHzPara = arrHzAll[i, 2].Split(',');//参数
                    // strResultID is the stamp joined to the warehouse code with an underscore;
                    // for example, stamp T and warehouse W1 give T_W1. It is reassigned for each
                    // row, so the final message uses the last row's value.
                    strResultID = arrHzAll[i, 3] + "_" + WarehouseCode;

                    List<Object> lstButtonParam = new List<object>();//传入方法的参数
                    //判断是否有货主参数，有则循环，没有则一次就行
                    if (arrHzAll[i, 2].IndexOf("owner") != -1)
                    {
                        for (int j = 0; j < lstOwnerNew.Length; j++)
                        {
                            lstButtonParam.Clear();
                            for (int k = 0; k < arrHzPara.Length; k++)
                            {
                                if (arrHzPara[k].IndexOf("storeNo") != -1)
                                {
                                    lstButtonParam.Add(WarehouseCode);
                                }
                                else if (arrHzPara[k].IndexOf("owner") != -1)
                                {
                                    lstButtonParam.Add(lstOwnerNew[j]);
                                }
                                else
                                {
                                    lstButtonParam.Add(arrHzPara[k].Replace("\"", ""));
                                }
                            }
                            // Each invocation queues two log inserts. A start row with ErrorNo 0
                            // and an empty message is queued before the call, and a finish row
                            // carrying result[0] as ErrorNo and result[1] as message is queued
                            // after it. Both are executed only in the final batch.
                            lstFinishOne.Add(InsertLog_singleLanguage(strHzName, strLanguageId, lstOwnerNew[j], WarehouseCode, "0", "开始执行", "", strResultID));
                            string[] result = InvokeMethod(strButtonName, lstButtonParam.ToArray());
                            lstFinishOne.Add(InsertLog_singleLanguage(strHzName, strLanguageId, lstOwnerNew[j], WarehouseCode, result[0], "执行完毕:", result[1], strResultID));

                        }
                    }
                    else
                    {
                        for (int k = 0; k < arrHzPara.Length; k++)
                        {
                            if (arrHzPara[k].IndexOf("storeNo") != -1)
                            {
                                lstButtonParam.Add(WarehouseCode);
                            }
                            else
                            {
                                lstButtonParam.Add(arrHzPara[k].Replace("\"", ""));
                            }
                        }
                        // Methods run without an owner are logged with an empty OwnerCode.
                        lstFinishOne.Add(InsertLog_singleLanguage(strHzName, strLanguageId, "", WarehouseCode, "0", "开始执行", "", strResultID));
                        string[] result = InvokeMethod(strButtonName, lstButtonParam.ToArray());
                        lstFinishOne.Add(InsertLog_singleLanguage(strHzName, strLanguageId, "", WarehouseCode, result[0], "执行完毕:", result[1], strResultID));
                    }
                }

                //插入日志表
                string[] strLogResult = ExecSQLS(lstFinishOne.ToArray(), WarehouseCode);
                // Only a zero status from ExecSQLS counts as success; any other value is returned
                // and logged with ExecSQLS's message appended.
                if (strLogResult[0] == "0")
                {
                    strError[0] = "0";
                    strError[1] = strResultID + "汇总完成";
                }
                else
                {
                    strError[0] = "-1";
                    strError[1] = strResultID + "写入日志失败" + strLogResult[1];
                    InLog("自动任务汇总", strResultID + "写入日志失败" + strLogResult[1], "", WarehouseCode);
                }
            }
            else if (arrHzAll[0, 0] == "1")
            {
                strError[0] = "-1";
                strError[1] = "系统未设置可用的定时任务汇总";
                return strError;
            }
            else
            {
                strError[0] = "-1";
                strError[1] = "获取定时任务汇总列表失败" + arrHzAll[0, 1];
                return strError;
            }
            return strError;
        }

        /// <summary>
        /// 根据方法名执行方法 并且返回值
        /// </summary>
        /// <param name="methodname">方法名</param>
        /// <param name="Params">参数</param>
        public string[] InvokeMethod(string methodname, Object[] Params)
        {
            string[] strResutl = new string[2];
            // Because the name has no assembly qualifier, Type.GetType looks for the type only in
            // the executing assembly and mscorlib.
            string className = "WMSService.WmsImpl";
            Type Instance = Type.GetType(className);
            // A fresh WmsImpl is created through its parameterless constructor for each call, so
            // the invoked method sees none of the caller's instance fields.
            object o = Activator.CreateInstance(Instance);
            // GetMethod by name alone finds only public methods. An unknown name returns null,
            // which makes the Invoke below throw NullReferenceException, while overloads sharing
            // the name make GetMethod throw AmbiguousMatchException.
            System.Reflection.MethodInfo m = Instance.GetMethod(methodname);
            object result = m.Invoke(o, Params);
            // The cast requires the invoked method to return string[], or it throws
            // InvalidCastException. Callers then index slots 0 and 1, so the array needs at least
            // two elements.
            strResutl = (string[])result;
            return strResutl;
        }

        /// <summary>
        /// 汇总日志插入语句拼接
        /// </summary>
        /// <param name="TempletID">模板ID</param>
        /// <param name="OwnerCode">货主编码</param>
        /// <param name="WarehouseCode">仓库编号</param>
        /// <param name="ErrorNo">错误号0成功1失败</param>
        /// <param name="ErrMsg">错误信息</param>
        public string InsertLog_singleLanguage(string TempletID, string Language, string OwnerCode, string WarehouseCode, string ErrorNo, string ExStatus, string ErrMsg, string LogTitle)
        {
            HzTemplet ht = new HzTemplet();
            // This method only builds SQL text; the caller queues it for a later batch. ButtonText
            // comes from dbo.GetSummaryButtonText_Language for the given language and template.
            string strSql = @"insert into wh_TimmingSummary_Log(TempletID,ButtonText,LanguageID,ErrorNo,ErrorMsg,ErrDate,ErrTime,OwnerCode,WarehouseCode,LogTitle) values";
            string strValue = string.Empty;
            //处理独立字符串
            ErrMsg = ErrMsg.Replace("'", "''");
            TempletID = EscapeSqlLiteral(TempletID);
            Language = EscapeSqlLiteral(Language);
            OwnerCode = EscapeSqlLiteral(OwnerCode);
            WarehouseCode = EscapeSqlLiteral(WarehouseCode);
            ErrorNo = EscapeSqlLiteral(ErrorNo);
            ExStatus = EscapeSqlLiteral(ExStatus);
            LogTitle = EscapeSqlLiteral(LogTitle);
            //去除容易导致切割错误的字符
            if (ErrMsg.EndsWith("@@"))
            {
                ErrMsg = ErrMsg.Substring(0, ErrMsg.Length - 2);
            }
            //分割字符串为数组
            string[] arrErrMsg = Regex.Split(ErrMsg, "@@", RegexOptions.IgnoreCase);

            if (arrErrMsg.Length > 1)
            {
                for (int i = 0; i < arrErrMsg.Length; i++)
                {
                    if (i == arrErrMsg.Length - 1)
                    {
                        // ErrorMsg stores ExStatus directly followed by the segment. ErrDate is
                        // the style-120 text cut to 10 characters (yyyy-mm-dd), and ErrTime is the
                        // style-114 time cut to 10 characters.
                        strValue = strValue + "('" + TempletID + "',dbo.GetSummaryButtonText_Language('" + Language + "','" + TempletID + "'),'" + Language + "','" + ErrorNo + "','" + ExStatus + arrErrMsg[i] + "',convert(varchar(10),getdate(),120),convert(varchar(10),getdate(),114),'" + OwnerCode + "','" + WarehouseCode + "','" + LogTitle + "')";
                    }
                    else
                    {
                        // Every tuple except the last gets a trailing comma, which keeps the
                        // values list valid for a multi-row insert.
                        strValue = strValue + "('" + TempletID + "',dbo.GetSummaryButtonText_Language('" + Language + "','" + TempletID + "'),'" + Language + "','" + ErrorNo + "','" + ExStatus + arrErrMsg[i] + "',convert(varchar(10),getdate(),120),convert(varchar(10),getdate(),114),'" + OwnerCode + "','" + WarehouseCode + "','" + LogTitle + "'),";
                    }
                }
            }
            else
            {
                strValue = strValue + "('" + TempletID + "',dbo.GetSummaryButtonText_Language('" + Language + "','" + TempletID + "'),'" + Language + "','" + ErrorNo + "','" + ExStatus+arrErrMsg[0] + "',convert(varchar(10),getdate(),120),convert(varchar(10),getdate(),114),'" + OwnerCode + "','" + WarehouseCode + "','" + LogTitle + "')";
            }
            strSql = strSql + strValue;
            return strSql;
        }

        [WebMethod]
        public string[] GetZTinfo(string warehousecode, string userID, string mergecode, string DBNo)
        {
            // The request is handed to a new ReceiptFunction, and its two-slot result is returned
            // unchanged.
            global::RF.ReceiptStorage.ReceiptFunction ocl_ReceiptFunction = new global::RF.ReceiptStorage.ReceiptFunction();
            string[] strReturn = ocl_ReceiptFunction.GetZTinfo(warehousecode, userID, mergecode, DBNo);
            return strReturn;
        }



        /// <summary>
        /// Unlike its neighbours, this method carries no WebMethod attribute, so it is not
        /// published as a web operation. Being public, it can still be called from code, including
        /// by name through InvokeMethod.
        /// </summary>
        public string[] CommitReceipt_FB(string warehouseCode, string palletCode, string receiptType, string mergeCode, string invCode, string produceDate, string produceNum, string expiryDate, string orderType, string cl057, string num, string customerCode, string overchargeNum, string orderNum, string erp_Corp, string erp_warehouseId, string barCode, string operatorCode, string SN, string SNType, string ID, string DBNo, string Language, string BomCode, string producenum_in, string producenum_pro, string pruducenum_sp)
        {
            global::RF.ReceiptStorage.ReceiptFunction rf = new global::RF.ReceiptStorage.ReceiptFunction();
            return rf.CommitReceipt_FB(warehouseCode, palletCode, receiptType, mergeCode, invCode, produceDate, produceNum, expiryDate, orderType, cl057, num, customerCode, overchargeNum, orderNum, erp_Corp, erp_warehouseId, barCode, operatorCode, SN, SNType, ID, DBNo, Language, BomCode, producenum_in, producenum_pro, pruducenum_sp);
        }

        [WebMethod]
        public string[] ConfirmReceiptTask_FB(string warehouseCode, string mergeCode, string operatorCode, string DBNo)
        {
            global::RF.ReceiptStorage.ReceiptFunction rf = new global::RF.ReceiptStorage.ReceiptFunction();
            return rf.ConfirmReceiptTask_FB(warehouseCode, mergeCode, operatorCode, DBNo);
        }

        [WebMethod]
        public string[] ConfirmDifference_FB(string warehouseCode, string mergeCode, string json, string operatorCode, string DBNo)
        {
            global::RF.ReceiptStorage.ReceiptFunction rf = new global::RF.ReceiptStorage.ReceiptFunction();
            // json is forwarded as raw text; this layer does not parse it.
            return rf.ConfirmDifference_FB(warehouseCode, mergeCode, json, operatorCode, DBNo);
        }

        [WebMethod]
        public string[] CheckInStockPallet(string warehouseCode, string palletcode, string userID, string DBNo)
        {
            string[] strReturn = new string[2]; //数组 0为 成功或失败  1为返回信息
            // The daily stock backup check gates the lookup, and any non-zero status from it is
            // returned as is before the pallet is queried.
            string[] strcheckstock = CheckStockEveryDay(warehouseCode, userID, DBNo);
            if (strcheckstock[0] != "0")
            {
                return strcheckstock;
            }
            // Only rows with status '0' for this pallet and warehouse match; if several match,
            // only the first row's mergecode is returned.
            string strsql = "select mergecode from wh_instock where status='0' and palletcode='" + EscapeSqlLiteral(palletcode) + "' and warehousecode='" + EscapeSqlLiteral(warehouseCode) + "'";
            string[,] strarr = _QueryData(strsql, DBNo);//查询表并反馈多维数组
            if (strarr[0, 0] == "0")//0 表示有数据
            {
                strReturn[0] = "0";
                strReturn[1] = strarr[1, 0];
            }
            else if (strarr[0, 0] == "1")//1表示提示行，无数据
            {
                strReturn[0] = "1";
                strReturn[1] = "该容器不存在待上架信息";
            }
            else
            {
                // A query error returns the same message as the no-data case, while the real error
                // and the SQL go to InLog.
                strReturn[0] = "1";
                strReturn[1] = "该容器不存在待上架信息";
                InLog("查询容器" + palletcode + "的待上架信息失败", strarr[0, 1] + " sql语句：" + strsql, userID, DBNo);
            }
            return strReturn;
        }

        /// <summary>
        /// 检查带上架的单据的备份是否运行完成
        /// </summary>
        /// <param name="warehousecode"></param>
        /// <param name="userID"></param>
        /// <param name="DBNo"></param>
        [WebMethod]
        public string[] CheckStockEveryDay(string warehousecode, string userID, string DBNo)
        {
            string[] strErr = new string[2];
            string strSql = string.Empty;
            string strBackupIDYES = string.Empty;
            // Strategy 079 is read for zh_cn, and a failed read is returned unchanged to the
            // caller.
            string[] strReturnBackupYES = GetSm_StrategyInfoNew_Only(warehousecode, "079", DBNo, "zh_cn");
            if (strReturnBackupYES[0] != "0")
            {
                return strReturnBackupYES;
            }
            else
            {
                strBackupIDYES = strReturnBackupYES[1];//获取本策略是否启用,Y是启用，N是不启用
                // Only a strategy value of 1 skips the backup check and passes at once; any other
                // value triggers the check below.
                if (strBackupIDYES == "1")
                {
                    strErr[0] = "0";
                }
                else
                {
                    //2.1判断今天的历史库存是否都备份完成 wh_stock_everyday wh_stock_invbatch_everyday
                    string strCurrentDate;
                    string[,] arrBackupInfo;
                    // Yesterday is taken from the web server's clock and formatted yyyy-MM-dd to
                    // match hzdate, so a run on any day checks the previous day's backup.
                    DateTime dtm = System.DateTime.Now;
                    dtm = dtm.AddDays(-1);
                    strCurrentDate = dtm.ToString("yyyy-MM-dd");
                    strSql = "select top 1 ID from wh_stock_everyday where hzdate='" + strCurrentDate + "'";
                    arrBackupInfo = _QueryData(strSql, DBNo);
                    // Any row for that date counts as a completed backup; the message slot stays
                    // null on success.
                    if (arrBackupInfo[0, 0] == "0")
                    {
                        strErr[0] = "0";
                    }
                    else if (arrBackupInfo[0, 0] == "1")
                    {
                        strErr[0] = "-1";
                        strErr[1] = strCurrentDate + "的库存尚未备份，请联系管理员";
                    }
                    else if (arrBackupInfo[0, 0] == "-1")
                    {
                        strErr[0] = "-1";
                        strErr[1] = "检测" + strCurrentDate + "的库存备份信息失败";
                        // The detailed error and SQL go to InLog, while the caller gets only the
                        // short message.
                        InLog("检测" + strCurrentDate + "的库存备份信息失败", arrBackupInfo[0, 1] + " sql语句:" + strSql, userID, DBNo);
                    }
                }
                return strErr;
            }
        }

        public string[] GetOrdercode(string p_warehousecode, string DBNo)//创建单号
        {
            string[] strReturn = new string[2];
            string p_s = string.Empty;
            // The date part comes from the database server in style 112, giving eight digits as
            // yyyymmdd.
            string strsql1 = "select  CONVERT(varchar(8), GETDATE(), 112)";//选择通过SQlSERVER的所支持的时间格式将DATETIME或SMALLDATETIME数据类型转换为字符数据
            string[,] strarr1 = _QueryData(strsql1, DBNo);
            if (strarr1[0, 0] == "0")
            {
                p_s = strarr1[1, 0];
            }
            else if (strarr1[0, 0] == "-1")
            {

                strReturn[0] = "-1";
                strReturn[1] = "汇总失败,生成单号1出错,sql语句:" + strsql1 + " 原因:" + strarr1[0, 1];
                return strReturn;
            }
            string currentmax = string.Empty;
            // Reads today's highest order code for the warehouse by descending string order and
            // takes 5 characters from position 12. With the layout built below (Z, warehouse code,
            // 8 date digits, sequence), position 12 starts the sequence only when the warehouse
            // code is two characters long.
            strsql1 = "select top 1 isnull((substring(ordercode,12,5)) ,'0') from so_final_ordercode where warehousecode = '" + EscapeSqlLiteral(p_warehousecode) + "' and orderdate =convert(varchar(10),getdate(),120) order by ordercode desc";
            string[,] strarr2 = _QueryData(strsql1, DBNo);//这是在取6位单号的后5位并+1，舍弃6位单号的第一位，再进行对单号的生成。
            if (strarr2[0, 0] == "0")//说明检测到满足语句的数据
            {
                currentmax = strarr2[1, 0];
                // Adding 100001 and dropping the leading digit both increments and zero-pads:
                // 00042 becomes 42, then 100043, then 00043. After 99999 the sum is 200000, so the
                // sequence wraps to 00000.
                int myint = Convert.ToInt32(currentmax);
                myint = myint + 100001;
                currentmax = Convert.ToString(myint).Substring(1, 5);
            }
            else if (strarr2[0, 0] == "1")
            {
                // With no code yet today for this warehouse, the sequence starts at 00001.
                currentmax = "00001";
            }
            else if (strarr2[0, 0] == "-1")
            {
                strReturn[0] = "-1";
                strReturn[1] = "汇总失败,生成单号2出错,sql语句:" + strsql1 + " 原因:" + strarr2[0, 1];
                return strReturn;
            }
            // The code is Z, the trimmed warehouse code, the eight date digits and the five-digit
            // sequence, concatenated without separators.
            string strJHD = "Z" + p_warehousecode.Trim() + p_s.Trim() + currentmax.Trim();
            // Inserting the code with today's date lets the next call read it as the current
            // maximum, and the code is returned only after this insert succeeds.
            string strsql2 = "insert into so_final_ordercode (warehousecode,ordercode,orderdate) values('" + EscapeSqlLiteral(p_warehousecode) + "','" + EscapeSqlLiteral(strJHD) + "',convert(varchar(10),getdate(),120))";
            string[] strarr3 = ExecSQL(strsql2, DBNo);
            if (strarr3[0] == "0")
            {

            }
            else if (strarr3[0] == "-1")
            {
                strReturn[0] = "-1";
                strReturn[1] = "汇总失败,生成单号3出错,sql语句:" + strsql2 + " 原因:" + strarr3[1];
                return strReturn;
            }
            strReturn[0] = "0";
            strReturn[1] = strJHD;

            return strReturn;
        }

        /**
         * 生成单据操作记录的插入语句
         * */
        public string GetOrderOpationSQL(string OrderCodes, string OrderType, string OperationType, string DoMan, string warehouseCode)
        {
            // Builds a one-row insert for wh_operation_Order and returns it without running it.
            // OrderCodes is written as a single OrderCode value, DoDate uses style 23
            // (yyyy-mm-dd), and DoTime is style 114 cut to 10 characters.
            string Orders = OrderCodes;
            string strOrderOpation = "insert into  wh_operation_Order (OrderCode,OrderType,OperationType,DoMan,DoDate,DoTime,warehousecode) Values";
            string strorderOPRATION = "('{0}','{1}','{2}','{3}',convert(varchar(10),getdate(),23),convert(varchar(10),getdate(),114),'{4}')";
            strOrderOpation += string.Format(strorderOPRATION, EscapeSqlLiteral(Orders), EscapeSqlLiteral(OrderType), EscapeSqlLiteral(OperationType), EscapeSqlLiteral(DoMan), EscapeSqlLiteral(warehouseCode));
            return strOrderOpation;
        }

        #endregion //RF【转货主方法】
    }
}
