/*
 * Defines a class whose constructor creates an AllocationStorageCode instance in a local variable
 * and does nothing else with it.
 */
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Windows.Forms;

namespace WMSService.HZ.库位分配
{
    public class Test
    {
        public Test()
        {
            AllocationStorageCode code = new AllocationStorageCode();
        }
    }
}
