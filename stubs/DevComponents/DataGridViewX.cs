// Stand-in for DevComponents DotNetBar's DataGridViewX (a commercial WinForms suite on no registry
// here): the grid Sys_Query_Templet.SetValue reads is a plain WinForms DataGridView.
namespace DevComponents.DotNetBar.Controls
{
    public class DataGridViewX : System.Windows.Forms.DataGridView
    {
    }
}
