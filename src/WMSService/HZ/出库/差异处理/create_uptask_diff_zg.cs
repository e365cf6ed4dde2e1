/*
 * Moves outstanding pick discrepancies for one warehouse into the wh_diff table, and from there
 * into WH_INSTOCK quality-check records, guarded by the SM_HZLOCK row with lockcode '09'. DoHZ
 * checks that lock row and returns early if its status is 'Y'. Otherwise it takes the lock with
 * SetLock and runs three ExecSQLS batches in order: wh_pick rows, wh_pickbz_h rows, then all
 * wh_diff rows still at STAT '0'. Each batch copies rows whose flag marks them pending and then
 * changes that flag, so later runs do not copy them again. Every exit after the lock is taken
 * calls SetLock(false).
 */
using System;
using System.Linq;

namespace WMSService.HZ.出库.差异处理
{
    public class create_uptask_diff_zg : HzTemplet
    {

        private string FileName = "create_uptask_diff_zg.cs";

        //sql语句的where条件
        private string _sqlConditon = string.Empty;

        //接口传过来的参数
        private string p_warehousecode = string.Empty;
        private string p_ownercode = string.Empty;
        private string p_ordercode = string.Empty;//订单号
        private int p_countnum = 0;
        private string p_stockchange = string.Empty;//启用库存切换 0 不启用 1启用

        private static string SqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 返回数组 [0] ---- 0 成功 -1 失败
        ///          [1] ---- 错误信息
        /// </summary>
        /// <param name="p_warehousecode">仓库ID</param>
        /// <param name="p_ownercode">货主</param>
        /// <param name="DBNo">数据库名</param>
        /// <returns></returns>
        public string[] DoHZ(string p_warehousecode, string p_ownercode, string DBNo)
        {
            _DBNo = DBNo;
            lockNum = "09";
            string[] strRet = new string[2];
            strRet[0] = "0";
            strRet[1] = "汇总成功";
            string strSQL = string.Empty;
            string hzstatus = "N";
            this.p_warehousecode = p_warehousecode.Trim();
            this.p_ownercode = p_ownercode.Trim();
            // Reassigning the parameter makes the empty check and all SQL below use the trimmed
            // code, so a warehouse code made only of spaces is rejected.
            p_warehousecode = this.p_warehousecode;

            _DBNo = DBNo;
            try
            {
                if (p_warehousecode == string.Empty)
                {
                    strRet[0] = "1";
                    strRet[1] = "仓库号不能为空";
                    return strRet;
                }

                #region 查询拣货是否正在汇总

                strSQL = "select status from SM_HZLOCK where lockcode ='09' and warehousecode ='" + SqlValue(p_warehousecode) + "' ";

                string[,] strRead = _WMSService._QueryData(strSQL, DBNo);
                // [0,0] "1" means no lock row exists for this warehouse; the run needs that row to
                // be present and does not create it.
                if (strRead[0, 0] == "1")
                {
                    strRet[0] = "1";
                    strRet[1] = "缺少生成差异控制状态sm_hzlock--01,请检查";
                    return strRet;
                }
                if (strRead[0, 0] == "-1")
                {
                    strRet[0] = "-1";
                    strRet[1] = "查询生成差异控制状态出错,sql语句:" + strSQL + " 原因:" + strRead[0, 1];
                    return strRet;
                }
                hzstatus = strRead[1, 0];
                // Status 'Y' means another run holds the lock; returning here leaves that lock in
                // place.
                if (hzstatus == "Y")
                {
                    strRet[0] = "2";
                    strRet[1] = "后台正在汇总。。。。。。。。。";
                    return strRet;
                }
                else
                {
                    // A failed lock attempt is returned as is, before any data is touched.
                    string[] str0 = SetLock(p_warehousecode, true, DBNo);
                    if (str0[0] != "0")
                    {
                        return str0;
                    }
                }
                #endregion


                #region 拣货差异处理       

                string[] strData1 = new string[2];
                // Copies pick rows flagged cyflag 'Y' as rwtype '2' with num = picknum - fhnum, a
                // null fhnum counting as 0. For example, picknum 10 with fhnum 7 gives 3, and with
                // fhnum null gives 10.
                strData1[0] = "insert into wh_diff (rwflwid,rwtype,storagecode,invcode ,num,producenum  ,producedate,expirydate ,DODATE ,DOTIME,STAT ,warehousecode,ownercode,zrman,producenum_in,producenum_Pro,producenum_supplier,erp_warehouseid,inbatch) SELECT cast(ID as varchar(20) ),'2',storagecode,invcode,picknum-isnull(fhnum,0),producenum,producedate,expirydate,CONVERT(varchar(10), getdate() , 120 ),CONVERT(varchar(10),  getdate() ,8 ),'0',warehousecode,ownercode,pickman,isnull(producenum_in,'') as producenum_in,isnull(producenum_Pro,'') as producenum_Pro,isnull(producenum_supplier,'') as producenum_supplier,erp_warehouseid,inbatch FROM wh_pick where warehousecode = '" + SqlValue(p_warehousecode) + "' and cyflag = 'Y'";
                // The flag change to 'H' comes after the insert in the same array. Run first, it
                // would leave the insert nothing to copy; left out, the same rows would be copied
                // again on the next run.
                strData1[1] = "update wh_pick set cyflag ='H' where warehousecode = '" + SqlValue(p_warehousecode) + "' and cyflag = 'Y'";

                string[] str1 = _WMSService.ExecSQLS(strData1, DBNo);

                if (str1[0] != "0")
                {
                    // Releases the lock before returning so a stale status 'Y' does not block the
                    // next run.
                    SetLock(p_warehousecode, false, DBNo);
                    strRet[0] = "-1";
                    strRet[1] = "摘果差异生成差异信息失败,原因:" + str1[1];
                    return strRet;
                }

                #endregion

                #region 播种差异处理  

                string[] strData2 = new string[2];
                //生成汇总数据
                strData2[0] = "insert into wh_diff (rwflwid,rwtype,storagecode,invcode ,num,producenum  ,producedate,expirydate ,DODATE ,DOTIME,STAT ,warehousecode,ownercode,zrman,producenum_in,producenum_Pro,producenum_supplier,erp_warehouseid,inbatch) SELECT cast(ID as varchar(20) ),'3','',invcode,sum(picknum-isnull(fhnum,0)),'','','',CONVERT(varchar(10), getdate() , 120 ),CONVERT(varchar(10),  getdate() ,8 ),'0',warehousecode,ownercode,pickman,'','','',erp_warehouseid,inbatch  FROM wh_pickbz_h where warehousecode = '" + SqlValue(p_warehousecode) + "' and cyflag = 'Y' group by invcode,warehousecode,ownercode,pickman,erp_warehouseid,ID,inbatch";

                strData2[1] = "update wh_pickbz_h set cyflag ='H' where warehousecode = '" + SqlValue(p_warehousecode) + "' and cyflag = 'Y'";


                string[] str2 = _WMSService.ExecSQLS(strData2, DBNo);

                if (str2[0] != "0")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    strRet[0] = "-1";
                    strRet[1] = "播种差异生成差异信息失败,原因:" + str2[1];
                    return strRet;
                }
                #endregion

                #region 生成质检差异

                string[] strData3 = new string[2];
                // Takes every wh_diff row still at STAT '0', including those the two batches above
                // just wrote, into WH_INSTOCK with receipttype 'f' and checkcyflag 'Y'. Storage
                // type and quality days come from lookups, and the pallet is the first
                // bd_diff_palletinfo row for the warehouse.
                strData3[0] = "insert into WH_INSTOCK (wh_check_diff_flwid,warehouseCode,storagecode,storagetype,invCode,num,dodate, Status,producenum,producedate,expirydate,qualitydaynum,receipttype,ownerCode,palletcode,checkcyflag,erp_corp,erp_warehouseid,inbatch,producenum_in,producenum_Pro,producenum_supplier)  select id,warehousecode,storagecode,(select storagetype from bd_storageinfo where storagecode =wh_diff.storagecode),invcode,num,CONVERT(varchar(10),GETDATE(),120), '0',producenum,producedate,expirydate,(select top 1 qualitydaynum from bd_inventoryinfo where invcode = wh_diff.invcode),'f',ownercode,(select top 1 palletcode from bd_diff_palletinfo  where warehousecode = '" + SqlValue(p_warehousecode) + "'),'Y',ownercode,erp_warehouseid,inbatch,isnull(producenum_in,'') as producenum_in,isnull(producenum_Pro,'') as producenum_Pro,isnull(producenum_supplier,'') as producenum_supplier from wh_diff where warehousecode = '" + SqlValue(p_warehousecode) + "' and  STAT = '0'";
                // Moves the same STAT '0' rows to '1' so they are not copied to WH_INSTOCK twice.
                strData3[1] = "update wh_diff set stat = '1' where ID in (select id from wh_diff where  warehousecode = '" + SqlValue(p_warehousecode) + "' and  STAT = '0')";
                string[] str3 = _WMSService.ExecSQLS(strData3, DBNo);

                if (str3[0] != "0")
                {
                    SetLock(p_warehousecode, false, DBNo);
                    strRet[0] = "-1";
                    strRet[1] = "生成差异信息失败,原因:" + str3[1];
                    return strRet;
                }
                #endregion

            }
            catch (Exception e)
            {
                // The lock is released on an exception as well, so the failure does not leave
                // status 'Y' behind.
                string[] stri = SetLock(p_warehousecode, false, DBNo);
                if (stri[0] != "0")
                {
                    strRet[1] = strRet[1] + " \r\n" + stri[1];
                }
                strRet[0] = "-1";
                strRet[1] = "生成差异失败,抛出异常";
                InLog("生成差异失败,抛出异常", getErrorRowNow(e.StackTrace, FileName) + "\r\n 错误信息:" + e.Message, "", DBNo);

                return strRet;

            }
            // On the normal path the lock is released last. If that fails, the work stays done,
            // but the code becomes "2" and the release message is appended to the success text.
            string[] str4 = SetLock(p_warehousecode, false, DBNo);
            if (str4[0] != "0")
            {
                strRet[0] = "2";
                strRet[1] = strRet[1] + " \r\n" + str4[1];

            }
            return strRet;
        }
    }
}
