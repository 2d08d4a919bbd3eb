/*
 * Builds a startup-programs page: a panel with an explanatory label, an optional register button
 * and a four-column grid (Program, Filename, Location, Status) filled by StartupFiller. The panel
 * is built once under draw_page_lock, so PrepareStartupPage may run on a worker thread, and the
 * panel is attached to the page on the UI thread. Commands arrive through the Message override:
 * refill, enable or disable all rows, delete or toggle the selected row, and drop the register
 * button once a serial is entered. Grid selection changes and toggles send a "swap_caption"
 * message whose caption pair follows the selected row's status.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using SyriRel.DataStore;
using SyriRel.RegistryUtility;
using SyriRel.Settings;
using SyriRel.GridViewControl;
using SyriRelControls;



namespace SyriRel.Controls.Pages
{
    public partial class StartupPage : SyriRelPage
    {
        /// <summary>
        /// Matches AddStartupPage so it can be posted to the UI thread with BeginInvoke.
        /// </summary>
        public delegate void AddPageDelegate();

        public StartupPage()
        {
            InitializeComponent();
        }

        private object draw_page_lock = new object();

        /// <summary>
        /// Reads the flag under draw_page_lock, so a caller waits while another thread is still
        /// building the panel.
        /// </summary>
        private bool StartupPageReady
        {
            get
            {
                lock ( draw_page_lock )
                {
                    return startupPageReady;
                }
            }
        }

        /// <summary>
        /// Given as the Name of the register picture box so it can be found later by key or by
        /// Controls.Find.
        /// </summary>
        private const string REGISTER_BUTTON_NAME = "btnReg";

        private Panel startupPanel;

        private void AddStartupPage()
        {
            this.Controls.Add( startupPanel );
        }


        private bool startupPageReady = false;

        /// <summary>
        /// Builds the startup panel only once; later calls return as soon as startupPageReady is
        /// set. When called off the main thread, adding the panel is posted to the UI thread, which
        /// adds it once draw_page_lock is released.
        /// </summary>
        public void PrepareStartupPage()
        {
            lock ( draw_page_lock )
            {
                if ( startupPageReady )
                    return;

                // A fresh 550 × 400 panel, the same size as the page, is built inside the lock; it
                // holds the label, the optional register button and the grid.
                startupPanel = new Panel();
                startupPanel.Controls.Clear();
                startupPanel.BackgroundImage = SyriRelControls.Resources.startup_background;
                startupPanel.BackgroundImageLayout = ImageLayout.None;
                startupPanel.BackColor = Color.White;
                startupPanel.Width = 550;
                startupPanel.Height = 400;

                Label l = new Label();
                l.AutoSize = true;
                l.Text = "Using this features you can manage which applications launch when your computer" +
                         Environment.NewLine +
                         "starts. Click Disable Selected, Remove Selected, Enable All, or Remove All links (left).";
                l.Font = new Font( "Tahoma", 12, GraphicsUnit.Pixel );
                l.Left = 30;
                l.Top = 40;
                startupPanel.Controls.Add( l );

                // The register button is added only for an unregistered copy; DrawStartupPage
                // hides it and the "serial_entered" message removes it later.
                if ( !Store.GetOption( "registered_copy" ) )
                {
                    PictureBox pb = new PictureBox();
                    pb.Image = SyriRelControls.Resources.button_register;
                    pb.Width = SyriRelControls.Resources.button_register.Width;
                    pb.Height = SyriRelControls.Resources.button_register.Height;
                    pb.Top = 360;
                    pb.Left = 220;
                    pb.Cursor = Cursors.Hand;
                    pb.Click += new EventHandler( pb_Click );
                    pb.Name = REGISTER_BUTTON_NAME;
                    startupPanel.Controls.Add( pb );
                }


                // Named "gvStartup" so every later handler can fetch it from startupPanel.Controls
                // by key.
                GridControl gv = new GridControl();
                gv.Width = 500;
                gv.Height = 260;
                gv.Left = 30;
                gv.Top = 75;
                gv.Font = new Font( System.Drawing.FontFamily.GenericSansSerif, 11, GraphicsUnit.Pixel );
                gv.Name = "gvStartup";

                // The columns are read by index elsewhere: index 3, Status, holds the "Enabled" or
                // "Disabled" text the handlers compare against.
                gv.Table = new DataTable();
                gv.Table.Columns.AddRange( new DataColumn[ ]{new DataColumn( "Program" ),
                                                             new DataColumn("Filename"),
                                                             new DataColumn("Location"),
                                                             new DataColumn("Status")
                                                            } );

                // The table is filled before binding and its default view becomes the grid's
                // source, so the widths below apply to the four generated columns (125 + 125 + 125
                // + 100 = 475 of the 500-pixel grid).
                StartupFiller.Create( gv.Table );
                gv.GetDataGrid().DataSource = gv.Table.DefaultView;

                gv.GetDataGrid().Columns[ 0 ].Width = 125;
                gv.GetDataGrid().Columns[ 1 ].Width = 125;
                gv.GetDataGrid().Columns[ 2 ].Width = 125;
                gv.GetDataGrid().Columns[ 3 ].Width = 100;

                gv.GetDataGrid().SelectionChanged += new EventHandler( StartupPage_SelectionChanged );

                startupPanel.Controls.Add( gv );

                //Startup page is ready.
                startupPageReady = true;


                // BeginInvoke needs this control's window handle to exist, so a call from another
                // thread assumes the page's handle has already been created.
                if ( Store.MainThreadName == Thread.CurrentThread.Name )
                {
                    AddStartupPage();
                }
                else
                {
                    this.BeginInvoke( new AddPageDelegate( AddStartupPage ) );
                }
            }
        }

        /// <summary>
        /// Opens the registration page and sends the "enter_serial_tab" message with no argument.
        /// </summary>
        private void pb_Click( object sender, EventArgs e )
        {
            LocalHelper.OpenRegistrationPage();
            MessageDispatcher.SendMessage( "enter_serial_tab", null );
        }

        /// <summary>
        /// Builds the panel if needed, then refills the grid table and hides the register button
        /// once the copy counts as registered.
        /// </summary>
        private void DrawStartupPage()
        {
            if ( !StartupPageReady )
            {
                PrepareStartupPage();
            }

            GridControl gv = startupPanel.Controls[ "gvStartup" ] as GridControl;

            StartupFiller.Create( gv.Table );

            if ( startupPanel.Controls[ REGISTER_BUTTON_NAME ] != null &&
                 Store.GetOption( "registered_copy" ) )
            {
                startupPanel.Controls[ REGISTER_BUTTON_NAME ].Hide();
            }
        }

        private void StartupPage_SelectionChanged( object sender, EventArgs e )
        {
            GridControl gv = startupPanel.Controls[ "gvStartup" ] as GridControl;
            DataGridView dg = gv.GetDataGrid();

            // Only the first selected row is checked; a "Disabled" status sends the pair ("Disable
            // Selected", "Enable Selected") and any other status sends it reversed.
            if ( dg.SelectedRows.Count > 0 )
            {
                if ( dg.SelectedRows[ 0 ].Cells[ 3 ].Value.ToString() == "Disabled" )
                {
                    MessageDispatcher.SendMessage( "swap_caption", new string[ 2 ] { "Disable Selected", "Enable Selected" } );
                }
                else
                {
                    MessageDispatcher.SendMessage( "swap_caption", new string[ 2 ] { "Enable Selected", "Disable Selected" } );
                }
            }
        }

        /// <summary>
        /// Receive messages here.
        /// </summary>
        public override void Message( string key, object e )
        {
            // Each key string matches one block. Apart from "remove", which builds the panel
            // itself, and "serial_entered", which searches the control tree, the blocks read
            // startupPanel directly, so PrepareStartupPage must have run first.
            if ( key == "remove" )
            {
                DrawStartupPage();
            }

            if ( key == "enable_all" )
            {
                GridControl gv = startupPanel.Controls[ "gvStartup" ] as GridControl;
                DataGridView dg = gv.GetDataGrid();

                // Enables every row whose Status is "Disabled" and leaves other values alone; the
                // table is refilled afterwards so the grid shows the new state.
                for ( int i = 0; i < dg.Rows.Count; i++ )
                {
                    if ( dg.Rows[ i ].Cells[ 3 ].Value.ToString() == "Disabled" )
                    {
                        StartupFiller.EnableItem( dg.Rows[ i ] );
                    }
                }

                StartupFiller.Create( gv.Table );
                dg.Refresh();
            }

            if ( key == "disable_all" )
            {
                GridControl gv = startupPanel.Controls[ "gvStartup" ] as GridControl;
                DataGridView dg = gv.GetDataGrid();

                // Mirror of enable_all: only rows reading "Enabled" are disabled.
                for ( int i = 0; i < dg.Rows.Count; i++ )
                {
                    if ( dg.Rows[ i ].Cells[ 3 ].Value.ToString() == "Enabled" )
                    {
                        StartupFiller.DisableItem( dg.Rows[ i ] );
                    }
                }

                StartupFiller.Create( gv.Table );
                dg.Refresh();
            }

            if ( key == "remove_selected" )
            {
                GridControl gv = startupPanel.Controls[ "gvStartup" ] as GridControl;
                DataGridView dg = gv.GetDataGrid();

                // Only the first selected row is deleted, even when several are selected; the
                // refill runs with or without a selection.
                if ( dg.SelectedRows.Count > 0 )
                {
                    StartupFiller.DeleteItem( dg.SelectedRows[ 0 ] );
                }

                StartupFiller.Create( gv.Table );
                dg.Refresh();
            }

            if ( key == "disable_selected" )
            {
                GridControl gv = startupPanel.Controls[ "gvStartup" ] as GridControl;
                DataGridView dg = gv.GetDataGrid();

                // Toggles the first selected row: a "Disabled" row is enabled, and a row with any
                // other status is disabled.
                if ( dg.SelectedRows.Count > 0 )
                {
                    if ( dg.SelectedRows[ 0 ].Cells[ 3 ].Value.ToString() == "Disabled" )
                    {
                        StartupFiller.EnableItem( dg.SelectedRows[ 0 ] );
                        // The visible cell writes through to its row of the bound table, so the new
                        // status shows without a refill, whatever column the grid is sorted by.
                        dg.SelectedRows[ 0 ].Cells[ 3 ].Value = "Enabled";
                    }
                    else
                    {
                        StartupFiller.DisableItem( dg.SelectedRows[ 0 ] );
                        dg.SelectedRows[ 0 ].Cells[ 3 ].Value = "Disabled";
                    }

                    // The row index is saved before Refresh and that row is selected again
                    // afterwards; the caption pair is then sent by the same rule as in
                    // StartupPage_SelectionChanged, so it matches the new status.
                    int selIndex = dg.SelectedRows[ 0 ].Index;
                    dg.Refresh();
                    dg.Rows[ selIndex ].Selected = true;

                    if ( dg.SelectedRows.Count > 0 )
                    {
                        if ( dg.SelectedRows[ 0 ].Cells[ 3 ].Value.ToString() == "Disabled" )
                        {
                            MessageDispatcher.SendMessage( "swap_caption",
                                                            new string[ 2 ] { "Disable Selected", "Enable Selected" } );
                        }
                        else
                        {
                            MessageDispatcher.SendMessage( "swap_caption",
                                                            new string[ 2 ] { "Enable Selected", "Disable Selected" } );
                        }
                    }
                }
            }

            if ( key == "serial_entered" )
            {
                // Searches all nested controls, since the button sits inside startupPanel rather
                // than directly on the page; only PictureBox matches are removed from their
                // parents.
                var reg_buttons = Controls.Find( REGISTER_BUTTON_NAME, true );
                foreach ( var r_control in reg_buttons )
                {
                    if ( r_control is PictureBox )
                        r_control.Parent.Controls.Remove( r_control );
                }
            }
        }
    }
}
