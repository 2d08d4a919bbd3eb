/*
 * Draws a vertically scrolling list of collapsible sections and their items, with every height,
 * drawing call, cursor, click and tooltip supplied by an IFastListViewDelegate. Prepare or Update
 * reads the section count and sizes isExpanded, and Recalculate then sums the visible content
 * height and sets the scroll bar range. Paint and the hit test whereIsPoint walk the sections top
 * to bottom in content coordinates, which are client coordinates plus scrollBar.Value. Mouse moves
 * over an item arm a timer, and once it fires the item's tooltip is shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;



namespace FastListViewLib
{
    public partial class FastListView : UserControl
    {
        /// <summary>
        /// Source of all section counts, heights and drawing. While it is null, Prepare, Update and
        /// the mouse handlers do nothing.
        /// </summary>
        private IFastListViewDelegate delegate_;

        public FastListView()
        {
            InitializeComponent();
            // Drawing goes to an off-screen buffer first, so the full repaint after each scroll
            // step does not flicker.
            this.DoubleBuffered = true;

            // -1 in toolTipSection and toolTipItem means no item is waiting for a tooltip.
            toolTipSection = -1;
            toolTipItem = -1;

            toolTipTimer = new Timer();
            toolTip = new ToolTip();

            toolTipTimer.Tick += new EventHandler(toolTipTimer_Tick);

            MouseWheel += new MouseEventHandler(FastListView_MouseWheel);
        }

        /// <summary>
        /// Delta is 120 per wheel notch, so one notch moves the view by 12 pixels, down for a
        /// negative Delta. The result is clamped to 0..Maximum before it is assigned.
        /// </summary>
        private void FastListView_MouseWheel(object sender, MouseEventArgs e)
        {
            int newValue = -e.Delta / 10 + scrollBar.Value;

            if (newValue < 0)
            {
                scrollBar.Value = 0;
            }
            else if (newValue > scrollBar.Maximum)
            {
                scrollBar.Value = scrollBar.Maximum;
            }
            else
            {
                scrollBar.Value = newValue;
            }
            Invalidate();
        }

        public IFastListViewDelegate Delegate
        {
            get { return delegate_;}
            set { delegate_ = value;}
        }

        /// <summary>
        /// Maps a client point to a section header or an item. For example, with scroll 0 and a
        /// 20-pixel title followed by expanded 10-pixel items, y = 35 gives item (35-20)/10 = 1
        /// with LocalY 5. If nothing is hit, both Fits flags stay false.
        /// </summary>
        private PointFoundInfo whereIsPoint(int x, int y)
        {
            PointFoundInfo info = new PointFoundInfo();
            info.FitsSectionHeader = false;
            info.FitsSectionItem = false;

            // Converts to content coordinates so the walk can start at content Y 0.
            y = y + scrollBar.Value;

            int currentY = 0;
            for (int i = 0; i < sectionCount; i++)
            {
                // Sections are ordered top to bottom, so once the running offset passes y no later
                // section can match.
                if (currentY > y)
                {
                    break;
                }

                if (currentY <= y && currentY + Delegate.SectionTitleHeightForSection(this, i) > y)
                {
                    info.SectionIndex = i;
                    info.FitsSectionHeader = true;

                    // that's what we need
                    info.LocalX = x;
                    info.LocalY = y - currentY;

                    return info;
                }

                currentY += Delegate.SectionTitleHeightForSection(this, i);

                // Collapsed sections take up only their title height. ItemHeightInSection is a
                // divisor here, so it must not be zero.
                if (isExpanded[i])
                {
                    // is Item?
                    int itemIndex = (y - currentY)/Delegate.ItemHeightInSection(this, i);

                    // A y below this section's last item gives an index past ItemsInSection, and
                    // the walk moves on to the next section.
                    if (itemIndex >= 0 && itemIndex < Delegate.ItemsInSection(this, i))
                    {
                        info.FitsSectionItem = true;
                        info.SectionIndex = i;
                        info.ItemIndex = itemIndex;

                        info.LocalX = x;
                        info.LocalY = y - currentY - Delegate.ItemHeightInSection(this, i)*itemIndex;

                        return info;
                    }

                    currentY += Delegate.ItemHeightInSection(this, i)*Delegate.ItemsInSection(this, i);
                }
            }

            return info;
        }

        /// <summary>
        /// Walks the sections in content order. Sections entirely above scrollBar.Value are only
        /// measured, and drawing stops once content passes the bottom edge. Every delegate draw
        /// point has scrollBar.Value subtracted, which turns it into a client coordinate.
        /// </summary>
        private void FastListView_Paint(object sender, PaintEventArgs e)
        {
            // section and item starts with Y
            int currentItemY = 0;

            for (int i = 0; i < sectionCount; i++)
            {
                // the same local value
                int currentSectionY = currentItemY;

                // if we part of invisible list then break
                if (currentItemY > scrollBar.Value + this.Height)
                {
                    break;
                }

                // the first bottom visible line
                int sectionFirstVisibleLine = currentItemY + Delegate.SectionTitleHeightForSection(this, i);

                // the last visible line
                int sectionLastVisibleBottomLine = sectionFirstVisibleLine;

                if (isExpanded[i])
                {
                    sectionLastVisibleBottomLine += Delegate.ItemHeightInSection(this, i)*Delegate.ItemsInSection(this, i);
                }

                // The section ends above the viewport, so its full height is added to the running
                // offset without drawing anything.
                if (sectionLastVisibleBottomLine < scrollBar.Value)
                {
                    // Skip it, because it is above the visible part
                    currentItemY += Delegate.SectionTitleHeightForSection(this, i);

                    if (isExpanded[i])
                    {
                        currentItemY += Delegate.ItemHeightInSection(this, i) * Delegate.ItemsInSection(this, i);
                    }

                    continue;
                }

                // we have visible lines, search...

                // if section title we visible
                int firstItemIndex = 0;
                int firstVisibleItem = 0;

                // The title is drawn only when its bottom edge is below the scroll offset. A title
                // that is partly scrolled off is not drawn.
                if (sectionFirstVisibleLine > scrollBar.Value)
                {
                    // ok, lets draw it than
                    Delegate.DrawSectionTitleForSection(this, i, e.Graphics, new Point(0, currentSectionY - scrollBar.Value));
                    
                    // increment the Y offset
                    currentSectionY += Delegate.SectionTitleHeightForSection(this, i);

                    firstItemIndex = 0;
                }
                else
                {
                    currentSectionY += Delegate.SectionTitleHeightForSection(this, i);

                    // try to decide how many items are invisible
                    int invisibleHeight = scrollBar.Value - sectionFirstVisibleLine;

                    // Integer division rounds down, so a partly hidden item is still drawn. For
                    // example, 25 hidden pixels with 10-pixel items give firstItemIndex 2, drawn
                    // from its top 5 pixels above the edge.
                    int invisibleItems = invisibleHeight/Delegate.ItemHeightInSection(this, i);

                    firstItemIndex = invisibleItems;
                    
                    currentSectionY += firstItemIndex*Delegate.ItemHeightInSection(this, i);
                    firstVisibleItem = firstItemIndex;
                }

                int drawedItems = 0;

                if (isExpanded[i])
                {
                    for (int j = firstItemIndex; j < Delegate.ItemsInSection(this, i); j++)
                    {
                        if (currentSectionY > scrollBar.Value + Height)
                        {
                            break;
                        }

                        Delegate.DrawItem(this, i, j, e.Graphics, new Point(0, currentSectionY - scrollBar.Value));
                        
                        currentSectionY += Delegate.ItemHeightInSection(this, i);

                        drawedItems++;
                    }

                    // have we items scrolled to top ?
                    currentSectionY += (Delegate.ItemsInSection(this, i) - drawedItems - firstVisibleItem)*
                                       Delegate.ItemHeightInSection(this, i);
                }

                currentItemY = currentSectionY;
            }
        }

        /// <summary>
        /// isExpanded is null until Prepare or Update has run, and sectionIndex must be below
        /// sectionCount.
        /// </summary>
        public void ExpandSection(int sectionIndex)
        {
            isExpanded[sectionIndex] = true;

            Recalculate();
        }

        public void CollapseSection(int sectionIndex)
        {
            isExpanded[sectionIndex] = false;

            Recalculate();
        }

        public bool IsExpanded(int sectionIndex)
        {
            return isExpanded[sectionIndex];
        }

        public void ChangeExpandState(int sectionIndex)
        {
           isExpanded[sectionIndex] = !isExpanded[sectionIndex];

            Recalculate();
        }

        public void RemoveItem(int sectionIndex, int itemIndex)
        {   
            Recalculate();
        }

        public void RemoveSection(int sectionIndex)
        {
            Recalculate();
        }

        /// <summary>
        /// Reloads the section count from the delegate and collapses every section.
        /// </summary>
        public void Prepare()
        {
            if (Delegate != null)
            {
                sectionCount = Delegate.SectionCountForListView(this);
                isExpanded = new bool[sectionCount];

                for (int i = 0; i < sectionCount; i++)
                {
                    isExpanded[i] = false;
                }

                Recalculate();
            }
        }

        /// <summary>
        /// Unlike Prepare, this keeps existing expand states. Array.Resize keeps the leading
        /// entries, adds new entries as false, and creates the array if it is null.
        /// </summary>
        public void Update()
        {
            if (Delegate != null)
            {
                sectionCount = Delegate.SectionCountForListView(this);

                if (isExpanded == null || isExpanded.Length != sectionCount)
                {
                    Array.Resize(ref isExpanded, sectionCount);
                }

                Recalculate();
            }
        }

        /// <summary>
        /// Sums each title height plus the items of expanded sections, then sizes the scroll bar
        /// from that total and repaints.
        /// </summary>
        private void Recalculate()
        {
            totalHeight = 0;

            for (int i = 0; i < sectionCount;i++)
            {
                totalHeight += Delegate.SectionTitleHeightForSection(this, i);

                if (isExpanded[i])
                {
                    totalHeight += Delegate.ItemHeightInSection(this, i) * Delegate.ItemsInSection(this, i);
                }
            }

            // The scrollable range is the content height that does not fit, plus 5. For example,
            // 500 pixels of content in a 410-pixel control gives Maximum 95.
            int hiddenHeight = totalHeight - Height + 5;

            if (hiddenHeight > 0)
            {
                scrollBar.Show();
                scrollBar.Maximum = hiddenHeight;
            }
            else
            {
                // Value and Maximum are reset before hiding so content that now fits is not drawn
                // shifted up, nor moved by the mouse wheel.
                scrollBar.Value = 0;
                scrollBar.Maximum = 0;
                scrollBar.Hide();
            }
            
            Invalidate();
        }


        private void scrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            Invalidate();
        }

        private void FastListView_Resize(object sender, EventArgs e)
        {
            Recalculate();
        }

        /// <summary>
        /// Each tick adds the timer interval to toolTipTimerValue until it reaches 300. The next
        /// tick then stops the timer, resets the counter, and shows the pending item's tooltip for
        /// 2000 ms at the current mouse position.
        /// </summary>
        private void toolTipTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (toolTipTimerValue < 300)
                {
                    toolTipTimerValue += toolTipTimer.Interval;
                }
                else
                {
                    toolTipTimer.Enabled = false;
                    toolTipTimer.Stop();
                    toolTipTimerValue = 0;

                    if (toolTipItem != -1 && toolTipSection != -1)
                    {
                        Point point = this.PointToClient(Control.MousePosition);

                        // A null tip from the delegate means nothing is shown.
                        string tip = Delegate.TooltipForItem(this, toolTipSection, toolTipItem);

                        if (tip != null)
                        {
                            toolTip.Show(tip, this, point, 2000);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions from the delegate or the tooltip are written to the console instead
                // of reaching the message loop.
                System.Console.WriteLine(exception.Message);
            }
        }

        /// <summary>
        /// Milliseconds counted by toolTipTimer_Tick since the timer started.
        /// </summary>
        private int toolTipTimerValue;

        /// <summary>
        /// Arms the tooltip timer for a newly hovered item. While the timer is already running,
        /// moving to another item does not retarget it.
        /// </summary>
        private void mouseMoveInItem(FastListView view, int sectionIndex, int itemIndex, Point point)
        {
            try
            {
                if (sectionIndex != -1 && itemIndex != -1)
                {
                    if (toolTipSection != sectionIndex || toolTipItem != itemIndex)
                    {
                        if (!toolTipTimer.Enabled)
                        {
                            toolTipSection = sectionIndex;
                            toolTipItem = itemIndex;

                            toolTipTimer.Start();
                            toolTipTimer.Enabled = true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                System.Console.WriteLine(exception.Message);
            }
        }

        private ToolTip toolTip;
        private Timer toolTipTimer;

        private int toolTipSection;
        private int toolTipItem;

        /// <summary>
        /// One expand flag per section, indexed like the delegate's sections.
        /// </summary>
        private bool[] isExpanded;

        /// <summary>
        /// Content height in pixels, as computed by Recalculate.
        /// </summary>
        private int totalHeight;
        private int sectionCount;

        /// <summary>
        /// Sets the cursor from the delegate for headers and items. An item that wants a tooltip
        /// arms the timer. Anything other than an item clears the pending tooltip and hides the
        /// visible one.
        /// </summary>
        private void FastListView_MouseMove(object sender, MouseEventArgs e)
        {
             if (Delegate != null)
             {
                 PointFoundInfo info = this.whereIsPoint(e.X, e.Y);

                 if (info.FitsSectionHeader)
                 {
                     this.Cursor = Delegate.CursorForPointInSectionHeader(this, info.SectionIndex, new Point(info.LocalX, info.LocalY));
                 }

                 if (info.FitsSectionItem)
                 {
                     this.Cursor = Delegate.CursorForPointInItem(this, info.SectionIndex, info.ItemIndex, new Point(info.LocalX, info.LocalY));

                     if (Delegate.ShowTooltipInItem(this,info.SectionIndex, info.ItemIndex, new Point(info.LocalX, info.LocalY)))
                     {
                         mouseMoveInItem(this, info.SectionIndex, info.ItemIndex, new Point(info.LocalX, info.LocalY));
                         return;
                     }
                 }
                 else
                 {
                     toolTipSection = -1;
                     toolTipItem = -1;
                     
                     toolTipTimer.Enabled = false;
                     toolTipTimer.Stop();

                     toolTip.Hide(this);
                 }
             }
        }

        /// <summary>
        /// Forwards a click to the delegate with coordinates local to the header or item that was
        /// hit.
        /// </summary>
        private void FastListView_MouseClick(object sender, MouseEventArgs e)
        {
            if (Delegate != null)
            {
                PointFoundInfo info = this.whereIsPoint(e.X, e.Y);

                if (info.FitsSectionHeader)
                {
                    Delegate.MouseClickInSectionHeader(this, info.SectionIndex,
                                                       new Point(info.LocalX, info.LocalY));
                }

                if (info.FitsSectionItem)
                {
                    Delegate.MouseClickInItem(this, info.SectionIndex,
                                              info.ItemIndex, new Point(info.LocalX, info.LocalY));
                }
            }
        }

        /// <summary>
        /// Result of whereIsPoint. At most one of the Fits flags is set, and the indices and local
        /// coordinates are meaningful only when one of them is.
        /// </summary>
        class PointFoundInfo
        {
            private bool fitsSectionHeader;
            private bool fitsSectionItem;

            private int sectionIndex;
            private int itemIndex;

            /// <summary>
            /// Offsets within the matched header or item. LocalX equals the client X.
            /// </summary>
            private int localX;
            private int localY;

            public int LocalX
            {
                get { return localX; }
                set { localX = value; }
            }

            public int LocalY
            {
                get { return localY; }
                set { localY = value; }
            }

            public bool FitsAnything
            {
                get
                {
                    return fitsSectionHeader || fitsSectionItem;
                }
            }

            public bool FitsSectionHeader
            {
                get { return fitsSectionHeader; }
                set { fitsSectionHeader = value; }
            }

            public bool FitsSectionItem
            {
                get { return fitsSectionItem; }
                set { fitsSectionItem = value; }
            }

            public int SectionIndex
            {
                get { return sectionIndex; }
                set { sectionIndex = value; }
            }

            public int ItemIndex
            {
                get { return itemIndex; }
                set { itemIndex = value; }
            }
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        private void FastListView_Scroll(object sender, ScrollEventArgs e)
        {
            MessageBox.Show("123");
        }
    }
}
