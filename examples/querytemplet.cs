// Query-template example (scripts/example.sh querytemplet): inserts a template into the system database
// (DBNo "0" of src/Web.config), reads it with GetSysQuery, builds the query screen's grid from it (under
// Xvfb) and prints what the grid holds, cells coloured by the template's filter.
using System;
using System.Collections.Generic;
using System.Linq;
using DevComponents.DotNetBar.Controls;
using WMSQueryTemplet;

class Example
{
    static void Main()
    {
        var api = new WMSService.WmsImpl();
        // Deletes before inserting, so each run starts from the same rows in DBNo '0'. The inserts
        // add two warehouses, the template EX/T1 with its where clause, two detail columns, and
        // one filter that pairs warehousecode with Like '%7' and the colour Red.
        api.ExecSQLS(new[] {
            "delete from bd_warehouseinfo where warehousecode in ('E1','E7')",
            "insert into bd_warehouseinfo values('E1','一号仓'),('E7','七号仓')",
            "delete from Sys_Query where MenuID='EX'", "delete from Sys_QueryDe where MenuID='EX'",
            "delete from Sys_QueryDe_Filter where MenuID='EX'",
            "insert into Sys_Query(MenuID,TempletID,TempletName,TableName,WhereCondition) values('EX','T1','仓库','bd_warehouseinfo','warehousecode like ''E%''')",
            "insert into Sys_QueryDe(MenuID,TempletID,serial,ColName,ColRemark,ColWidth,DisplayOrders) values('EX','T1',1,'warehousename','仓库名称',120,2),('EX','T1',2,'warehousecode','仓库编码',80,1)",
            "insert into Sys_QueryDe_Filter(MenuID,TempletID,ColNameFilter,Condition1,Value1,IsNumber1,LinkCondition,Condition2,Color) values('EX','T1','warehousecode','Like','%7','0','','','Red')" }, "0");
        var query = new GetSysQuery(new Dictionary<string, string> { { "MenuID", "EX" }, { "TempletID", "T1" } });
        Console.WriteLine("template " + query.sys_Query.TempletName + " on " + query.sys_Query.TableName + " where " + query.sys_Query.WhereCondition);
        // Detail rows without a column name get no grid column and are left out of the select.
        var columns = query.sys_QueryDe.Where(d => d.ColName != null).ToArray();
        var grid = new DataGridViewX();
        foreach (var c in columns)
        {
            grid.Columns.Add(c.ColName, c.ColRemark);
            grid.Columns[c.ColName].Width = Convert.ToInt32(c.ColWidth);
        }
        // Selects the template's columns in detail order from its table and where clause, so
        // result column j matches grid column j.
        string[,] rows = api.QueryDataNew("select " + string.Join(",", columns.Select(c => c.ColName)) + " from "
            + query.sys_Query.TableName + " where " + query.sys_Query.WhereCondition + " order by 1", "0");
        // Row 0 of the result is skipped, and the data rows start at index 1.
        for (int i = 1; i < rows.GetLength(0); i++)
        {
            int r = grid.Rows.Add(Enumerable.Range(0, columns.Length).Select(j => (object)rows[i, j]).ToArray());
            for (int j = 0; j < columns.Length; j++)
            {
                // Every filter of the column whose CheckCondition accepts the cell value sets the
                // cell's text colour by name. When several filters match, the last one wins.
                foreach (var f in query.getSys_QueryDe_FilterByColName(columns[j].ColName).Where(f => f.CheckCondition(rows[i, j])))
                    grid[j, r].Style.ForeColor = System.Drawing.Color.FromName(f.Color);
            }
        }
        Console.WriteLine(string.Join(" | ", grid.Columns.Cast<System.Windows.Forms.DataGridViewColumn>().Select(c => c.HeaderText + " (" + c.Width + ")")));
        // The new-row placeholder is skipped, and a cell's colour is printed only if a filter set
        // it.
        foreach (System.Windows.Forms.DataGridViewRow row in grid.Rows)
            if (!row.IsNewRow)
                Console.WriteLine(string.Join(" | ", row.Cells.Cast<System.Windows.Forms.DataGridViewCell>().Select(c => c.Value + (c.Style.ForeColor.IsEmpty ? "" : " [" + c.Style.ForeColor.Name + "]"))));
    }
}
