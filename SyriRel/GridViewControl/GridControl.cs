/*
 * Wraps a single read-only DataGridView in a user control and hands it to callers through
 * GetDataGrid.
 */
using System.Windows.Forms;
using SyriRel.Logger;

namespace SyriRel.GridViewControl
{
    public partial class GridControl : UserControl
    {
        public GridControl()
        {
            this.InitializeComponent();
        }

        public DataGridView GetDataGrid()
        {
            return this.gvResults;
        }
    }
}
