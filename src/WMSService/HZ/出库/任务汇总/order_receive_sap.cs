/*
 * Pulls staged ERP orders for one warehouse into the WMS tables: purchase orders go to po_order_h
 * and po_order_b, SH.01 sales orders go to so_order_h_pre and so_order_b_pre, and JN01 orders go
 * to so_transowner_h and so_transowner_b. Each public receive method reads its sm_hzlock row,
 * returns early when the status is "Y", calls SetLock with true, runs the matching create_order_*
 * method, and calls SetLock with false on the exit paths that follow. A create_order_* method
 * first moves ready staged headers to a '-' status, then reads those rows back and checks each
 * order against master data. A failed check writes remark_receive on the staged header and moves
 * on, while a passing order is copied, marked 'H', logged and committed on its own. Results return
 * as a status code and message pair, with rejection reasons joined by "@@".
 */
using System ;
using System.Collections ;
using System.Collections.Generic ;
using System.Data.Odbc ;
using System.Security.Cryptography ;
using System.Web ;
namespace WMSService.HZ.出库.任务汇总
{
	/// <summary>
	/// Receives staged ERP orders for one warehouse. Each public entry point checks its row in
	/// sm_hzlock, sets the lock, runs one create_order_* pass, and then clears the lock again.
	/// Results come back as a two-element array. Element 0 is "0" for success, "1" when orders were
	/// rejected, "2" for a warning or "already running", and "-1" for a hard error. Element 1 holds
	/// the message text.
	/// </summary>
	public class order_receive_sap: HzTemplet
	{
		/// <summary>
		/// Passed together with an exception's stack trace to getErrorRowNow, and the result is
		/// included in each exception message built by the catch blocks of this class.
		/// </summary>
		private String FileName = "order_receive_sap.cs" ;
		private String _sqlConditon = String . Empty ;
		private String s004 = string . Empty;
		private String s041 = string . Empty;
		private String s042 = string . Empty;
		private String s043 = string . Empty;
		private String s062 = string . Empty;
		/// <summary>
		/// Set from the argument by So_Receive_New and So_Receive_JN. Every method in this class
		/// also takes a p_warehousecode parameter, and that parameter hides this field, so the SQL
		/// inside those methods always uses the argument value.
		/// </summary>
		private String p_warehousecode = string . Empty;
		/// <summary>
		/// Receives the ordertime column of the warehouse's sm_ordertime row. So_Receive_New and
		/// So_Receive_JN store it before they call their create method.
		/// </summary>
		private String t_ordertime = string . Empty;
		private Int32 n = 0 ;

		private static String SqlEscape ( String value )
		{
			// Doubles single quotes so the value can sit inside a quoted SQL literal; for example
			// O'K becomes O''K. A null value is returned unchanged.
			return value == null ? value : value . Replace ( "'" , "''" ) ;
		}

		#region 采购入库订单接收
		/// <summary>
		/// Entry point for purchase-order receiving under lock code 23. It reads the lock status,
		/// returns "2" when the status is "Y", takes the lock, and then hands off to
		/// create_order_Po. After that call the lock is released once more, and a failed release
		/// turns a success into warning "2". Unlike the sales entry points, it reads no
		/// sm_ordertime row before receiving.
		/// </summary>
		public String[] Po_Receive (String p_warehousecode , String DBNo , String Language )
		{
			String[] v = new String[2] ;
			String sql = String . Empty ;
			// The same code "23" is also written as a literal in the status query below, so a
			// change to the lock code has to touch both places.
			lockNum = "23" ;
			String runningStatus = string . Empty ;
			// An empty warehouse code still reaches this query. It is only turned away after the
			// lock is taken, which is why that branch has to release the lock.
			sql = "select status from sm_hzlock where lockcode ='" + "23" + "' and warehousecode ='" + SqlEscape ( p_warehousecode ) + "' " ;
			String[,] queryResult = base . _WMSService . _QueryData ( sql , DBNo ) ;
			// As _QueryData is used throughout this file, [0,0] is "0" when rows were found, "1"
			// when none were, and "-1" on error, with the error text in [0,1]. Data rows start at
			// index 1. Here "1" means no lock row is set up for code 23 in this warehouse.
			if ( queryResult [ 0 , 0 ] . Equals ( "1" ) )
			{
				v [ 0 ] = "1" ;
				// The message is the text that GetPointInfo returns for the given key, Language
				// and DBNo. The same lookup supplies the other localized messages in this class.
				v [ 1 ] = base . GetPointInfo ( "Sys_RKDDJS_NoLock" , Language , DBNo ) ;
				return v ;
			}
			else if ( queryResult [ 0 , 0 ] . Equals ( "-1" ) )
			{
				v [ 0 ] = "1" ;
				// The looked-up text is used as a format string, so any {0} and {1} placeholders
				// in it receive the SQL and the error text from [0,1]. This branch reports a
				// failed lock query with status "1", not "-1".
				v [ 1 ] = string . Format ( base . GetPointInfo ( "Sys_DDJS_QueryLockError" , Language , DBNo ) , sql , queryResult [ 0 , 1 ] ) ;
				return v ;
			}
			else
			{
				// Row 1, column 0 is the status column of the lock row. "Y" means another receive
				// run for this lock code currently holds it.
				runningStatus = queryResult [ 1 , 0 ] ;
				//运行状态检测
				if ( runningStatus == "Y" )
				{
					// No lock is set or cleared on this path, so the other run's "Y" status is
					// left exactly as it was.
					v [ 0 ] = "2" ;
					v [ 1 ] = base . GetPointInfo ( "Sys_IsRunning" , Language , DBNo ) ;
					return v ;
				}
				else
				{
					// The lock is taken before the empty-warehouse check. Every early return after
					// this point must therefore clear the lock again, or the next run will see "Y"
					// and refuse to start.
					String[] strReturn1 = SetLock ( p_warehousecode , true , DBNo ) ;
					// If taking the lock fails, SetLock's own two-element result goes back to the
					// caller unchanged and no release is attempted.
					if ( strReturn1 [ 0 ] != "0" ) return strReturn1 ;
					if ( p_warehousecode == string . Empty )
					{
						SetLock ( p_warehousecode , false , DBNo ) ;
						v [ 0 ] = "1" ;
						v [ 1 ] = base . GetPointInfo ( "Public_WarehouseCodeNotEmpty" , Language , DBNo ) ;
						return v ;
					}
					// create_order_Po clears the lock itself on its failure and empty paths. The
					// second clear below also runs after success, so the lock ends up released on
					// every path through here.
					try
					{
						// The result of create_order_Po replaces the array that was built at the
						// top. Its code is "0", "1" or "-1", and its message may hold several
						// "@@"-joined reasons.
						v = create_order_Po ( p_warehousecode , DBNo , Language ) ;
					}
					catch ( Exception ex )
					{
						// An exception from create_order_Po, including one thrown by conn.Open
						// before that method's own try block, ends up here. The new array replaces
						// any partial result.
						v = new String[2] ;
						v [ 0 ] = "-1" ;
						v [ 1 ] = "汇总失败:" + getErrorRowNow ( ex . StackTrace , FileName ) + "\r\n 错误信息:" + ex . Message ;
					}
					// This release runs after a normal return and after a caught exception alike.
					// Its own result decides whether v is downgraded below.
					String[] strReturn2 = SetLock ( p_warehousecode , false , DBNo ) ;
					if ( strReturn2 [ 0 ] != "0" )
					{
						//注意,汇总文件取消文件锁定失败后,要返回汇总失败或汇总警告,否则wcs侧的数据将会出现重复
						if ( v [ 0 ] == "0" )
						{
							// For example, if create_order_Po returns ["0","汇总成功"] and the release
							// fails with text E, the caller receives ["2","汇总成功 \r\nE"].
							v [ 0 ] = "2" ;
							v [ 1 ] += " \r\n" + strReturn2 [ 1 ] ;
						}
						else
						{
							// A "1" or "-1" code is kept as it is and only the release error is
							// appended, so a rejected or failed run stays recognisable to the
							// caller.
							v [ 1 ] += " \r\n" + strReturn2 [ 1 ] ;
						}
					}
					else
					{
						//汇总成功
						if ( v [ 0 ] == "0" )
						{
							// When nothing was rejected, any accumulated text is replaced by a
							// plain success message. When orders were rejected, v keeps "1" and
							// the joined reasons.
							v [ 0 ] = "0" ;
							// This also replaces the empty-batch message from create_order_Po,
							// because that path returns code "0" as well.
							v [ 1 ] = "汇总成功" ;
						}
					}
					return v ;
				}
			}
		}

		/// <summary>
		/// Moves purchase orders for factory 4120 from po_order_h_sap into po_order_h and
		/// po_order_b. The order is claimed first, then each claimed order runs through the checks
		/// in turn. The first failing check stores its reason in remark_receive and skips the
		/// order. An order that passes every check is copied and marked 'H'. Each order is
		/// committed on its own, so earlier orders stay received even if a later one fails.
		/// </summary>
		public String[] create_order_Po ( String p_warehousecode , String DBNo , String Language )
		{
			// Rejections set v[0] to "1" and append to v[1]. Hard errors overwrite both entries
			// and return at once, dropping any reasons collected so far.
			String[] v = new String[2] ;
			v [ 0 ] = "0" ;
			v [ 1 ] = "" ;
			// Each rejection reason is appended to v[1] followed by "@@". The caller can split on
			// it, for example "A@@B@@".
			String reErrorDivision = "@@" ;
			String sql = String . Empty ;
			//将被汇总的订单置为'预处理'状态
			sql = "" ;
			// This claims the batch by moving status '1' to '-'. The select below and the final
			// 'H' update both filter on '-', so rows staged after this statement wait for the next
			// run.
			sql += " update po_order_h_sap set orderstatus ='-',hz_date = convert(varchar(10),getdate(),121), hz_time = convert(varchar(10),getdate(),8) where id in ( select id from po_order_h_sap  where " ;
			// Only rows still at orderstatus '1' in this warehouse and factory are claimed. Style
			// 121 cut to ten characters stamps hz_date as yyyy-mm-dd, and style 8 stamps hz_time
			// as hh:mi:ss.
			sql += "  orderstatus ='1' " ;
			sql += "  and warehousecode = '" + SqlEscape ( p_warehousecode ) + "' and factory='4120' " ;
			sql += " ) " ;
			// The claim runs through ExecSQL rather than odbcConnEx, so it takes effect before any
			// order is looked at. Because the select below reads every '-' row, rows left at '-'
			// by an earlier run that stopped early are picked up again here.
			String[] strReturn = base . _WMSService . ExecSQL ( sql , DBNo ) ;
			// Nothing is held open at this point, so a failure only needs the lock cleared.
			if ( strReturn [ 0 ] . Equals ( "-1" ) )
			{
				SetLock ( p_warehousecode , false , DBNo ) ;
				v [ 0 ] = "-1" ;
				v [ 1 ] = "入库订单预处理失败,sql语句:" + sql + " 原因:" + strReturn [ 1 ] ;
				return v ;
			}

			//查询要被处理的订单
			sql = "" ;
			// These columns feed the checks. ownercode and erp_corp drive the owner test, erp_corp
			// and erp_warehouseid drive the area mapping, billtype and custcode are looked up in
			// master data, and filename keys every staged-line lookup.
			sql += " select  ordercode,custcode,billtype,ownercode,erp_corp,erp_warehouseid,filename from po_order_h_sap " ;
			sql += "  where warehouseCode='" + SqlEscape ( p_warehousecode ) + "' and orderstatus='-' and factory='4120' " ;
			// Orders are processed oldest first, and by code within the same date.
			sql += "  order by orderdate,ordercode" ;
			//处理每个被汇总的订单
			using ( OdbcConnection conn = base . _WMSService . OpenConnection ( _DBNo ) )
			{
				// If OpenConnection returns null, the whole loop is skipped. In that case the
				// claimed rows stay at '-' and the method reports success.
				if ( conn != null )
				{
					// This call sits outside the try block below, so an exception from Open leaves
					// the method and is handled by the catch in Po_Receive.
					conn . Open ( ) ;
					// All remark updates, inserts, Commits and Rollbacks in the loop go through
					// this one wrapper. The checks instead read through
					// base._WMSService._QueryData.
					using ( OdbcConnEx odbcConnEx = new OdbcConnEx ( conn ) )
					{
						try
						{
							List<Hashtable> _List = odbcConnEx . QueryData ( sql ) ;
							// A null list means the query failed, while an empty list means there
							// is nothing to receive. The two cases are reported differently.
							if ( _List == null )
							{
								//'查询失败，重置锁
								SetLock ( p_warehousecode , false , DBNo ) ;
								conn . Close ( ) ;
								v [ 0 ] = "-1" ;
								v [ 1 ] = "入库订单接收，汇总出错,查询预处理订单失败,sql语句:" + sql ;
								return v ;
							}
							//如果没有要汇总的订单返回
							if ( _List . Count == 0 )
							{
								//'查询为0，不用做下面的操作,重置锁
								SetLock ( p_warehousecode , false , DBNo ) ;
								v [ 0 ] = "0" ;
								v [ 1 ] = "没有需要接收的入库订单" ;
								return v ;
							}

							// The checks run in this order: duplicate code, owner against ERP
							// corp, corp and area mapping, bill type, customer, lines present,
							// dates for bill type 9, item master, and item properties. After those
							// come the inserts.
							foreach ( Hashtable table in _List )
							{
								String ordercode = _pf . IfNull ( table [ "ordercode" ] ) ;
								String custcode = _pf . IfNull ( table [ "custcode" ] ) ;//客商编码
								String billtype = _pf . IfNull ( table [ "billtype" ] ) ;//单据类型
								String ownercode = _pf . IfNull ( table [ "ownercode" ] ) ; //业务类型
								String stergCode = _pf . IfNull ( table [ "erp_corp" ] ) ; //ERP账套
								String storeCode = _pf . IfNull ( table [ "erp_warehouseid" ] ) ;//ERP库区
								String filename = _pf . IfNull ( table [ "filename" ] ) ;//SAP文件名
								String err_ordercode = string . Empty ;
								//判断订单是否已存在
								sql = "select ordercode from po_order_h where ordercode='" + SqlEscape ( ordercode ) + "'" ;
								String[,] test = base . _WMSService . _QueryData ( sql , DBNo ) ;
								// A code already in po_order_h is rejected rather than inserted a
								// second time. The duplicate test uses ordercode only, not
								// filename.
								if ( test [ 0 , 0 ] . Equals ( "0" ) )
								{
									String temp = "订单" + ordercode + "已存在,无法接收" ;
									v [ 0 ] = "1" ;
									v [ 1 ] += temp + reErrorDivision ;
									// Rejection remarks are keyed by ordercode and filename,
									// because the same code can arrive in more than one staged
									// file.
									odbcConnEx . commandText = "update po_order_h_sap set remark_receive ='" + SqlEscape ( temp ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "'" ;
									odbcConnEx . ExecuteScalar ( ) ;
									// This commits just the remark, so the reason is kept even if
									// a later order aborts the run.
									odbcConnEx . Commit ( ) ;
									continue ;
								}
								else if ( test [ 0 , 0 ] . Equals ( "-1" ) )
								{
									// Nothing has yet been written through odbcConnEx for this
									// order, so the method stops without a rollback. Claimed rows
									// that the loop has not reached stay at '-'.
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总失败:查询单据是否存在出错,sql语句:" + sql + " 原因:" + test [ 0 , 1 ] ;
									return v ;
								}
								//判断订单货主是否与ERP账套一致
								if ( ownercode != stergCode )
								{
									String temp = "订单" + ordercode + "的货主" + ownercode + "与ERP账套" + stergCode + "不一致" ;
									v [ 0 ] = "1" ;
									v [ 1 ] += temp + reErrorDivision ;
									odbcConnEx . commandText = "update po_order_h_sap set remark_receive ='" + SqlEscape ( temp ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "'" ;
									odbcConnEx . ExecuteScalar ( ) ;
									odbcConnEx . Commit ( ) ;
									continue ;
								}
								//判断订单ERP账套与ERP库区是否有维护对应关系
								sql = "select areacode from bd_erpstoretoarea where erp_corp='" + SqlEscape ( stergCode ) + "' and erp_warehouseid='" + SqlEscape ( storeCode ) + "' and  warehousecode='" + SqlEscape ( p_warehousecode ) + "'" ;
								String[,] erpareadiffResult = base . _WMSService . _QueryData ( sql , DBNo ) ;
								if ( erpareadiffResult [ 0 , 0 ] . Equals ( "1" ) )
								{
									String temp = "订单" + ordercode + "的ERP账套" + stergCode + "和ERP库区" + storeCode + "未维护对应关系" ;
									v [ 0 ] = "1" ;
									v [ 1 ] += temp + reErrorDivision ;
									odbcConnEx . commandText = "update po_order_h_sap set remark_receive ='" + SqlEscape ( temp ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "'" ;
									odbcConnEx . ExecuteScalar ( ) ;
									odbcConnEx . Commit ( ) ;
									continue ;
								}
								else if ( erpareadiffResult [ 0 , 0 ] . Equals ( "-1" ) )
								{
									// The rollback only undoes uncommitted work for the current
									// order. Orders committed earlier in the loop stay received.
									odbcConnEx . Rollback ( ) ;
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总出错,查询订单" + ordercode + "ERP账套" + stergCode + "与ERP库区" + storeCode + "对应关系失败,sql语句:" + sql + " 原因:" + erpareadiffResult [ 0 , 1 ] + "\r\n" ;
									return v ;
								}

								//3单据类型是否存在
								sql = "select isnull(auditflag,'N'),isnull(isflag,'N') from bd_billtype_b where billid ='" + SqlEscape ( billtype ) + "' and billtype in ('D','C') " ;
								String[,] billtypeResult = base . _WMSService . _QueryData ( sql , DBNo ) ;
								if ( billtypeResult [ 0 , 0 ] . Equals ( "1" ) )
								{
									String temp = "订单" + ordercode + "单据类型" + billtype + "不存在" ;
									v [ 0 ] = "1" ;
									v [ 1 ] += temp + reErrorDivision ;
									odbcConnEx . commandText = "update po_order_h_sap set remark_receive ='" + SqlEscape ( temp ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "'" ;
									odbcConnEx . ExecuteScalar ( ) ;
									odbcConnEx . Commit ( ) ;
									//单据类型不存在,循环下一个单据
									continue ;
								}
								else if(billtypeResult [0, 0].Equals("0"))
								{
									//判断单据是否被停用
									if ( billtypeResult [ 1 , 1 ] . Equals ( "N" ) )
									{
										String temp = "订单" + ordercode + "单据类型" + billtype + "已停用" ;
										v [ 0 ] = "1" ;
										v [ 1 ] += temp + reErrorDivision ;
										odbcConnEx . commandText = "update po_order_h_sap set remark_receive ='" + SqlEscape ( temp ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "'" ;
										odbcConnEx . ExecuteScalar ( ) ;
										odbcConnEx . Commit ( ) ;
										//单据类型已停用,循环下一个单据
										continue ;
									}
								}
								else
								{
									// Any status other than "0" or "1" ends up here and ends the
									// run. This branch does not call Rollback, because no writes
									// for this order have been issued yet.
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总失败:查询单据类型" + billtype + "的主档出错,sql语句:" + sql + " 原因:" + billtypeResult [ 0 , 1 ] ;
									return v ;
								}

								//4客商是否已维护
								sql = "select id from bd_customerinfo where custcode='" + SqlEscape ( custcode ) + "'" ;
								test = base . _WMSService . _QueryData ( sql , DBNo ) ;
								if ( test [ 0 , 0 ] . Equals ( "1" ) )
								{
									String temp = "订单" + ordercode + "客商" + custcode + "未维护主档信息" ;
									v [ 0 ] = "1" ;
									v [ 1 ] += temp + reErrorDivision ;
									odbcConnEx . commandText = "update po_order_h_sap set remark_receive ='" + SqlEscape ( temp ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "'" ;
									odbcConnEx . ExecuteScalar ( ) ;
									odbcConnEx . Commit ( ) ;
									//客商未维护,循环下一个单据
									continue ;
								}
								else if ( test [ 0 , 0 ] . Equals ( "-1" ) )
								{
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总失败:查询客商" + custcode + "的主档出错,sql语句:" + sql + " 原因:" + test [ 0 , 1 ] ;
									return v ;
								}

								//5订单表体是否有数据
								sql = "select id from po_order_b_sap  where ordercode='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "'" ;
								test = base . _WMSService . _QueryData ( sql , DBNo ) ;
								if ( test [ 0 , 0 ] . Equals ( "1" ) )
								{
									String temp = "订单" + ordercode + "没有订单明细信息" ;
									v [ 0 ] = "1" ;
									v [ 1 ] += temp + reErrorDivision ;
									odbcConnEx . commandText = "update po_order_h_sap set remark_receive ='" + SqlEscape ( temp ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "'and filename='" + SqlEscape ( filename ) + "'" ;
									odbcConnEx . ExecuteScalar ( ) ;
									odbcConnEx . Commit ( ) ;
									continue ;
								}
								else if ( test [ 0 , 0 ] . Equals ( "-1" ) )
								{
									odbcConnEx . Rollback ( ) ;
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总出错,查询订单" + ordercode + "明细信息失败,sql语句:" + sql + " 原因:" + test [ 0 , 1 ] + "\r\n" ;
									return v ;
								}

								//6订单中商品生产日期与到期日期合法性
								sql = "select invcode+',' from po_order_b_sap  where ordercode='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' and "
									+ " (select top 1 billtype from po_order_h_sap where ordercode = po_order_b_sap.ordercode and filename=po_order_b_sap.filename)='9' and " //如果是9货主码的订单
									+ " ( " //商品生产日期与到期日期格式不合法
									+ " ((isnull(producedate,'') not in ('','00000000') and isdate(producedate)='0') or (isnull(expirydate,'') not in ('','00000000') and isdate(expirydate)='0')) "
									+ " ) for xml path('')" ;
								// FOR XML PATH('') joins the matching invcodes into one string,
								// such as "A01,B02,", which comes back in row 1.
								test = base . _WMSService . _QueryData ( sql , DBNo ) ;
								if ( test [ 0 , 0 ] . Equals ( "0" ) )
								{
									// This drops the trailing comma, so "A01,B02," becomes
									// "A01,B02".
									String temp = "订单" + ordercode + "中以下编码对应的生产日期或到日期不合法" + test [ 1 , 0 ] . Substring ( 0 , test [ 1 , 0 ] . Length - 1 ) ;
									v [ 0 ] = "1" ;
									v [ 1 ] += temp + reErrorDivision ;
									odbcConnEx . commandText = "update po_order_h_sap set remark_receive ='" + SqlEscape ( temp ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "'" ;
									odbcConnEx . ExecuteScalar ( ) ;
									odbcConnEx . Commit ( ) ;
									continue ;
								}
								else if ( test [ 0 , 0 ] . Equals ( "-1" ) )
								{
									odbcConnEx . Rollback ( ) ;
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总出错,查询订单" + ordercode + "明细信息失败,sql语句:" + sql + " 原因:" + test [ 0 , 1 ] + "\r\n" ;
									return v ;
								}

								//7检测商品基础信息是否存在
								sql = "select invcode+',' from po_order_b_sap where ordercode='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' and "
									+ " not exists (select invcode from bd_inventoryinfo where invcode=po_order_b_sap.invcode) for xml path('')" ;
								test = base . _WMSService . _QueryData ( sql , DBNo ) ;
								if ( test [ 0 , 0 ] . Equals ( "0" ) )
								{
									// The item list is built the same way as the date check, with
									// the trailing comma removed.
									String temp = "订单" + ordercode + "中以下商品未维护主档信息：" + test [ 1 , 0 ] . Substring ( 0 , test [ 1 , 0 ] . Length - 1 ) ;
									v [ 0 ] = "1" ;
									v [ 1 ] += temp + reErrorDivision ;
									// Unlike the other rejections, this remark update matches on
									// ordercode alone.
									odbcConnEx . commandText = "update po_order_h_sap set remark_receive ='" + SqlEscape ( temp ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "'" ;
									odbcConnEx . ExecuteScalar ( ) ;
									odbcConnEx . Commit ( ) ;
									continue ;
								}
								else if ( test [ 0 , 0 ] . Equals ( "-1" ) )
								{
									odbcConnEx . Rollback ( ) ;
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总出错,检测订单" + ordercode + "商品基础信息是否存在失败,sql语句:" + sql + " 原因:" + test [ 0 , 1 ] + "\r\n" ;
									return v ;
								}


								//8检测商品物流属性信息是否存在
								sql = "select invcode+',' from po_order_b_sap where ordercode='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' and "
									+ " not exists (select invcode from bd_inventory_property where invcode=po_order_b_sap.invcode and warehousecode='" + SqlEscape ( p_warehousecode ) + "' ) for xml path('')" ;
								test = base . _WMSService . _QueryData ( sql , DBNo ) ;
								if ( test [ 0 , 0 ] . Equals ( "0" ) )
								{
									String temp = "订单" + ordercode + "中以下商品未维护物流属性信息：" + test [ 1 , 0 ] . Substring ( 0 , test [ 1 , 0 ] . Length - 1 ) ;
									v [ 0 ] = "1" ;
									v [ 1 ] += temp + reErrorDivision ;
									odbcConnEx . commandText = "update po_order_h_sap set remark_receive ='" + SqlEscape ( temp ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "'" ;
									odbcConnEx . ExecuteScalar ( ) ;
									odbcConnEx . Commit ( ) ;
									continue ;
								}
								else if ( test [ 0 , 0 ] . Equals ( "-1" ) )
								{
									odbcConnEx . Rollback ( ) ;
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总出错,检测订单" + ordercode + "商品基础信息是否存在失败,sql语句:" + sql + " 原因:" + test [ 0 , 1 ] + "\r\n" ;
									return v ;
								}

								//插入订单主表
								sql = "insert into po_order_h (warehousecode,ownercode,ordercode,orderdate,ordertime,receivetdate,receivettime,custcode,billtype,orderstatus,makercode,makername,erp_corp,erp_warehouseid,erp_orderID,printstatus,iprintcount,receiptcount,ordertype,fordercount,isback,isFromDS,ispay,remark,deliverycode,custname,filename) "
									+ "select warehousecode,ownercode,ordercode,orderdate,ordertime,convert(varchar(10),getdate(),120),convert(varchar(8),getdate(),114),custcode,billtype,'0',makercode,makername,erp_corp,erp_warehouseid,erp_orderID,printstatus,iprintcount,receiptcount,ordertype,fordercount,'N','N','N',remark,deliverycode,custname,filename from  po_order_h_sap where ordercode='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' and warehousecode='" + SqlEscape ( p_warehousecode ) + "'" ;
								odbcConnEx . commandText = sql ;
								odbcConnEx . ExecuteScalar ( ) ;
								//插入订单表体
								sql = "insert into po_order_b(ordercode,invcode,invname,invspec,unitcode,inprice,ordernum,producenum,producedate,expirydate,samplestatus,erp_order_bid,minproducedate,taxprice,taxrate,fproductno,filename) "
									+ "select ordercode,invcode,invname,invspec,unitcode,isnull(inprice,0) as inprice,ordernum,case when producenum='00000000' then '' else producenum end,case when producedate='00000000' then '' else producedate end,case when expirydate='00000000' then '' else expirydate end,samplestatus,erp_order_bid,minproducedate,taxprice,taxrate,fproductno,filename from po_order_b_sap where ordercode='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "'" ;
								odbcConnEx . commandText = sql ;
								odbcConnEx . ExecuteScalar ( ) ;
								//修改FTP订单为'已汇总'状态
								sql = "update po_order_h_sap set orderstatus='H',remark_receive='' where ordercode='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "'  and orderstatus='-'  and warehousecode = '" + SqlEscape ( p_warehousecode ) + "'" ;
								odbcConnEx . commandText = sql ;
								odbcConnEx . ExecuteScalar ( ) ;
								//详细日志
								odbcConnEx . commandText = GetOrderOpationSQL ( ordercode , "入库订单" , "接收至WMS" , "" , p_warehousecode ) ;
								odbcConnEx . ExecuteScalar ( ) ;
								// The header, lines, status change and log entry are committed
								// together for this order.
								odbcConnEx . Commit ( ) ;

								//循环下一个关联订单
							}
						}
						catch ( Exception ex )
						{
							// A thrown exception rolls back only the current order's uncommitted
							// statements. The message includes the last SQL text that was built.
							odbcConnEx . Rollback ( ) ;
							SetLock ( p_warehousecode , false , DBNo ) ;
							v [ 0 ] = "-1" ;
							v [ 1 ] = "汇总失败,抛出异常:" + getErrorRowNow ( ex . StackTrace , FileName ) + "\r\n 错误信息:" + ex . Message + "\r\n sql语句:" + sql ;
							return v ;
						}
					}
				}
			}

			// v[1] is still empty only when no order was rejected.
			if ( v [ 0 ] == "0" && v [ 1 ] == "" )
			{
				v [ 1 ] = "汇总成功" ;
			}
			return v ;
		}
		#endregion 采购入库订单接收

		/// <summary>
		/// Entry point for SH.01 sales orders under lock code 12. It loads the per-warehouse
		/// order-time row before calling create_order_So_SH.
		/// </summary>
		public String[] So_Receive_New ( String p_warehousecode , String DBNo , String Language )
		{
			// In this method the separator only joins a failed release message onto v[1] at the
			// end.
			String reErrorDivision = "@@" ;
			String[] v = new String[2] ;
			// This stores the warehouse code and DBNo on the instance, and create_order_So_SH
			// opens its connection with _DBNo.
			this . p_warehousecode = p_warehousecode ;
			// The status query below repeats the same "12" literal, so the two must be kept in
			// step.
			lockNum = "12" ;
			_DBNo = DBNo ;
			String sql = String . Empty ;
			String runningStatus = string . Empty ;
			//判断锁定状态
			try
			{
				// Unlike in Po_Receive, the lock check sits inside the try. An exception from the
				// status query onward therefore reaches the catch below, which calls SetLock with
				// false.
				sql = "select status from sm_hzlock where lockcode ='" + "12" + "' and warehousecode ='" + SqlEscape ( p_warehousecode ) + "' " ;
				String[,] queryResult = base . _WMSService . _QueryData ( sql , DBNo ) ;
				if ( queryResult [ 0 , 0 ] . Equals ( "1" ) )
				{
					v [ 0 ] = "1" ;
					v [ 1 ] = base . GetPointInfo ( "Sys_DDJS_NoLock" , Language , DBNo ) ;
					return v ;
				}
				else if ( queryResult [ 0 , 0 ] . Equals ( "-1" ) )
				{
					v [ 0 ] = "1" ;
					v [ 1 ] = string . Format ( base . GetPointInfo ( "Sys_DDJS_QueryLockError" , Language , DBNo ) , sql , queryResult [ 0 , 1 ] ) ;
					return v ;
				}
				else
				{
					// Row 1, column 0 again holds the lock status, and any value other than "Y"
					// lets the run go ahead.
					runningStatus = queryResult [ 1 , 0 ] ;
					//运行状态检测
					if ( runningStatus == "Y" )
					{
						v [ 0 ] = "2" ;
						v [ 1 ] = base . GetPointInfo ( "Sys_IsRunning" , Language , DBNo ) ;
						return v ;
					}
					String[] strReturn1 = SetLock ( p_warehousecode , true , DBNo ) ;
					if ( strReturn1 [ 0 ] != "0" ) return strReturn1 ;
					if ( p_warehousecode == string . Empty )
					{
						SetLock ( p_warehousecode , false , DBNo ) ;
						v [ 0 ] = "1" ;
						v [ 1 ] = base . GetPointInfo ( "Public_WarehouseCodeNotEmpty" , Language , DBNo ) ;
						return v ;
					}
					//获取接单时间阈值
					sql = "select ordertime,num from sm_ordertime where warehousecode ='" + SqlEscape ( p_warehousecode ) + "' " ;
					String[,] ordertimeresult = base . _WMSService . _QueryData ( sql , DBNo ) ;
					// Without an sm_ordertime row for the warehouse, the receive stops and the
					// lock is released.
					if ( ordertimeresult [ 0 , 0 ] . Equals ( "1" ) )
					{
						SetLock ( p_warehousecode , false , DBNo ) ;
						v [ 0 ] = "1" ;
						v [ 1 ] = base . GetPointInfo ( "Public_JDQZNoExist" , Language , DBNo ) ;
						return v ;
					}
					else if ( ordertimeresult [ 0 , 0 ] . Equals ( "-1" ) )
					{
						SetLock ( p_warehousecode , false , DBNo ) ;
						v [ 0 ] = "-1" ;
						v [ 1 ] = "查询接单时间阈值出错,Sql语句:" + sql + "原因:" + ordertimeresult [ 0 , 1 ] ;
						return v ;
					}
					// The value is stored on the instance rather than passed as an argument to
					// create_order_So_SH.
					t_ordertime = ordertimeresult [ 1 , 0 ] ;
					// A non-numeric num value throws here, and the catch below then clears the
					// lock.
					n = Convert . ToInt32 ( ordertimeresult [ 1 , 1 ] ) ;

					// The result decides the path. "0" falls through past the catch to the final
					// release, and any other code is handled just below.
					String[] b_result = create_order_So_SH ( p_warehousecode , DBNo ) ;
					// A non-zero result is returned as is, after the lock is cleared. Any unlock
					// failure text is appended to it.
					if ( b_result [ 0 ] != "0" )
					{
						// create_order_So_SH does not release the lock on its "1" rejection
						// result, so this call is the only release for rejected runs. On "-1" the
						// lock was already cleared inside, and this is a second clear.
						String[] str_b_returnn2 = SetLock ( p_warehousecode , false , DBNo ) ;
						if ( str_b_returnn2 [ 0 ] != "0" )
						{
							// For example, ["1","R@@"] combined with a failed release E comes back
							// as ["1","R@@ \r\nE"].
							b_result [ 1 ] += " \r\n" + str_b_returnn2 [ 1 ] ;
						}

						return b_result ;
					}
				}
			}
			catch ( Exception ex )
			{
				// Exceptions thrown inside create_order_So_SH outside its inner try, such as those
				// from ExecSQL or conn.Open, also end up here.
				SetLock ( p_warehousecode , false , DBNo ) ;
				v [ 0 ] = "-1" ;
				v [ 1 ] = "汇总失败:" + getErrorRowNow ( ex . StackTrace , FileName ) + "\r\n 错误信息:" + ex . Message ;
				return v ;
			}

			// This is only reached when create_order_So_SH returned "0". An unlock failure then
			// downgrades the result to warning "2", so the caller does not treat the run as clean.
			String[] strReturn2 = SetLock ( p_warehousecode , false , DBNo ) ;
			if ( strReturn2 [ 0 ] != "0" )
			{
				v [ 0 ] = "2" ;
				// On this path v is the fresh array from the top and v[1] was never assigned. The
				// message is therefore the separator followed by the release error, for example
				// "@@E".
				v [ 1 ] += reErrorDivision + strReturn2 [ 1 ] ;
			}
			else
			{
				v [ 0 ] = "0" ;
				// A clean release replaces whatever create_order_So_SH reported, including its
				// empty-batch result, with the plain success text.
				v [ 1 ] = "汇总成功" ;
			}
			return v ;
		}

		/// <summary>
		/// Moves SH.01 sales orders from so_order_h_sap into so_order_h_pre and so_order_b_pre, and
		/// writes a so_order_finish status row for each. Order codes are cut to 10 characters. The
		/// full code is kept in y_ordercode, and the duplicate check uses that column.
		/// </summary>
		public String[] create_order_So_SH ( String p_warehousecode , String DBNo )
		{
			// Unlike create_order_Po, v starts with both entries null. v[0] is set only by
			// rejections, hard errors and the empty-batch path.
			String reErrorDivision = "@@" ;
			String[] v = new String[2] ;
			String sql = String . Empty ;
			//将被汇总的订单置为'预处理'状态
			sql = "" ;
			// The join to the line table claims only headers that have at least one line with the
			// same ordercode. The join ignores filename.
			sql += " update so_order_h_sap set ustatus ='-',hz_date = convert(varchar(10),getdate(),121), hz_time = convert(varchar(10),getdate(),8) where ordercode in("
				+ " select distinct so_order_h_sap.ordercode from so_order_h_sap,so_order_b_sap "
				+ " where so_order_h_sap.ordercode = so_order_b_sap.ordercode and ownercode='SH.01' "
				+ "  and so_order_h_sap.warehousecode = '" + SqlEscape ( p_warehousecode ) + "' and so_order_h_sap.ustatus ='1'  "
				+ "  ) and ustatus ='1' and warehousecode = '" + SqlEscape ( p_warehousecode ) + "' " ;
			// Claimed rows are stamped the same way as purchase orders: yyyy-mm-dd from style 121
			// and hh:mi:ss from style 8.
			String[] strReturn = base . _WMSService . ExecSQL ( sql , DBNo ) ;
			if ( strReturn [ 0 ] . Equals ( "-1" ) )
			{
				SetLock ( p_warehousecode , false , DBNo ) ;
				v [ 0 ] = "-1" ;
				v [ 1 ] = "订单预处理失败,sql语句:" + sql + " 原因:" + strReturn [ 1 ] ;
				return v ;
			}

			//查询要被处理的订单
			sql = "" ;
			// isnull returns '' for a missing prearrivaldate, and the empty-string test in the
			// loop relies on that to choose the receipt-date fallback.
			sql += " select  ordercode,custcode,billtype,isurgent,isgetself,isnull(prearrivaldate,'') prearrivaldate,receipttime,receiptdate,ownercode,filename from so_order_h_sap " ;
			sql += "   where warehouseCode='" + SqlEscape ( p_warehousecode ) + "' and ownercode='SH.01' and ustatus='-' " ;
			// Here orders are processed by code and then time, which differs from the purchase
			// path's date-first order.
			sql += "  order by ordercode,ordertime" ;
			//处理每个被汇总的订单
			using ( OdbcConnection conn = base . _WMSService . OpenConnection ( _DBNo ) )
			{
				if ( conn != null )
				{
					// As in the purchase path, an exception from Open falls outside the inner try
					// and reaches the catch in So_Receive_New.
					conn . Open ( ) ;
					using ( OdbcConnEx odbcConnEx = new OdbcConnEx ( conn ) )
					{
						try
						{
							List<Hashtable> _List = odbcConnEx . QueryData ( sql ) ;
							if ( _List == null )
							{
								//'查询失败，重置锁
								SetLock ( p_warehousecode , false , DBNo ) ;
								conn . Close ( ) ;
								v [ 0 ] = "-1" ;
								v [ 1 ] = "汇总出错,查询预处理订单失败,sql语句:" + sql ;
								return v ;
							}
							//如果没有要汇总的订单返回
							if ( _List . Count == 0 )
							{
								//'查询为0，不用做下面的操作,重置锁
								SetLock ( p_warehousecode , false , DBNo ) ;
								// v[1] is left unset on this path, and only v[0] is meaningful to
								// the caller.
								v [ 0 ] = "0" ;
								return v ;
							}

							// The checks run in this order: duplicate code, line owner, line corp
							// and area mapping, bill type, customer, lines present, item master,
							// and item properties. After those come the inserts, the finish row
							// and the log.
							foreach ( Hashtable table in _List )
							{
								String ordercode = _pf . IfNull ( table [ "ordercode" ] ) ;//订单号
								String custcode = _pf . IfNull ( table [ "custcode" ] ) ;//客商编码
								String billtype = _pf . IfNull ( table [ "billtype" ] ) ;//单据类型
								String isurgent = _pf . IfNull ( table [ "isurgent" ] ) ; //是否加急
								String isgetself = _pf . IfNull ( table [ "isgetself" ] ) ; //是否自提
								String prearrivaldate = _pf . IfNull ( table [ "prearrivaldate" ] ) ; //预到货日期
								String receipttime = _pf . IfNull ( table [ "receipttime" ] ) ; //送达时间
								String receiptdate = _pf . IfNull ( table [ "receiptdate" ] ) ; //送达日期
								String ownercode = _pf . IfNull ( table [ "ownercode" ] ) ; //业务类型
								String filename = _pf . IfNull ( table [ "filename" ] ) ;//SAP文件名
								String date = "" ;
								Int32 a = 1 ;
								DateTime dt0 = DateTime . Now ;
								DateTime dt1 = DateTime . Now ;
								// Before any check runs, a start marker goes to addLog, stamped
								// with the current time in yyyy-MM-dd HH:mm:ss.
								addLog ( ordercode + "*********************开始汇总***********************:" + dt0 . ToString ( "yyyy-MM-dd HH:mm:ss" ) ) ;
								// With no pre-arrival date, the date used is the receipt date plus
								// one day; for example, a receipt date on day D gives D+1
								// formatted as yyyy-MM-dd. A receipt date that cannot be parsed
								// throws, and the catch handles it.
								if ( prearrivaldate == string . Empty )
								{
									DateTime dt = Convert . ToDateTime ( receiptdate ) ;
									date = dt . AddDays ( 1 ) . ToString ( "yyyy-MM-dd" ) ;
								}
								else
								{
									date = prearrivaldate ;
								}

								//判断订单是否已存在
								sql = "select ordercode from so_order_h_pre where y_ordercode='" + SqlEscape ( ordercode ) + "'" ;
								String[,] test = base . _WMSService . _QueryData ( sql , DBNo ) ;
								if ( test [ 0 , 0 ] . Equals ( "0" ) )
								{
									String temp = "订单" + ordercode + "已存在,无法接收" ;
									v [ 0 ] = "1" ;
									v [ 1 ] += temp + reErrorDivision ;
									odbcConnEx . commandText = "update so_order_h_sap set remark_receive ='" + SqlEscape ( temp ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "'" ;
									odbcConnEx . ExecuteScalar ( ) ;
									odbcConnEx . Commit ( ) ;
									continue ;
								}
								else if ( test [ 0 , 0 ] . Equals ( "-1" ) )
								{
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总失败:查询单据是否存在出错,sql语句:" + sql + " 原因:" + test [ 0 , 1 ] ;
									return v ;
								}


								//检测订单表体中的ERP账套是否与订单货主一致
								sql = "select invcode,erp_corp from  so_order_b_sap where ordercode='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' and isnull(erp_corp,'')<>'" + SqlEscape ( ownercode ) + "'" ;
								String[,] erpCorpDiffResult = base . _WMSService . _QueryData ( sql , DBNo ) ;
								if ( erpCorpDiffResult [ 0 , 0 ] . Equals ( "0" ) )
								{
									String erpCorpDiffTips = "" ;
									// Index 0 is the status row, so data rows are read from 1.
									for ( Int32 w = 1 ; w < erpCorpDiffResult . GetLongLength ( 0 ) ; w++ )
									{
										// Every mismatching row adds its own message, so one
										// remark names all offending items rather than only the
										// first.
										erpCorpDiffTips = erpCorpDiffTips + "订单" + ordercode + "中商品" + erpCorpDiffResult [ w , 0 ] + "的ERP账套号" + erpCorpDiffResult [ w , 1 ] + "与订单货主" + ownercode + "不一致" + reErrorDivision ;
									}
									v [ 0 ] = "1" ;
									v [ 1 ] += erpCorpDiffTips ;
									// "@@" is turned into ";" for the stored remark, while v[1]
									// keeps the "@@" separators.
									odbcConnEx . commandText = "update so_order_h_sap set remark_receive ='" + SqlEscape ( erpCorpDiffTips . Replace ( "@@" , ";" ) ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' " ;
									odbcConnEx . ExecuteScalar ( ) ;
									odbcConnEx . Commit ( ) ;
									continue ;
								}
								else if ( erpCorpDiffResult [ 0 , 0 ] . Equals ( "-1" ) )
								{
									odbcConnEx . Rollback ( ) ;
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总出错,查询订单" + ordercode + "的货主" + ownercode + "与明细是否一致失败,sql语句:" + sql + " 原因:" + erpCorpDiffResult [ 0 , 1 ] + "\r\n" ;
									return v ;
								}

								//检测订单表体中的ERP账套+ERP库区是否已对应
								sql = "select distinct erp_corp,erp_warehouseid from so_order_b_sap where ordercode='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' " ;
								String[,] erpStorediffResult = base . _WMSService . _QueryData ( sql , DBNo ) ;
								// A "1" result here means there are no lines for this code and
								// file, so the block is skipped. The line-presence check further
								// down then rejects the order.
								if ( erpStorediffResult [ 0 , 0 ] . Equals ( "0" ) )
								{
									String erpStorediffTips = string . Empty ;
									String tipsresult = string . Empty ;
									// Each distinct corp and area pair is checked. Missing
									// mappings are collected so that one remark lists all of them,
									// while a query error aborts the whole run.
									for ( Int32 w = 1 ; w < erpStorediffResult . GetLongLength ( 0 ) ; w++ )
									{
										sql = "select areacode from bd_erpstoretoarea where erp_corp='" + SqlEscape ( erpStorediffResult [ w , 0 ] ) + "' and erp_warehouseid='" + SqlEscape ( erpStorediffResult [ w , 1 ] ) + "' and  warehousecode='" + SqlEscape ( p_warehousecode ) + "'" ;
										String[,] erpareadiffResult = base . _WMSService . _QueryData ( sql , DBNo ) ;
										if ( erpareadiffResult [ 0 , 0 ] . Equals ( "1" ) )
										{
											// tipsresult only holds the previous text for the
											// concatenation, and continue moves on to the next
											// pair.
											tipsresult = erpStorediffTips ;
											erpStorediffTips = tipsresult + "订单" + ordercode + "明细中ERP账套" + erpStorediffResult [ w , 0 ] + "和ERP库区" + erpStorediffResult [ w , 1 ] + "未维护对应关系" + reErrorDivision ;
											continue ;
										}
										else if ( erpareadiffResult [ 0 , 0 ] . Equals ( "-1" ) )
										{
											odbcConnEx . Rollback ( ) ;
											SetLock ( p_warehousecode , false , DBNo ) ;
											conn . Close ( ) ;
											v [ 0 ] = "-1" ;
											v [ 1 ] = "订单" + ordercode + "汇总出错,查询订单" + ordercode + "ERP账套" + erpStorediffResult [ w , 0 ] + "与ERP库区" + erpStorediffResult [ w , 1 ] + "对应关系失败,sql语句:" + sql + " 原因:" + erpareadiffResult [ 0 , 1 ] + "\r\n" ;
											return v ;
										}
									}
									// The order is rejected only after all pairs have been looked
									// up. With no gaps it falls through to the bill type check.
									if ( erpStorediffTips != string . Empty )
									{
										v [ 0 ] = "1" ;
										v [ 1 ] += erpStorediffTips ;
										odbcConnEx . commandText = "update so_order_h_sap set remark_receive ='" + SqlEscape ( erpStorediffTips . Replace ( "@@" , ";" ) ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' " ;
										odbcConnEx . ExecuteScalar ( ) ;
										odbcConnEx . Commit ( ) ;
										continue ;
									}
								}
								else if ( erpStorediffResult [ 0 , 0 ] . Equals ( "-1" ) )
								{
									odbcConnEx . Rollback ( ) ;
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总出错,查询订单" + ordercode + "ERP账套与ERP库区信息失败,sql语句:" + sql + " 原因:" + erpStorediffResult [ 0 , 1 ] + "\r\n" ;
									return v ;
								}
								//3单据类型是否存在
								sql = "select isnull(auditflag,'N'),isnull(isflag,'N') from bd_billtype_b where billid ='" + SqlEscape ( billtype ) + "' and billtype in ('S','T') " ;
								String[,] billtypeResult = base . _WMSService . _QueryData ( sql , DBNo ) ;
								if ( billtypeResult [ 0 , 0 ] . Equals ( "1" ) )
								{
									String temp = "订单" + ordercode + "单据类型" + billtype + "不存在" ;
									v [ 0 ] = "1" ;
									v [ 1 ] += temp + reErrorDivision ;
									odbcConnEx . commandText = "update so_order_h_sap set remark_receive ='" + SqlEscape ( temp ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' " ;
									odbcConnEx . ExecuteScalar ( ) ;
									odbcConnEx . Commit ( ) ;
									//单据类型不存在,循环下一个单据
									continue ;
								}
								else if ( billtypeResult [ 0 , 0 ] . Equals ( "0" ) )
								{
									//判断单据是否被停用
									if ( billtypeResult [ 1 , 1 ] . Equals ( "N" ) )
									{
										String temp = "订单" + ordercode + "单据类型" + billtype + "已停用" ;
										v [ 0 ] = "1" ;
										v [ 1 ] += temp + reErrorDivision ;
										odbcConnEx . commandText = "update so_order_h_sap set remark_receive ='" + SqlEscape ( temp ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' " ;
										odbcConnEx . ExecuteScalar ( ) ;
										odbcConnEx . Commit ( ) ;
										//单据类型已停用,循环下一个单据
										continue ;
									}
								}
								else
								{
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总失败:查询单据类型" + billtype + "的主档出错,sql语句:" + sql + " 原因:" + billtypeResult [ 0 , 1 ] ;
									return v ;
								}

								//客商是否已维护
								sql = "select type from bd_customerinfo where custcode='" + SqlEscape ( custcode ) + "'" ;
								test = base . _WMSService . _QueryData ( sql , DBNo ) ;
								if ( test [ 0 , 0 ] . Equals ( "1" ) )
								{
									String temp = "订单" + ordercode + "客商" + custcode + "未维护主档信息" ;
									v [ 0 ] = "1" ;
									v [ 1 ] += temp + reErrorDivision ;
									odbcConnEx . commandText = "update so_order_h_sap set remark_receive ='" + SqlEscape ( temp ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' " ;
									odbcConnEx . ExecuteScalar ( ) ;
									odbcConnEx . Commit ( ) ;
									//客商未维护,循环下一个单据
									continue ;
								}
								else if ( test [ 0 , 0 ] . Equals ( "-1" ) )
								{
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总失败:查询客商" + custcode + "的主档出错,sql语句:" + sql + " 原因:" + test [ 0 , 1 ] ;
									return v ;
								}
								//订单表体是否有数据
								sql = "select id from so_order_b_sap  where ordercode='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "'  " ;
								test = base . _WMSService . _QueryData ( sql , DBNo ) ;
								if ( test [ 0 , 0 ] . Equals ( "1" ) )
								{
									String temp = "订单" + ordercode + "没有订单明细信息" ;
									v [ 0 ] = "1" ;
									v [ 1 ] += temp + reErrorDivision ;
									odbcConnEx . commandText = "update so_order_h_sap set remark_receive ='" + SqlEscape ( temp ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' " ;
									odbcConnEx . ExecuteScalar ( ) ;
									odbcConnEx . Commit ( ) ;
									continue ;
								}
								else if ( test [ 0 , 0 ] . Equals ( "-1" ) )
								{
									odbcConnEx . Rollback ( ) ;
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总出错,查询订单" + ordercode + "明细信息失败,sql语句:" + sql + " 原因:" + test [ 0 , 1 ] + "\r\n" ;
									return v ;
								}


								//检测商品基础信息是否存在
								sql = "select distinct invcode+',' from so_order_b_sap where ordercode='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' "
									+ " and  not exists (select invcode from bd_inventoryinfo where invcode=so_order_b_sap.invcode) for xml path('')" ;
								test = base . _WMSService . _QueryData ( sql , DBNo ) ;
								if ( test [ 0 , 0 ] . Equals ( "0" ) )
								{
									String temp = "订单" + ordercode + "中以下商品未维护主档信息：" + test [ 1 , 0 ] . Substring ( 0 , test [ 1 , 0 ] . Length - 1 ) ;
									v [ 0 ] = "1" ;
									v [ 1 ] += temp + reErrorDivision ;
									odbcConnEx . commandText = "update so_order_h_sap set remark_receive ='" + SqlEscape ( temp ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' " ;
									odbcConnEx . ExecuteScalar ( ) ;
									odbcConnEx . Commit ( ) ;
									//商品基础信息未维护,循环下一个单据
									continue ;
								}
								else if ( test [ 0 , 0 ] . Equals ( "-1" ) )
								{
									odbcConnEx . Rollback ( ) ;
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总出错,检测订单" + ordercode + "商品基础信息是否存在失败,sql语句:" + sql + " 原因:" + test [ 0 , 1 ] + "\r\n" ;
									return v ;
								}


								//检测商品物流属性信息是否存在
								sql = "select distinct invcode+',' from so_order_b_sap where ordercode='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' "
									+ " and  not exists (select invcode from bd_inventory_property where invcode=so_order_b_sap.invcode and warehousecode='" + SqlEscape ( p_warehousecode ) + "' ) for xml path('')" ;
								test = base . _WMSService . _QueryData ( sql , DBNo ) ;
								if ( test [ 0 , 0 ] . Equals ( "0" ) )
								{
									String temp = "订单" + ordercode + "中以下商品未维护物流属性信息：" + test [ 1 , 0 ] . Substring ( 0 , test [ 1 , 0 ] . Length - 1 ) ;
									v [ 0 ] = "1" ;
									v [ 1 ] += temp + reErrorDivision ;
									odbcConnEx . commandText = "update so_order_h_sap set remark_receive ='" + SqlEscape ( temp ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' " ;
									odbcConnEx . ExecuteScalar ( ) ;
									odbcConnEx . Commit ( ) ;
									continue ;
								}
								else if ( test [ 0 , 0 ] . Equals ( "-1" ) )
								{
									odbcConnEx . Rollback ( ) ;
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总出错,检测订单" + ordercode + "商品基础信息是否存在失败,sql语句:" + sql + " 原因:" + test [ 0 , 1 ] + "\r\n" ;
									return v ;
								}

								//插入订单主表
								sql = "insert into so_order_h_pre( warehousecode,ordercode,custcode,billtype,orderdate,ordertime,"
									+ "prearrivaldate,receiptdate,receipttime,hzdate,hztime,isurgent,applicantcode ,applicantname,"
									+ "auditorcode,auditorname,makercode,makername,hstatus,ostatus,printstatus,iprintcount ,"
									+ "ustatus,REMARK,ownercode,erp_corp ,erp_warehouseid,erp_ordercode,erp_coopordercode,"
									+ "shopid,erp_orderID,shortstatus,mtype,ispay,isgetself,isFromDS,outtype,platcode,"
									+ "pmt_order,deliverycode,driver,carcode,drivertel,custname_new,city_new,y_ordercode,filename,address,receiver,phone) "
									+ " select warehousecode,substring(ordercode,1,10),custcode,billtype,convert(varchar(10),DATEADD(day,1,getdate()),23),ordertime,'" + SqlEscape ( date ) + "',receiptdate,receipttime,hzdate,hztime,isurgent,applicantcode ,applicantname,"
									+ "auditorcode,auditorname,makercode,makername,hstatus,ostatus,printstatus,iprintcount ,'1',REMARK,ownercode,erp_corp ,erp_warehouseid,erp_ordercode,erp_coopordercode,"
									+ "shopid,erp_orderID,shortstatus,mtype,ispay,isgetself,isFromDS,outtype,isnull(platcode,''),pmt_order,deliverycode,driver,carcode,drivertel,custname_new,city_new,ordercode,filename,address,receiver,phone "
									+ " from so_order_h_sap where ordercode ='" + SqlEscape ( ordercode ) + "'  and filename='" + SqlEscape ( filename ) + "' and warehousecode = '" + SqlEscape ( p_warehousecode ) + "'" ;
								odbcConnEx . commandText = sql ;
								odbcConnEx . ExecuteScalar ( ) ;

								//插入订单表体
								sql = "insert into so_order_b_pre("
									+ "ordercode,invcode,invname,unitcode,rprice,ordernum,nmoney,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,"
									+ "outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,clflag,ini_ID,bproducedate,eproducedate,BomCode_So,F_invcode,producenum,producedate,expirydate) "
									+ "select substring(ordercode,1,10),dbo.GetInvcodeDy_New(invcode),dbo.getinvname(invcode),dbo.GetUnitCode(invcode),rprice,ordernum,nmoney,storagecode,erp_orderbid,erp_corp,erp_warehouseid ,"
									+ "outnum,shortnum,fhnum,hdcodeb_ID,p_shop_id,p_product_id,'Y',id,bproducedate,eproducedate,BomCode_So,F_invcode,case when producenum='00000000' then '' else producenum end,case when producedate='00000000' then '' else producedate end,case when expirydate='00000000' then '' else expirydate end "
									+ "from so_order_b_sap where ordercode = '" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' and ordernum>0" ;
								odbcConnEx . commandText = sql ;
								odbcConnEx . ExecuteScalar ( ) ;
								//修改FTP订单为'已汇总'状态
								sql = "update so_order_h_sap set ustatus='H',remark_receive='' where ordercode='" + SqlEscape ( ordercode ) + "'  and ustatus='-'  and warehousecode = '" + SqlEscape ( p_warehousecode ) + "' and filename='" + SqlEscape ( filename ) + "' " ;
								odbcConnEx . commandText = sql ;
								odbcConnEx . ExecuteScalar ( ) ;

								// This adds a status-0 tracking row whose remark names the
								// warehouse through dbo.getwarehousename_f.
								sql = "insert into so_order_finish(warehousecode,ordercode,status,remark,deliveryCode,deliveryName,AddDate) "
									+ "select warehousecode,ordercode,'0','您的订单已进入'+dbo.getwarehousename_f(warehousecode),'','',getdate() from so_order_h_sap where warehousecode = '" + SqlEscape ( p_warehousecode ) + "' and ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' " ;
								odbcConnEx . commandText = sql ;
								odbcConnEx . ExecuteScalar ( ) ;
								//详细日志
								odbcConnEx . commandText = GetOrderOpationSQL ( ordercode , "出库订单" , "接收至WMS" , "" , p_warehousecode ) ;
								odbcConnEx . ExecuteScalar ( ) ;

								// This Commit covers the header, the lines, the 'H' update, the
								// finish row and the log entry for this order.
								odbcConnEx . Commit ( ) ;
								//循环下一个关联订单
							}
						}
						catch ( Exception ex )
						{
							odbcConnEx . Rollback ( ) ;
							SetLock ( p_warehousecode , false , DBNo ) ;
							v [ 0 ] = "-1" ;
							v [ 1 ] = "汇总失败,抛出异常:" + getErrorRowNow ( ex . StackTrace , FileName ) + "\r\n 错误信息:" + ex . Message + "\r\n  sql语句:" + sql ;
							return v ;
						}
					}
				}
			}

			// v[0] is only set when an order is rejected, so it may still be unset here. Unset and
			// "0" both mean no rejection.
			if ( _pf . IfNull ( v [ 0 ] ) == "" || _pf . IfNull ( v [ 0 ] ) == "0" )
			{
				v [ 0 ] = "0" ;
				if ( v [ 1 ] == "" )
				{
					v [ 1 ] = "汇总成功" ;
				}
			}
			return v ;
		}

		/// <summary>
		/// Same flow as So_Receive_New, under the same lock code 12, but it calls
		/// create_order_So_JN. Because both entry points share one lock row, they cannot run at the
		/// same time for the same warehouse.
		/// </summary>
		public String[] So_Receive_JN ( String p_warehousecode , String DBNo , String Language )
		{
			String reErrorDivision = "@@" ;
			String[] v = new String[2] ;
			this . p_warehousecode = p_warehousecode ;
			lockNum = "12" ;
			_DBNo = DBNo ;
			String sql = String . Empty ;
			String runningStatus = string . Empty ;
			//判断锁定状态
			try
			{
				sql = "select status from sm_hzlock where lockcode ='" + "12" + "' and warehousecode ='" + SqlEscape ( p_warehousecode ) + "' " ;
				String[,] queryResult = base . _WMSService . _QueryData ( sql , DBNo ) ;
				if ( queryResult [ 0 , 0 ] . Equals ( "1" ) )
				{
					v [ 0 ] = "1" ;
					v [ 1 ] = base . GetPointInfo ( "Sys_DDJS_NoLock" , Language , DBNo ) ;
					return v ;
				}
				else if ( queryResult [ 0 , 0 ] . Equals ( "-1" ) )
				{
					v [ 0 ] = "1" ;
					v [ 1 ] = string . Format ( base . GetPointInfo ( "Sys_DDJS_QueryLockError" , Language , DBNo ) , sql , queryResult [ 0 , 1 ] ) ;
					return v ;
				}
				else
				{
					runningStatus = queryResult [ 1 , 0 ] ;
					//运行状态检测
					if ( runningStatus == "Y" )
					{
						v [ 0 ] = "2" ;
						v [ 1 ] = base . GetPointInfo ( "Sys_IsRunning" , Language , DBNo ) ;
						return v ;
					}
					String[] strReturn1 = SetLock ( p_warehousecode , true , DBNo ) ;
					if ( strReturn1 [ 0 ] != "0" ) return strReturn1 ;
					if ( p_warehousecode == string . Empty )
					{
						SetLock ( p_warehousecode , false , DBNo ) ;
						v [ 0 ] = "1" ;
						v [ 1 ] = base . GetPointInfo ( "Public_WarehouseCodeNotEmpty" , Language , DBNo ) ;
						return v ;
					}
					//获取接单时间阈值
					sql = "select ordertime,num from sm_ordertime where warehousecode ='" + SqlEscape ( p_warehousecode ) + "' " ;
					String[,] ordertimeresult = base . _WMSService . _QueryData ( sql , DBNo ) ;
					// The JN receive also requires an sm_ordertime row for the warehouse, and
					// without one it stops and releases the lock.
					if ( ordertimeresult [ 0 , 0 ] . Equals ( "1" ) )
					{
						SetLock ( p_warehousecode , false , DBNo ) ;
						v [ 0 ] = "1" ;
						v [ 1 ] = base . GetPointInfo ( "Public_JDQZNoExist" , Language , DBNo ) ;
						return v ;
					}
					else if ( ordertimeresult [ 0 , 0 ] . Equals ( "-1" ) )
					{
						SetLock ( p_warehousecode , false , DBNo ) ;
						v [ 0 ] = "-1" ;
						v [ 1 ] = "查询接单时间阈值出错,Sql语句:" + sql + "原因:" + ordertimeresult [ 0 , 1 ] ;
						return v ;
					}
					t_ordertime = ordertimeresult [ 1 , 0 ] ;
					n = Convert . ToInt32 ( ordertimeresult [ 1 , 1 ] ) ;

					// This is the one step that differs from So_Receive_New. create_order_So_JN
					// clears the lock itself only on "-1" and on the empty-batch path, so a "1"
					// result is released by the block below.
					String[] b_result = create_order_So_JN ( p_warehousecode , DBNo ) ;
					if ( b_result [ 0 ] != "0" )
					{
						String[] str_b_returnn2 = SetLock ( p_warehousecode , false , DBNo ) ;
						if ( str_b_returnn2 [ 0 ] != "0" )
						{
							b_result [ 1 ] += " \r\n" + str_b_returnn2 [ 1 ] ;
						}

						return b_result ;
					}
				}
			}
			catch ( Exception ex )
			{
				// As in So_Receive_New, exceptions raised outside create_order_So_JN's inner try
				// also land here, and the lock is released before "-1" is returned.
				SetLock ( p_warehousecode , false , DBNo ) ;
				v [ 0 ] = "-1" ;
				v [ 1 ] = "汇总失败:" + getErrorRowNow ( ex . StackTrace , FileName ) + "\r\n 错误信息:" + ex . Message ;
				return v ;
			}

			String[] strReturn2 = SetLock ( p_warehousecode , false , DBNo ) ;
			if ( strReturn2 [ 0 ] != "0" )
			{
				// As in the SH entry point, v[1] is unassigned here, so a failed release produces
				// a message such as "@@E".
				v [ 0 ] = "2" ;
				v [ 1 ] += reErrorDivision + strReturn2 [ 1 ] ;
			}
			else
			{
				v [ 0 ] = "0" ;
				v [ 1 ] = "汇总成功" ;
			}
			return v ;
		}

		/// <summary>
		/// Turns JN01 sales orders into inter-owner transfer orders, so_transowner_h and
		/// so_transowner_b. Unlike the SH path, it has no bill type or customer check, and it does
		/// not write a so_order_finish row.
		/// </summary>
		public String[] create_order_So_JN ( String p_warehousecode , String DBNo )
		{
			String reErrorDivision = "@@" ;
			String[] v = new String[2] ;
			String sql = String . Empty ;
			//将被汇总的订单置为'预处理'状态
			sql = "" ;
			// The claim is the same as in the SH path, but for JN01 headers. JN01 and SH.01 rows
			// of one warehouse share so_order_h_sap and are told apart only by ownercode.
			sql += " update so_order_h_sap set ustatus ='-',hz_date = convert(varchar(10),getdate(),121), hz_time = convert(varchar(10),getdate(),8) where ordercode in("
				+ " select distinct so_order_h_sap.ordercode from so_order_h_sap,so_order_b_sap "
				+ " where so_order_h_sap.ordercode = so_order_b_sap.ordercode and ownercode='JN01' "
				+ "  and so_order_h_sap.warehousecode = '" + SqlEscape ( p_warehousecode ) + "' and so_order_h_sap.ustatus ='1'  "
				+ "  ) and ustatus ='1' and warehousecode = '" + SqlEscape ( p_warehousecode ) + "' " ;
			String[] strReturn = base . _WMSService . ExecSQL ( sql , DBNo ) ;
			if ( strReturn [ 0 ] . Equals ( "-1" ) )
			{
				SetLock ( p_warehousecode , false , DBNo ) ;
				v [ 0 ] = "-1" ;
				v [ 1 ] = "订单预处理失败,sql语句:" + sql + " 原因:" + strReturn [ 1 ] ;
				return v ;
			}

			//查询要被处理的订单
			sql = "" ;
			sql += " select  ordercode,custcode,billtype,isurgent,isgetself,isnull(prearrivaldate,'') prearrivaldate,receipttime,receiptdate,ownercode,filename from so_order_h_sap " ;
			sql += "   where warehouseCode='" + SqlEscape ( p_warehousecode ) + "' and ownercode='JN01' and ustatus='-' " ;
			// As in the SH path, orders are processed by code and then by time.
			sql += "  order by ordercode,ordertime" ;
			//处理每个被汇总的订单
			using ( OdbcConnection conn = base . _WMSService . OpenConnection ( _DBNo ) )
			{
				if ( conn != null )
				{
					conn . Open ( ) ;
					using ( OdbcConnEx odbcConnEx = new OdbcConnEx ( conn ) )
					{
						try
						{
							List<Hashtable> _List = odbcConnEx . QueryData ( sql ) ;
							if ( _List == null )
							{
								//'查询失败，重置锁
								SetLock ( p_warehousecode , false , DBNo ) ;
								conn . Close ( ) ;
								v [ 0 ] = "-1" ;
								v [ 1 ] = "汇总出错,查询预处理订单失败,sql语句:" + sql ;
								return v ;
							}
							//如果没有要汇总的订单返回
							if ( _List . Count == 0 )
							{
								//'查询为0，不用做下面的操作,重置锁
								SetLock ( p_warehousecode , false , DBNo ) ;
								v [ 0 ] = "0" ;
								return v ;
							}

							foreach ( Hashtable table in _List )
							{
								String ordercode = _pf . IfNull ( table [ "ordercode" ] ) ;//订单号
								String custcode = _pf . IfNull ( table [ "custcode" ] ) ;//客商编码
								String billtype = _pf . IfNull ( table [ "billtype" ] ) ;//单据类型
								String isurgent = _pf . IfNull ( table [ "isurgent" ] ) ; //是否加急
								String isgetself = _pf . IfNull ( table [ "isgetself" ] ) ; //是否自提
								String prearrivaldate = _pf . IfNull ( table [ "prearrivaldate" ] ) ; //预到货日期
								String receipttime = _pf . IfNull ( table [ "receipttime" ] ) ; //送达时间
								String receiptdate = _pf . IfNull ( table [ "receiptdate" ] ) ; //送达日期
								String ownercode = _pf . IfNull ( table [ "ownercode" ] ) ; //业务类型
								String filename = _pf . IfNull ( table [ "filename" ] ) ;//SAP文件名
								String date = "" ;
								Int32 a = 1 ;
								DateTime dt0 = DateTime . Now ;
								DateTime dt1 = DateTime . Now ;
								addLog ( ordercode + "*********************开始汇总***********************:" + dt0 . ToString ( "yyyy-MM-dd HH:mm:ss" ) ) ;
								// As in the SH path, a receiptdate that Convert.ToDateTime cannot
								// parse throws here and ends the run in the catch below.
								if ( prearrivaldate == string . Empty )
								{
									DateTime dt = Convert . ToDateTime ( receiptdate ) ;
									date = dt . AddDays ( 1 ) . ToString ( "yyyy-MM-dd" ) ;
								}
								else
								{
									date = prearrivaldate ;
								}

								//判断订单是否已存在
								sql = "select ordercode from so_transowner_h where y_ordercode='" + SqlEscape ( ordercode ) + "'" ;
								String[,] test = base . _WMSService . _QueryData ( sql , DBNo ) ;
								if ( test [ 0 , 0 ] . Equals ( "0" ) )
								{
									String temp = "订单" + ordercode + "已存在,无法接收" ;
									v [ 0 ] = "1" ;
									v [ 1 ] += temp + reErrorDivision ;
									odbcConnEx . commandText = "update so_order_h_sap set remark_receive ='" + SqlEscape ( temp ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "'" ;
									odbcConnEx . ExecuteScalar ( ) ;
									odbcConnEx . Commit ( ) ;
									continue ;
								}
								else if ( test [ 0 , 0 ] . Equals ( "-1" ) )
								{
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总失败:查询单据是否存在出错,sql语句:" + sql + " 原因:" + test [ 0 , 1 ] ;
									return v ;
								}


								//检测订单表体中的ERP账套是否与订单货主一致
								sql = "select invcode,erp_corp from  so_order_b_sap where ordercode='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' and isnull(erp_corp,'')<>'" + SqlEscape ( ownercode ) + "'" ;
								String[,] erpCorpDiffResult = base . _WMSService . _QueryData ( sql , DBNo ) ;
								if ( erpCorpDiffResult [ 0 , 0 ] . Equals ( "0" ) )
								{
									String erpCorpDiffTips = "" ;
									for ( Int32 w = 1 ; w < erpCorpDiffResult . GetLongLength ( 0 ) ; w++ )
									{
										erpCorpDiffTips = erpCorpDiffTips + "订单" + ordercode + "中商品" + erpCorpDiffResult [ w , 0 ] + "的ERP账套号" + erpCorpDiffResult [ w , 1 ] + "与订单货主" + ownercode + "不一致" + reErrorDivision ;
									}
									v [ 0 ] = "1" ;
									v [ 1 ] += erpCorpDiffTips ;
									odbcConnEx . commandText = "update so_order_h_sap set remark_receive ='" + SqlEscape ( erpCorpDiffTips . Replace ( "@@" , ";" ) ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' " ;
									odbcConnEx . ExecuteScalar ( ) ;
									odbcConnEx . Commit ( ) ;
									continue ;
								}
								else if ( erpCorpDiffResult [ 0 , 0 ] . Equals ( "-1" ) )
								{
									odbcConnEx . Rollback ( ) ;
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总出错,查询订单" + ordercode + "的货主" + ownercode + "与明细是否一致失败,sql语句:" + sql + " 原因:" + erpCorpDiffResult [ 0 , 1 ] + "\r\n" ;
									return v ;
								}

								//检测订单表体中的ERP账套+ERP库区是否已对应
								sql = "select distinct erp_corp,erp_warehouseid from so_order_b_sap where ordercode='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' " ;
								String[,] erpStorediffResult = base . _WMSService . _QueryData ( sql , DBNo ) ;
								if ( erpStorediffResult [ 0 , 0 ] . Equals ( "0" ) )
								{
									String erpStorediffTips = string . Empty ;
									String tipsresult = string . Empty ;
									for ( Int32 w = 1 ; w < erpStorediffResult . GetLongLength ( 0 ) ; w++ )
									{
										sql = "select areacode from bd_erpstoretoarea where erp_corp='" + SqlEscape ( erpStorediffResult [ w , 0 ] ) + "' and erp_warehouseid='" + SqlEscape ( erpStorediffResult [ w , 1 ] ) + "' and  warehousecode='" + SqlEscape ( p_warehousecode ) + "'" ;
										String[,] erpareadiffResult = base . _WMSService . _QueryData ( sql , DBNo ) ;
										if ( erpareadiffResult [ 0 , 0 ] . Equals ( "1" ) )
										{
											tipsresult = erpStorediffTips ;
											erpStorediffTips = tipsresult + "订单" + ordercode + "明细中ERP账套" + erpStorediffResult [ w , 0 ] + "和ERP库区" + erpStorediffResult [ w , 1 ] + "未维护对应关系" + reErrorDivision ;
											continue ;
										}
										else if ( erpareadiffResult [ 0 , 0 ] . Equals ( "-1" ) )
										{
											odbcConnEx . Rollback ( ) ;
											SetLock ( p_warehousecode , false , DBNo ) ;
											conn . Close ( ) ;
											v [ 0 ] = "-1" ;
											v [ 1 ] = "订单" + ordercode + "汇总出错,查询订单" + ordercode + "ERP账套" + erpStorediffResult [ w , 0 ] + "与ERP库区" + erpStorediffResult [ w , 1 ] + "对应关系失败,sql语句:" + sql + " 原因:" + erpareadiffResult [ 0 , 1 ] + "\r\n" ;
											return v ;
										}
									}
									if ( erpStorediffTips != string . Empty )
									{
										v [ 0 ] = "1" ;
										v [ 1 ] += erpStorediffTips ;
										odbcConnEx . commandText = "update so_order_h_sap set remark_receive ='" + SqlEscape ( erpStorediffTips . Replace ( "@@" , ";" ) ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' " ;
										odbcConnEx . ExecuteScalar ( ) ;
										odbcConnEx . Commit ( ) ;
										continue ;
									}
								}
								else if ( erpStorediffResult [ 0 , 0 ] . Equals ( "-1" ) )
								{
									odbcConnEx . Rollback ( ) ;
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总出错,查询订单" + ordercode + "ERP账套与ERP库区信息失败,sql语句:" + sql + " 原因:" + erpStorediffResult [ 0 , 1 ] + "\r\n" ;
									return v ;
								}

								//订单表体是否有数据
								sql = "select id from so_order_b_sap  where ordercode='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "'  " ;
								test = base . _WMSService . _QueryData ( sql , DBNo ) ;
								if ( test [ 0 , 0 ] . Equals ( "1" ) )
								{
									String temp = "订单" + ordercode + "没有订单明细信息" ;
									v [ 0 ] = "1" ;
									v [ 1 ] += temp + reErrorDivision ;
									odbcConnEx . commandText = "update so_order_h_sap set remark_receive ='" + SqlEscape ( temp ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' " ;
									odbcConnEx . ExecuteScalar ( ) ;
									odbcConnEx . Commit ( ) ;
									continue ;
								}
								else if ( test [ 0 , 0 ] . Equals ( "-1" ) )
								{
									odbcConnEx . Rollback ( ) ;
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总出错,查询订单" + ordercode + "明细信息失败,sql语句:" + sql + " 原因:" + test [ 0 , 1 ] + "\r\n" ;
									return v ;
								}


								//检测商品基础信息是否存在
								sql = "select distinct invcode+',' from so_order_b_sap where ordercode='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' "
									+ " and  not exists (select invcode from bd_inventoryinfo where invcode=so_order_b_sap.invcode) for xml path('')" ;
								test = base . _WMSService . _QueryData ( sql , DBNo ) ;
								if ( test [ 0 , 0 ] . Equals ( "0" ) )
								{
									String temp = "订单" + ordercode + "中以下商品未维护主档信息：" + test [ 1 , 0 ] . Substring ( 0 , test [ 1 , 0 ] . Length - 1 ) ;
									v [ 0 ] = "1" ;
									v [ 1 ] += temp + reErrorDivision ;
									odbcConnEx . commandText = "update so_order_h_sap set remark_receive ='" + SqlEscape ( temp ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' " ;
									odbcConnEx . ExecuteScalar ( ) ;
									odbcConnEx . Commit ( ) ;
									//商品基础信息未维护,循环下一个单据
									continue ;
								}
								else if ( test [ 0 , 0 ] . Equals ( "-1" ) )
								{
									odbcConnEx . Rollback ( ) ;
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总出错,检测订单" + ordercode + "商品基础信息是否存在失败,sql语句:" + sql + " 原因:" + test [ 0 , 1 ] + "\r\n" ;
									return v ;
								}


								//检测商品物流属性信息是否存在
								sql = "select distinct invcode+',' from so_order_b_sap where ordercode='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' "
									+ " and  not exists (select invcode from bd_inventory_property where invcode=so_order_b_sap.invcode and warehousecode='" + SqlEscape ( p_warehousecode ) + "' ) for xml path('')" ;
								test = base . _WMSService . _QueryData ( sql , DBNo ) ;
								if ( test [ 0 , 0 ] . Equals ( "0" ) )
								{
									String temp = "订单" + ordercode + "中以下商品未维护物流属性信息：" + test [ 1 , 0 ] . Substring ( 0 , test [ 1 , 0 ] . Length - 1 ) ;
									v [ 0 ] = "1" ;
									v [ 1 ] += temp + reErrorDivision ;
									odbcConnEx . commandText = "update so_order_h_sap set remark_receive ='" + SqlEscape ( temp ) + "' where ordercode ='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' " ;
									odbcConnEx . ExecuteScalar ( ) ;
									odbcConnEx . Commit ( ) ;
									continue ;
								}
								else if ( test [ 0 , 0 ] . Equals ( "-1" ) )
								{
									odbcConnEx . Rollback ( ) ;
									SetLock ( p_warehousecode , false , DBNo ) ;
									conn . Close ( ) ;
									v [ 0 ] = "-1" ;
									v [ 1 ] = "订单" + ordercode + "汇总出错,检测订单" + ordercode + "商品基础信息是否存在失败,sql语句:" + sql + " 原因:" + test [ 0 , 1 ] + "\r\n" ;
									return v ;
								}


								//插入订单主表
								sql = "insert into so_transowner_h (Ordercode,Warehousecode,Ownercode,Erp_warehouseid,Ownercode_in,Erp_warehouseid_in,Orderdate,Ordertime,Receiptdate,Receipttime,"
									+ "Status,sendflag,plandate,filename,y_ordercode)"
									+ " select Ordercode,Warehousecode,'JN01','JN01','SH.01','SH01',Orderdate,Ordertime,dbo.getdatetime('date'),dbo.getdatetime('time'),'0','N',Orderdate,filename,ordercode from so_order_h_sap where ordercode='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "'  " ;
								odbcConnEx . commandText = sql ;
								odbcConnEx . ExecuteScalar ( ) ;

								//插入订单表体
								sql = "insert into so_transowner_b (Ordercode,invcode,ordernum,realnum,erp_warehouseid,erp_warehouseid_in,erp_corp,erp_warehousename_in,erp_corp_in,erp_corpname_in,ninvcode,producenum,producedate,expirydate) "
									+ "select Ordercode,invcode,ordernum,0,'JN01','SH01','JN01','上海仓','SH.01','上海仓',invcode,case when producenum='00000000' then '' else producenum end,case when producedate='00000000' then '' else producedate end,case when expirydate='00000000' then '' else expirydate end "
									+ "from so_order_b_sap where ordercode='" + SqlEscape ( ordercode ) + "' and filename='" + SqlEscape ( filename ) + "' and ordernum>0  " ;
								odbcConnEx . commandText = sql ;
								odbcConnEx . ExecuteScalar ( ) ;

								//修改FTP订单为'已汇总'状态
								sql = "update so_order_h_sap set ustatus='H',remark_receive='' where ordercode='" + SqlEscape ( ordercode ) + "'  and ustatus='-'  and warehousecode = '" + SqlEscape ( p_warehousecode ) + "' and filename='" + SqlEscape ( filename ) + "' " ;
								odbcConnEx . commandText = sql ;
								odbcConnEx . ExecuteScalar ( ) ;

								//详细日志
								odbcConnEx . commandText = GetOrderOpationSQL ( ordercode , "济南出库订单" , "接收至WMS" , "" , p_warehousecode ) ;
								odbcConnEx . ExecuteScalar ( ) ;

								// This Commit covers the transfer header, its lines, the 'H'
								// update and the log entry for this order.
								odbcConnEx . Commit ( ) ;
								//循环下一个关联订单
							}
						}
						catch ( Exception ex )
						{
							odbcConnEx . Rollback ( ) ;
							SetLock ( p_warehousecode , false , DBNo ) ;
							v [ 0 ] = "-1" ;
							v [ 1 ] = "汇总失败,抛出异常:" + getErrorRowNow ( ex . StackTrace , FileName ) + "\r\n 错误信息:" + ex . Message + "\r\n sql语句:" + sql ;
							return v ;
						}
					}
				}
			}

			// As in the SH path, an unset v[0] here means no order was rejected.
			if ( _pf . IfNull ( v [ 0 ] ) == "" || _pf . IfNull ( v [ 0 ] ) == "0" )
			{
				v [ 0 ] = "0" ;
				if ( v [ 1 ] == "" )
				{
					v [ 1 ] = "汇总成功" ;
				}
			}
			return v ;
		}
	}
}
