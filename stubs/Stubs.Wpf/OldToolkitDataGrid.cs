// Stand-in for the old WPF toolkit's data grid parts (Microsoft.Windows.Controls), which the
// framework's own System.Windows.Controls data grid replaced; these are its cell and row types.
namespace Microsoft.Windows.Controls
{
    public class DataGridCell : System.Windows.Controls.DataGridCell
    {
    }

    public class DataGridRow : System.Windows.Controls.DataGridRow
    {
    }
}
