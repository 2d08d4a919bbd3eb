/*
 * Draws the registry scanner's findings as a collapsible, grouped list. Each analyzer that
 * currently has results becomes a section, and each of its results becomes an item row.
 * FastListView calls back into the delegate methods here for counts, heights, drawing, cursors,
 * clicks and tooltips, and each of them resolves a section through analyzerIndexBySectionIndex.
 * Ignoring results removes them from the analyzer's list, so the section mapping is rebuilt before
 * the view is refreshed. Hit tests reuse the drawing offsets, so the two must be changed together.
 */
using System;
using FastListViewLib;
using System.Windows.Forms;
using SyriRel.RegScanner;
using System.Drawing;

namespace SyriRel.Controls.Pages
{
    public class ErrorsList : IFastListViewDelegate
    {
        private FastListView fastListView;

        private Panel panel;

        /// <summary>
        /// Maps a visible section index to a position in Scanner.Instance.Analyzers, skipping
        /// analyzers with no results. For example, if analyzers 0 and 2 have results and analyzer 1
        /// has none, entries 0 and 1 hold 0 and 2.
        /// </summary>
        private int[] analyzerIndexBySectionIndex;

        /// <summary>
        /// Replaces full hive names anywhere in the string with their short forms, so
        /// HKEY_LOCAL_MACHINE\SOFTWARE\X becomes HKLM\SOFTWARE\X.
        /// </summary>
        private string makeShorter(string key)
        {
            key = key.Replace("HKEY_CLASSES_ROOT", "HKCR");
            key = key.Replace("HKEY_CURRENT_USER", "HKCU");
            key = key.Replace("HKEY_LOCAL_MACHINE", "HKLM");
            key = key.Replace("HKEY_USERS", "HKU");
            return key;
        }

        public ErrorsList(Panel panel)
        {
            this.panel = panel;
            draw();
        }

        private void treeView1_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Puts a fixed 500x215 list into the host panel, and sets up the delegate and the section
        /// mapping before Prepare runs.
        /// </summary>
        private void draw()
        {
            fastListView = new FastListView();
            fastListView.Width = 500;
            fastListView.Height = 215;
            panel.Controls.Add(fastListView);

            fastListView.Delegate = this;
            // Sized for every analyzer, which is the most sections there can ever be.
            analyzerIndexBySectionIndex = new int[Scanner.Instance.Analyzers.Count];
            updateAnalizersRelation();
            fastListView.Prepare();
        }

        /// <summary>
        /// Uses the same non-empty filter as SectionCountForListView; if the two disagree, sections
        /// point at the wrong analyzer.
        /// </summary>
        private void updateAnalizersRelation()
        {
            int sectionIndex = 0;
            for (int i = 0; i < Scanner.Instance.Analyzers.Count; i++)
            {
                if (Scanner.Instance.Analyzers[i].getResults().Count > 0)
                {
                    analyzerIndexBySectionIndex[sectionIndex] = i;
                    sectionIndex++;
                }
            }
        }

        /// <summary>
        /// Recounts on each call rather than reading the mapping, so the count follows result lists
        /// as they shrink.
        /// </summary>
        public int SectionCountForListView(FastListView view)
        {
            int result = 0;
            for (int i = 0; i < Scanner.Instance.Analyzers.Count; i++)
            {
                if (Scanner.Instance.Analyzers[i].getResults().Count > 0)
                {
                    result++;
                }
            }

            return result;
        }

        public int SectionTitleHeightForSection(FastListView view, int sectionIndex)
        {
            return 25;
        }

        /// <summary>
        /// Header layout from the row's top-left is an expand or collapse icon at x+8, a tri-state
        /// checkbox at x+32, the analyzer name at x+50 and an underlined ignore link at x+434.
        /// </summary>
        public void DrawSectionTitleForSection(FastListView view, int sectionIndex, Graphics whereToDraw, System.Drawing.Point topleft)
        {
            string title = Scanner.Instance.Analyzers[analyzerIndexBySectionIndex[sectionIndex]].Name;
            Pen p = new Pen(Color.FromArgb(231, 103, 0), 1);
          
            using (Font bold = new Font("Tahoma", 12, FontStyle.Bold, GraphicsUnit.Pixel))
                whereToDraw.DrawString(title, bold, p.Brush, topleft.X + 50, topleft.Y + 2);

            if (!view.IsExpanded(sectionIndex))
                whereToDraw.DrawImage(SyriRelControls.Resources.exp, topleft.X + 8, topleft.Y);
            else
                whereToDraw.DrawImage(SyriRelControls.Resources.minus, topleft.X + 8, topleft.Y);

            int activeErrors = Scanner.Instance.Analyzers[analyzerIndexBySectionIndex[sectionIndex]].ActiveErrorCount;
            int errors = Scanner.Instance.Analyzers[analyzerIndexBySectionIndex[sectionIndex]].ErrorCount;

            // None active shows an empty box, all active shows a checked box, and any other mix,
            // such as 3 of 10, shows a partial box.
            if (activeErrors == 0)
                whereToDraw.DrawImage(SyriRelControls.Resources.checkbox_empty, topleft.X + 32, topleft.Y + 2);
            else if (activeErrors == errors)
                whereToDraw.DrawImage(SyriRelControls.Resources.checkbox_checked, topleft.X + 32, topleft.Y + 2);
            else
                whereToDraw.DrawImage(SyriRelControls.Resources.checkbox_part, topleft.X + 32, topleft.Y + 2);

            Pen pen = new Pen(Color.Blue, 1);
            Font font = new Font("Tahoma", 12, FontStyle.Bold | FontStyle.Underline, GraphicsUnit.Pixel);

            whereToDraw.DrawString("ignore", font, pen.Brush, topleft.X + 434, topleft.Y + 1);
            p.Dispose();
            pen.Dispose();
            font.Dispose();
        }

        public int ItemsInSection(FastListView view, int sectionIndex)
        {
            return Scanner.Instance.Analyzers[analyzerIndexBySectionIndex[sectionIndex]].getResults().Count;
        }

        public int ItemHeightInSection(FastListView view, int sectionIndex)
        {
            return 25;
        }

        public void DrawItem(FastListView view, int sectionIndex, int itemIndex, Graphics whereToDraw, System.Drawing.Point topleft)
        {
            RegScanner.Analyzers.Outcomes.AnalyserOutcome outcome = Scanner.Instance.Analyzers[analyzerIndexBySectionIndex[sectionIndex]].getResults()[itemIndex];
            
            string displayString = outcome.Key+outcome.Value;
            displayString = makeShorter(displayString);
            // Paths longer than 51 characters keep their first 26 and last 25 characters around an
            // ellipsis, so a 60-character path is drawn as 26 + "..." + 25 = 54 characters and
            // keeps both ends visible.
            if (displayString.Length > 51)
                displayString = displayString.Substring(0, 26) + "..." + displayString.Substring(displayString.Length - 25);

            Pen p = new Pen(Color.Black, 1);

            if (outcome.Active)
                whereToDraw.DrawImage(SyriRelControls.Resources.checkbox_checked, topleft.X + 32, topleft.Y + 2);
            else
                whereToDraw.DrawImage(SyriRelControls.Resources.checkbox_empty, topleft.X + 32, topleft.Y + 2);

            using (Font regular = new Font("Tahoma", 12, GraphicsUnit.Pixel))
                whereToDraw.DrawString(displayString, regular, p.Brush, topleft.X + 50, topleft.Y + 2);

            Pen pen = new Pen(Color.Blue, 1);
            Font font = new Font("Tahoma", 12, FontStyle.Bold | FontStyle.Underline, GraphicsUnit.Pixel);

            whereToDraw.DrawString("ignore", font, pen.Brush, topleft.X + 434, topleft.Y + 1);
            p.Dispose();
            pen.Dispose();
            font.Dispose();
        }

        /// <summary>
        /// Hit tests take points relative to the row's top-left and mirror the drawing offsets; the
        /// expand and checkbox areas take their size from the icon images.
        /// </summary>
        private bool inExpandSign(int x, int y)
        {
            return x >= 8 && x < 8 + SyriRelControls.Resources.exp.Width && y >= 0 && y < SyriRelControls.Resources.exp.Height;
        }

        private bool inCheckbox(int x, int y)
        {
            return x >= 32 && x < 32 + SyriRelControls.Resources.checkbox_checked.Width && y >= 0 && y < SyriRelControls.Resources.checkbox_checked.Height;
        }

        private bool inIgnore(int x, int y)
        {
            return x >= 434 && x < 476 && y >= 1 && y < 12;
        }

        private bool inMainArea(int x, int y)
        {
            // The text area to the left of the ignore link, used only to decide whether a tooltip
            // shows.
            return x >= 50 && x < 430 && y >= 0 && y < 25;
        }

        public Cursor CursorForPointInSectionHeader(FastListView view, int sectionIndex, System.Drawing.Point point)
        {
            if (inExpandSign(point.X, point.Y) || inCheckbox(point.X, point.Y) || inIgnore(point.X, point.Y))
            {
                return Cursors.Hand;
            }

            return Cursors.Default;
        }

        /// <summary>
        /// Item rows have no expand icon, so only the checkbox and the ignore link get the hand
        /// cursor.
        /// </summary>
        public Cursor CursorForPointInItem(FastListView view, int sectionIndex, int itemIndex, System.Drawing.Point point)
        {
            if (inCheckbox(point.X, point.Y) || inIgnore(point.X, point.Y))
            {
                return Cursors.Hand;
            }

            return Cursors.Default;
        }

        public void MouseClickInSectionHeader(FastListView view, int sectionIndex, System.Drawing.Point point)
        {
            if (inExpandSign(point.X, point.Y))
            {
                view.ChangeExpandState(sectionIndex);
            }

            if (inCheckbox(point.X, point.Y))
            {
                // Every result is set to the opposite of "all active": with 10 of 10 active all
                // turn off, and with 4 of 10 all turn on. The counts are read once, before any
                // flag changes, so every result gets the same value.
                int activeErrors = Scanner.Instance.Analyzers[analyzerIndexBySectionIndex[sectionIndex]].ActiveErrorCount;
                int errors = Scanner.Instance.Analyzers[analyzerIndexBySectionIndex[sectionIndex]].ErrorCount;

                for (int i = 0; i < Scanner.Instance.Analyzers[analyzerIndexBySectionIndex[sectionIndex]].getResults().Count; i++)
                {
                    if (activeErrors == errors) Scanner.Instance.Analyzers[analyzerIndexBySectionIndex[sectionIndex]].getResults()[i].Active = false;
                    else Scanner.Instance.Analyzers[analyzerIndexBySectionIndex[sectionIndex]].getResults()[i].Active = true;
                }

                // Only flags change here, not the list, so a repaint is enough and the mapping
                // stays valid.
                view.Invalidate();
            }
            if (inIgnore(point.X, point.Y))
            {
                // For each result this calls Ignore, clears the Active flag and adds one to
                // Ignored; save later counts Ignored toward Found.
                for (int i = 0; i < Scanner.Instance.Analyzers[analyzerIndexBySectionIndex[sectionIndex]].getResults().Count; i++)
                {
                    Scanner.Instance.Analyzers[analyzerIndexBySectionIndex[sectionIndex]].getResults()[i].Ignore();
                    Scanner.Instance.Analyzers[analyzerIndexBySectionIndex[sectionIndex]].getResults()[i].Active = false;
                    Scanner.Instance.Analyzers[analyzerIndexBySectionIndex[sectionIndex]].Ignored++;
                }
                Scanner.Instance.Analyzers[analyzerIndexBySectionIndex[sectionIndex]].getResults().Clear();
                // The emptied analyzer no longer forms a section, so the mapping is rebuilt before
                // the view updates, and later sections shift down by one.
                updateAnalizersRelation();
                view.Update();
            }
        }

        public void MouseClickInItem(FastListView view, int sectionIndex, int itemIndex, System.Drawing.Point point)
        {
            if (inCheckbox(point.X, point.Y))
            {
                // Toggles only this result; the header checkbox follows on repaint because it is
                // recomputed from the counts.
                RegScanner.Analyzers.Outcomes.AnalyserOutcome outcome = Scanner.Instance.Analyzers[analyzerIndexBySectionIndex[sectionIndex]].getResults()[itemIndex];
                outcome.Active = !outcome.Active;
                view.Invalidate();
            }
            if (inIgnore(point.X, point.Y))
            {
                // Removal shifts later item indices down by one, and removing the last item
                // empties the section, which is why the mapping is rebuilt.
                Scanner.Instance.Analyzers[analyzerIndexBySectionIndex[sectionIndex]].getResults()[itemIndex].Ignore();
                Scanner.Instance.Analyzers[analyzerIndexBySectionIndex[sectionIndex]].getResults().RemoveAt(itemIndex);
                Scanner.Instance.Analyzers[analyzerIndexBySectionIndex[sectionIndex]].Ignored++;
                updateAnalizersRelation();
                view.Update();
            }
        }

        public string TooltipForItem(FastListView view, int sectionIndex, int itemIndex)
        {
            // The tooltip gives the full key and value, without shortening or truncation.
            RegScanner.Analyzers.Outcomes.AnalyserOutcome outcome = Scanner.Instance.Analyzers[analyzerIndexBySectionIndex[sectionIndex]].getResults()[itemIndex];
            return outcome.Key+outcome.Value;
        }

        public bool ShowTooltipInItem(FastListView view, int sectionIndex, int itemIndex, System.Drawing.Point point)
        {
            return inMainArea(point.X, point.Y);
        }
    }
}
