/*
 * Helpers for string handling, SQL text building and machine identification. The string helpers
 * trim, split, pad and join values. GetCheckIncodeSql and GetStockChangeSQL build SQL by
 * concatenation and pass most string arguments through EscapeSql first. The hardware lookups query
 * WMI and keep their first result in members of WmsImpl. GetSerial hashes those values, together
 * with the project ID and a database id, through repeated MD5 rounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management;
using WmsTools.OrderStatus;
using System.Text.RegularExpressions;
namespace WMSService
{
    public class PrivateFunc
    {
        /// <summary>
        /// Returns the text before the first "--", so "01--Open" gives "01". Without "--" the whole
        /// string comes back untrimmed.
        /// </summary>
        public string GetPreText(string str)
        {
            string result = string.Empty;
            if (str.IndexOf("--") != -1)
            {
                result = str.Substring(0, str.IndexOf("--"));
            }
            else
            {
                result = str;
            }
            return result;
        }
        public void AddLog(string msg)
        {
        }
        public string GetColName(string colName)
        {
            // The match is case-sensitive and checks for the word " AS " past position 0. For
            // example, "a.qty AS num" gives "num", and a name such as "BASE" stays whole.
            if (colName.IndexOf(" AS ") > 0)
            {
                colName = colName.Substring(colName.IndexOf(" AS ") + 4).Trim();
            }
            return colName;
        }
        /// <summary>
        /// 判断是否为数字
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public bool IsNumber(string number)
        {
            // Whitespace-only input returns false before the regex runs. Otherwise an optional
            // sign, digits and at most one dot are allowed, so "12", "-3.5" and ".5" all match.
            // Surrounding spaces make the match fail.
            return number.Trim() != string.Empty ? Regex.IsMatch(number, @"^[+-]?\d*[.]?\d*$") : false;
        }
        /// <summary>
        /// 拆分字符串
        /// </summary>
        /// <param name="str"></param>
        /// <param name="splitStr"></param>
        /// <param name="removeEmpty"></param>
        /// <returns></returns>
        public string[] Split(string str, string splitStr, bool removeEmpty)
        {
            // With removeEmpty, consecutive separators give no empty entries: "a,,b" split on ","
            // gives [a, b] instead of [a, "", b].
            if (removeEmpty)
            {
                return str.Split(new string[] { splitStr }, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                return str.Split(new string[] { splitStr }, StringSplitOptions.None);
            }
        }
        /// <summary>
        /// 拆分特殊处理,如拆分py字符串函数  decode('01','f','xx','yy')
        /// </summary>
        /// <param name="tmpString"></param>
        /// <param name="beginChar"></param>
        /// <param name="endChar"></param>
        /// <returns></returns>
        public List<string> SplitStr(string tmpString, string beginChar, string endChar)
        {
            List<string> list = new List<string>();
            bool whileStatus = true;
            // Each pass cuts one token from the first beginChar to the next endChar, keeps both
            // characters, then drops the token plus one following character, taken as the
            // separator. With ' as both characters, decode('01','f','xx','yy') gives '01', 'f',
            // 'xx', 'yy'. The last token is followed by ")", so the cut leaves an empty string and
            // the loop ends.
            while (tmpString.IndexOf(beginChar) != -1 && whileStatus == true)
            {
                if (tmpString.IndexOf(endChar) == -1)
                {
                    break;
                }
                else
                {
                    string tmpResult = tmpString;
                    int tmpLength = tmpResult.IndexOf(beginChar);
                    tmpResult = tmpResult.Substring(tmpLength + 1);
                    tmpResult = beginChar + tmpResult.Substring(0, tmpResult.IndexOf(endChar) + 1);
                    // When the remaining text ends with the token, that token is the last one. It
                    // is added and the loop stops, because cutting one character past it would run
                    // beyond the end of the string.
                    if (!tmpString.EndsWith(tmpResult))
                    {
                        tmpString = tmpString.Substring(tmpString.IndexOf(tmpResult) + tmpResult.Length + 1);
                    }
                    else
                    {
                        list.Add(tmpResult);
                        break;
                    }
                    list.Add(tmpResult);
                }
            }
            return list;
        }
        public string IfNull(Object value)
        {
            return value != null ? value.ToString().Trim() : string.Empty;
        }
        public Object IfNull(Object value, Object newValue)
        {
            // Only a null value is replaced by newValue. Anything else, DBNull included, comes
            // back as its trimmed string.
            return value != null ? value.ToString().Trim() : newValue;
        }
        /// <summary>
        /// 获取参数值
        /// </summary>
        /// <param name="dictionaty"></param>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public string GetDictionaryValue(Dictionary<string,object> dictionaty,string keyName)
        {
            if (dictionaty.ContainsKey(keyName))
            {
                // Missing keys and null values both give an empty string; other values are
                // converted and trimmed.
                return dictionaty[keyName] != null ? dictionaty[keyName].ToString().Trim() : string.Empty;
            }
            else
            {
                return string.Empty;
            }
        }
        public string GetDictionaryValue(Dictionary<string, string> dictionaty, string keyName)
        {
            if (dictionaty.ContainsKey(keyName))
            {
                return dictionaty[keyName] != null ? dictionaty[keyName].ToString().Trim() : string.Empty;
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// 二位数组转换为指定一维数组
        /// </summary>
        /// <param name="array"></param>
        /// <param name="colNum">数组长度</param>
        /// <param name="splitStr">分隔符</param>
        /// <returns></returns>
        public string DyadicArrayToString(string[,] array,int colNum,string splitStr)
        {
            StringBuilder str = new StringBuilder();
            if (colNum > array.GetLength(1) - 1)
            {
                return string.Empty;
            }
            // Rows start at 1, so row 0 is left out, and a colNum past the last column has already
            // returned an empty string. For rows {h}, {a}, {b} and colNum 0 the result is "a,b".
            for (int i = 1; i < array.GetLength(0); i++)
            {
                str.Append(array[i, colNum]+",");
            }
            if (str.ToString().EndsWith(","))
            {
                str = str.Remove(str.Length - 1, 1);
            }
            return str.ToString();
        }
        /// <summary>
        /// 判断是否是数字
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool IsInteger(string value)
        {
            // Allows an optional sign and digits only, so "-12" matches and "1.5" does not.
            return Regex.IsMatch(value, @"^[+-]?\d*$");
        }

        /// <summary>
        /// 转义Sql字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string EscapeSql(string value)
        {
            // Doubling quotes lets a value sit inside a '...' SQL literal, so a'b becomes a''b.
            // Null passes through.
            return value != null ? value.Replace("'", "''") : value;
        }

        /// <summary>
        /// 获取盘点更新Sql
        /// </summary>
        /// <param name="invCode"></param>
        /// <param name="produceDate"></param>
        /// <param name="produceNum"></param>
        /// <param name="expiryDate"></param>
        /// <param name="palletCode"></param>
        /// <returns></returns>
        public string GetCheckIncodeSql(string tableName,string ctrStatus,string invCode, string produceDate, string produceNum,string expiryDate,string storageType, string palletCode,string producenum_in,string producenum_pro,string producenum_supplier)
        {
            // An empty tableName gives unqualified column names. Otherwise each column gets a
            // "tableName." prefix, so "s" gives s.invcode.
            string tmpTableName = tableName == string.Empty ? tableName : tableName + ".";
            invCode = EscapeSql(invCode);
            produceNum = EscapeSql(produceNum);
            expiryDate = EscapeSql(expiryDate);
            palletCode = EscapeSql(palletCode);
            producenum_in = EscapeSql(producenum_in);
            producenum_pro = EscapeSql(producenum_pro);
            producenum_supplier = EscapeSql(producenum_supplier);
            string sqlWhere = string.Empty;
            // True when any of the row's five batch fields differs from the given values, with
            // NULL columns compared as empty strings.
            string unCheck = " and (isnull(" + tmpTableName + "produceNum,'') <> '" + produceNum + "' or isnull(" + tmpTableName + "expiryDate,'') <> '" + expiryDate + "' or isnull(" + tmpTableName + "producenum_In,'')<>'" + producenum_in + "' or isnull(" + tmpTableName + "producenum_Pro,'')<>'" + producenum_pro + "' or isnull(" + tmpTableName + "producenum_supplier,'')<>'" + producenum_supplier + "')";
            // The pallet filter is added only for type02. Since storageType matches at most one
            // constant, type02 gets nothing else, and any type other than type01, type02 or type04
            // yields an empty string.
            if (storageType == WmsTools.OrderStatus.ClsStatus.StorageType.type02)
            {
                sqlWhere += " and " + tmpTableName + "palletcode = '" + palletCode + "'";
            }
            
            if (storageType == WmsTools.OrderStatus.ClsStatus.StorageType.type01)
            {
                // type01 keeps rows of other items, plus rows of the same item whose batch fields
                // differ.
                sqlWhere += " and (( " + tmpTableName + "invcode <> '" + invCode + "') or (" + tmpTableName + "invcode = '" + invCode + "' " + unCheck + "))";
            }
            else if (storageType == WmsTools.OrderStatus.ClsStatus.StorageType.type04)
            {
                // type04 keeps only rows of the same item whose batch fields differ.
                sqlWhere += " and ((" + tmpTableName + "invcode = '" + invCode + "' " + unCheck + "))";
            }
            return sqlWhere;
        }
        public string GetDictionaryValue(Dictionary<string, object> dictionaty, string keyName, int defaultValue)
        {
            if (dictionaty.ContainsKey(keyName))
            {
                // A null value gives defaultValue as text, but a missing key gives an empty
                // string, not the default.
                return dictionaty[keyName] != null ? dictionaty[keyName].ToString().Trim() : Convert.ToString(defaultValue);
            }
            else
            {
                return string.Empty;
            }
        }


        public int GetRealLength(string str)
        {
            return str.Trim().Length;
        }

        /// <summary>
        /// 递增方法
        /// </summary>
        /// <param name="str"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public string StringAdd(string str,int num)
        {
            int strLength = str.Length;
            // The leading "1" keeps leading zeros through the Int64 round trip and is then
            // dropped: "0099" + 1 gives 10099 + 1 = 10100, returned as "0100". A carry past the
            // width wraps, so "9999" + 1 gives "0000". A borrow below zero shortens the result, so
            // "0000" - 1 gives "999". Non-digit text throws FormatException, and 19 or more digits
            // throw OverflowException.
            return (Convert.ToInt64("1" + AutoCompletion(str, strLength, "0")) + num).ToString().Substring(1);
        }
        /// <summary>
        /// 自动补齐
        /// </summary>
        /// <param name="str"></param>
        /// <param name="length"></param>
        /// <param name="completionStr"></param>
        /// <returns></returns>
        public string AutoCompletion(string str,int length,string completionStr)
        {
            // Pads on the left up to length characters. When called with str.Length it adds nothing.
            for (int i = str.Length; i < length; i++)
            {
                // Each missing character adds one copy of completionStr, so ("7", 3, "0") gives
                // "007". A longer completionStr makes the result longer than length.
                str = completionStr + str;
            }
            return str;
        }
        public string ConvertArrayToStr(string[] array)
        {
            string result = string.Empty;
            foreach (string str in array)
            {
                // Joins with commas and drops one trailing comma. An empty array gives "", and
                // ["a", ""] gives "a,".
                result = result + str + ",";
            }
            if (result.EndsWith(","))
            {
                result = result.Remove(result.Length - 1);
            }
            return result;
        }
        public string GetStockChangeSQL(decimal num, string taskID, string stockID, string type,string flag)
        {
            string strsql = "";
            taskID = EscapeSql(taskID);
            type = EscapeSql(type);
            stockID = EscapeSql(stockID);
            // With flag "0" the current stock num and tasknum are recorded as the before-values.
            // Any other flag records 0 for both; a new row's id given as "(select max(ID) from wh_stock)" stays unquoted.
            if (flag == "0")
            {
                // Copies the stock row into wh_stock_changeinfo, with num as cnum, taskID as
                // ordercode and type as type. DODATE and dotime come from the server clock as
                // yyyy-mm-dd and hh:mi:ss through CONVERT styles 120 and 8.
                strsql = "insert into wh_stock_changeinfo( stockID,ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,ynum,cnum,producedate,expirydate, producenum,custcode,ordercode,type,DODATE,dotime,ytasknum,producenum_in,producenum_pro,producenum_supplier,ContainerType,ContainerCnt,ripeness)  select id,ownercode,warehousecode ,storagecode ,palletcode ,storagetype,inbatch ,invcode ,num,"
                      + num + ",producedate,expirydate ,producenum, custcode,'" + taskID + "','" + type + "',CONVERT(varchar(10),GETDATE(),120),CONVERT(varchar(10),GETDATE(),8),tasknum,producenum_in,producenum_pro,producenum_supplier,ContainerType,ContainerCnt,ripeness from wh_stock where ID  = '" + stockID + "'";

            }
            else
            {
                strsql = "insert into wh_stock_changeinfo( stockID,ownercode,warehousecode,storagecode,palletcode,storagetype,inbatch,invcode,ynum,cnum,producedate,expirydate, producenum,custcode,ordercode,type,DODATE,dotime,ytasknum,producenum_in,producenum_pro,producenum_supplier,ContainerType,ContainerCnt,ripeness)  select id,ownercode,warehousecode ,storagecode ,palletcode ,storagetype,inbatch ,invcode ,0,"
                      + num + ",producedate,expirydate ,producenum, custcode,'" + taskID + "','" + type + "',CONVERT(varchar(10),GETDATE(),120),CONVERT(varchar(10),GETDATE(),8),0,producenum_in,producenum_pro,producenum_supplier,ContainerType,ContainerCnt,ripeness from wh_stock where ID  = " + (stockID == "(select max(ID) from wh_stock)" ? stockID : "'" + stockID + "'");
            }
            return strsql;
        }
        public string GetMD5(string input)
        {
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();//实例化一个md5对像

            // Encoding.Default depends on the platform, so the same input can hash differently on
            // machines whose default encoding differs, above all for non-ASCII text.
            byte[] buffer = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(input));
            //加密后是一个字节类型的数组，这里要注意编码UTF8/Unicode等的选择　　
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < buffer.Length; i++)
            {
                sb.Append(buffer[i].ToString("x2")); //加密结果"x2"结果为32位,"x3"结果为48位,"x4"结果为64位
                //注意ToString()也能转换但不可以传入字母确定位的类型
            }

            return sb.ToString();
        }
        public string GetHandSerial()
        {
            // The first successful lookup is kept in WmsImpl.HandSerialS. While it is still empty,
            // every call queries WMI again.
            if (WmsImpl.HandSerialS != string.Empty)
            {
                return WmsImpl.HandSerialS;
            }
            else
            {
                string strRet = string.Empty;
                //程序开始
                try
                {

                    ManagementClass mcD = new ManagementClass("Win32_DiskDrive");
                    ManagementObjectCollection moReturnD = mcD.GetInstances();
                    string strD;
                    foreach (ManagementObject mo in moReturnD)
                    {
                        strD = (string)mo.Properties["InterfaceType"].Value;
                        // Only the model of the first disk reporting an IDE interface is used. If
                        // there is none, the result is empty and nothing is cached.
                        if (strD == "IDE")
                        {
                            strRet = (string)mo.Properties["Model"].Value;
                            WmsImpl.HandSerialS = strRet;
                            break;

                        }
                    }
                    moReturnD = null;
                    mcD = null;

                    //程序结束
                }
                catch
                {
                }
                finally
                {
                }


                // Any WMI failure is swallowed and gives an empty string.
                return strRet;
            }

        }

        public string GetCPUSerial()
        {
            if (WmsImpl.CPUSerialS != string.Empty)
            {
                return WmsImpl.CPUSerialS;
            }
            string strCPU = string.Empty;
            ManagementClass mc = new ManagementClass("Win32_Processor");
            ManagementObjectCollection moc2 = mc.GetInstances();
            foreach (ManagementObject mo in moc2)
            {
                // Only the first processor returned is read. Unlike in GetHandSerial, WMI errors
                // here reach the caller.
                strCPU = mo["ProcessorId"].ToString();
                WmsImpl.CPUSerialS = strCPU;
                break;
            }
            mc.Dispose();
            moc2.Dispose();
            return strCPU;
        }
        public string GetMcAddress()
        {
            if (WmsImpl.MCAddressS != string.Empty)
            {
                return WmsImpl.MCAddressS;
            }
            else
            {
                ManagementObjectSearcher query = new ManagementObjectSearcher("select * from Win32_NetworkAdapterConfiguration");
                foreach (ManagementObject mo in query.Get())
                {
                    // The first IP-enabled adapter supplies the MAC address. If none is found, the
                    // empty result is not cached.
                    if (Convert.ToBoolean(mo["ipEnabled"]) == true)
                    {
                        WmsImpl.MCAddressS = IfNull(mo["MACAddress"]);
                        return WmsImpl.MCAddressS;
                    }
                }
                return string.Empty;
            }


        }
        public string GetSerial(int times,string dbid)
        {
            string HandSerial = GetHandSerial();
            HandSerial = string.Empty;
            string CPUSerial = GetCPUSerial();
            string MCAddress = GetMcAddress();
            // The serial uses the fixed type "SVR" together with the CPU ID, the MAC address and
            // the given dbid.
            return GetSerial(HandSerial, CPUSerial, MCAddress, "SVR", times, dbid);


        }
        public string GetSerial(string HandSerial, string CPUSerial, string MCAddress, string type, int times, string dbid)
        {
            // PID binds the result to the project ID and dbid through a fixed suffix.
            string PID = GetMD5(WmsImpl.projectID + dbid + "<SERIAL_SALT>");
            string SerialNO = GetMD5(PID + type + MCAddress
                + CPUSerial + HandSerial);
            // Each extra round rehashes PID plus the previous hash. times = 3 gives the first hash
            // and two more rounds, while times of 1 or less gives only the first hash.
            for (int i = 1; i < times; i++)
            {
                SerialNO = GetMD5(PID + SerialNO);
            }
            return SerialNO;
        }
    }
}
