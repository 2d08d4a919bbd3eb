using System;
using System.Windows.Forms;

namespace FastListViewLib
{
    /// <summary>
    /// Supplies FastListView with everything it displays and receives its input events. The view
    /// calls it during layout, painting, hit testing and mouse handling.
    /// </summary>
    public interface IFastListViewDelegate
    {
        int SectionCountForListView(FastListView view);

        /// <summary>
        /// Height in pixels of a section's title. It is always counted, whether the section is
        /// expanded or collapsed.
        /// </summary>
        int SectionTitleHeightForSection(FastListView view, int sectionIndex);

        /// <summary>
        /// topleft is in the control's client coordinates, already shifted by the scroll offset, so
        /// it can be negative.
        /// </summary>
        void DrawSectionTitleForSection(FastListView view,
                                        int sectionIndex,
                                        System.Drawing.Graphics whereToDraw,
                                        System.Drawing.Point topleft);

        int ItemsInSection(FastListView view, int sectionIndex);

        /// <summary>
        /// Every item in a section has this height. It is used as a divisor and must not be zero.
        /// </summary>
        int ItemHeightInSection(FastListView view, int sectionIndex);

        void DrawItem(FastListView view, int sectionIndex,
                      int itemIndex, System.Drawing.Graphics whereToDraw,
                      System.Drawing.Point topleft);

        /// <summary>
        /// A null return suppresses the tooltip.
        /// </summary>
        String TooltipForItem(FastListView view, int sectionIndex, int itemIndex);

        /// <summary>
        /// point is relative to the top-left of the section title.
        /// </summary>
        Cursor CursorForPointInSectionHeader(FastListView view, int sectionIndex, System.Drawing.Point point);

        Cursor CursorForPointInItem(FastListView view, int sectionIndex, int itemIndex, System.Drawing.Point point);

        void MouseClickInSectionHeader(FastListView view, int sectionIndex, System.Drawing.Point point);
        
        void MouseClickInItem(FastListView view, int sectionIndex, int itemIndex, System.Drawing.Point point);

        /// <summary>
        /// Returning false leaves the item without a tooltip and does not clear one already
        /// pending.
        /// </summary>
        bool ShowTooltipInItem(FastListView view, int sectionIndex, int itemIndex, System.Drawing.Point point);
    }
}
