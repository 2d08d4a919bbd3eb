using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using SyriRel.RegScanner;
using SyriRel.DataStore;
using SyriRel;
using static SyriRel.RegistryUtility.Helper;
using SyriRel.Settings;
using SyriRel.Ignore;
using SyriRel.GridViewControl;
using SyriRel.Controls.Dialogs;
using SyriRelControls;
using Thread = System.Threading.Thread;

namespace SyriRel.Controls.Pages
{
    /// <summary>
    /// Hosts every page of the scan section (category select, scanning, fix selection, no errors,
    /// fixing, results, ignore lists, defrag) as separate panels on one control. Each panel is
    /// built once and then hidden or shown, so only one of them is visible at a time.
    /// </summary>
    public class ScanPage : SyriRelPage
    {
        public delegate void AddPageDelegate();
        /// <summary>
        /// Guards the "page ready" flags and page construction, so a page is built at most once
        /// even when Prepare* is called from a worker thread and the UI thread at the same time.
        /// </summary>
        object draw_page_lock = new object();

        #region Controls
        private const string SCAN_CHECKBOX_NAME = "cbScan";


        private const string SCANNING_LABEL_CURRENT = "lbCurrent";
        private const string SCANNING_IMAGE_PROGRESS = "imgProgress";
        private const string SCANNING_LABEL_NAME = "lbScan";
        private const string SCANNING_LABEL_COUNT_NAME = "lbScanCount";
        private const string SCANNING_ERROR_IMAGE_NAME = "imgError";
        private const string SCANNING_ERRORS_TOTAL_LABEL_NAME = "lblTotalErrors";
        private const string SCANNING_BUTTON_NEXT = "btnNext";

        private const string SELECT_FIX_PANEL = "pSelectFix";
        private const string FIX_PROGRESS_BAR_NAME = "pbFix";
        private const string FIX_NEXT_BUTTON_NAME = "btnNext";

        private const string RESULTS_GRID_CONTROL = "gcResults";

        private const string IGNORE_GRID_CONTROL = "gcIgnores";
        private const string IGNORE_KEYWORDS_CONTROL = "gcKeywords";
        private const string IGNORE_TABS_CONTROL = "tbControl";

        /// <summary>
        /// Tab control used on the ignore page. It drops one window message before the base class
        /// sees it.
        /// </summary>
        class TabControlEx : TabControl
        {
            protected override void WndProc(ref Message m)
            {
                // Message 0x200 is rewritten to 0, so base.WndProc never acts on it. Every other
                // message passes through unchanged.
                if (m.Msg == 0x200) m.Msg = 0;
                base.WndProc(ref m);
            }
        }
        #endregion

        /// <summary>
        /// Which scan step is shown when the "scan" section is re-entered: 0 select, 1 scanning, 2
        /// fix selection or no errors, 3 fixing. Message() switches on these exact values.
        /// </summary>
        private int pageNumber;
        /// <summary>
        /// The section currently on screen ("scan", "result", "ignore", "defrag"). Message()
        /// compares it so that re-sending the current section's key does not redraw it.
        /// </summary>
        private string currentSection;
        /// <summary>
        /// The panel currently shown. Each Draw* hides it before showing its own panel, which keeps
        /// exactly one panel visible.
        /// </summary>
        private Panel currentPanel;

        public ScanPage()
        {
            InitializeComponent();
            pageNumber = 0;
            currentSection = "";
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }


        #region Scan Select
        bool scanSelectPageReady;

        // If this bool is true then we are ready to draw the
        // scan select page, otherwise we can not draw it until
        // the prepareScanSelect function has been called.
        bool ScanSelectPageReady
        {
            get
            {
                lock (draw_page_lock) return scanSelectPageReady;
            }

        }
        private Panel selectScanPanel;

        private void AddSelectScanPanel()
        {
            this.Controls.Add(selectScanPanel);
        }

        /// <summary>
        /// This prepares the scan select page, this function must
        /// be called before the scan select page is drawn
        /// </summary>
        public void PrepareScanSelectPage()
        {
            // The whole build runs under the lock, so a second caller waits and then returns early
            // on the ready flag instead of building a second panel.
            lock (draw_page_lock)
            {

                // If this page has already been prepared then we return.
                if (scanSelectPageReady) return;

                // Init
                selectScanPanel = new Panel();
                selectScanPanel.Top = 0;
                selectScanPanel.Left = 0;

                pageNumber = 0;

                selectScanPanel.Controls.Clear();
                selectScanPanel.BackColor = Color.White;
                selectScanPanel.BackgroundImage = Resources.scan_background;
                selectScanPanel.Width = 550;
                selectScanPanel.Height = 400;
                selectScanPanel.BackgroundImageLayout = ImageLayout.None;

                // Prepare
                int top = 42;
                int left = 75;

                // One checkbox per analyzer. The Tag holds the analyzer index, which the change
                // and hover handlers use to map back to Scanner.Instance.Analyzers.
                for (var i = 0; i < Scanner.Instance.Analyzers.Count; i++)
                {
                    var box = new PCheckBox();
                    box.Tag = i;
                    box.Top = top;
                    box.Left = left;
                    box.Name = SCAN_CHECKBOX_NAME + i.ToString();
                    box.Text = Scanner.Instance.Analyzers[i].Name;

                    box.Caption = Scanner.Instance.Analyzers[i].Name;
                    box.Check = Scanner.Instance.Analyzers[i].Enabled;
                    box.Width = 200;

                    box.MouseEnter += new EventHandler(box_MouseEnter);
                    box.ChangeEvent += new PCheckBox.ChangeEventHandler(box_ChangeEvent);

                    // Items up to and including index Count/2 go in the left column, and the rest
                    // start again at the top of a column 275 px to the right. With 7 analyzers,
                    // Count/2 = 3: indexes 0..3 sit at top 42, 65, 88, 111 in the left column, and
                    // 4..6 restart at 42.
                    if (i == Scanner.Instance.Analyzers.Count / 2)
                    {
                        top = 42;
                        left += 275;
                    }
                    else
                    {
                        top += 23;
                    }

                    selectScanPanel.Controls.Add(box);
                }

                // The scan button
                var img = new PictureBox();
                img.Image = Resources.button_start_scan;
                img.Width = Resources.button_start_scan.Width;
                img.Height = Resources.button_start_scan.Height;
                img.Top = 358;
                img.Left = 220;
                img.Cursor = Cursors.Hand;
                img.Click += new EventHandler(imgScan_Click);

                selectScanPanel.Controls.Add(img);

                // The hint
                lblHint = new Label();
                lblHint.Top = 275;
                lblHint.Left = 40;
                lblHint.AutoSize = true;
                lblHint.Font = new Font("Tahoma", 12, GraphicsUnit.Pixel);
                string strHint = "Please select the item(s) you wish to scan, then click the Scan button to continue. We recommend that all items remain checked.";

                // Wraps the hint at the last space at or before index 80, so each line holds at
                // most 80 characters. The remainder after that space carries on to the next pass.
                while (strHint.Length > 80)
                {
                    int i = strHint.LastIndexOf(' ', 80);
                    lblHint.Text += strHint.Substring(0, i) + Environment.NewLine;
                    strHint = strHint.Substring(i + 1);
                }
                lblHint.Text += strHint;

                selectScanPanel.Controls.Add(lblHint);

                // Now that we have prepared the page, we add it to the parent
                // and then hide it. This will take care of the Invokes needed in order
                // to accomplish this.

                if (Store.MainThreadName == Thread.CurrentThread.Name)
                {
                    AddSelectScanPanel();
                }
                else
                {
                    BeginInvoke(new AddPageDelegate(AddSelectScanPanel));
                }

                // Set only after the panel has been added or, off the main thread, its adding
                // posted to the main thread.
                scanSelectPageReady = true;
            }
        }

        /// <summary>
        /// Writes the checkbox state straight into the analyzer's Enabled flag. That flag decides
        /// what the next scan runs and what imgScan_Click counts as work to do.
        /// </summary>
        void box_ChangeEvent(object sender, EventArgs e)
        {
            PCheckBox box = (PCheckBox)sender;
            Scanner.Instance.Analyzers[(int)box.Tag].Enabled = box.Check;
        }

        private void box_MouseEnter(object sender, EventArgs e)
        {
            PCheckBox box = (PCheckBox)sender;
            int i = (int)(box.Tag);
            // The hint text comes from the resource named "hint_" plus the analyzer index, so
            // resource keys must follow analyzer order.
            string strHint = Resources.ResourceManager.GetString("hint_" + i.ToString());
            lblHint.Text = "";

            // Uses the same 80-character wrapping as the initial hint. i is reused here as a split
            // position after it has served as the index.
            while (strHint.Length > 80)
            {
                i = strHint.LastIndexOf(' ', 80);
                lblHint.Text += strHint.Substring(0, i) + Environment.NewLine;
                strHint = strHint.Substring(i + 1);
            }
            lblHint.Text += strHint;
        }

        Label lblHint;
        // Draws the scan select page, if the page has not been prepared then we prepare
        // it and then draw it.
        void DrawScanSelectPage()
        {
            // Hide the current panel
            if (currentPanel != null) currentPanel.Hide();

            // If we are not ready then we prepare
            if (!ScanSelectPageReady)
            {
                PrepareScanSelectPage();
            }

            // Now we show the panel
            selectScanPanel.Show();
            // Returning to the select page clears the finished flag, so the next DrawScanningPage
            // resets its counters instead of replaying the finished state.
            scanFinished = false;
            currentPanel = selectScanPanel;
            currentSection = "scan";
        }

        void imgScan_Click(object sender, EventArgs e)
        {
            // The scan is started only if at least one analyzer is enabled. With none enabled, a
            // warning is shown and nothing runs.
            bool isWorkToDo = false;
            for (int i = 0; i < Scanner.Instance.Analyzers.Count; i++)
                isWorkToDo = isWorkToDo || Scanner.Instance.Analyzers[i].Enabled;

            if (isWorkToDo)
            {
                StartScan();
            }
            else
            {
                RDMessageBox msg = new RDMessageBox();
                msg.show("Warning", "Please select at least one category");
            }
        }

        /// <summary>
        /// Starts the scan
        /// </summary>
        void StartScan()
        {
            // Draw the scanning page
            DrawScanningPage();

            // Start the timer

            Timer timer = new Timer();
            // Polls scanner state every 200 ms on the UI thread. scanTimer_Tick stops this timer
            // itself once CurrentAnalyzer passes the last analyzer.
            timer.Interval = 200;
            timer.Tick += new EventHandler(scanTimer_Tick);
            timer.Start();

            // Start the scan
            Scanner.Instance.Scan();
        }

        void box_CheckedChanged(object sender, EventArgs e)
        {
            PCheckBox box = (PCheckBox)sender;
            Scanner.Instance.Analyzers[(int)box.Tag].Enabled = box.Check;
        }

        #endregion

        #region Scanning
        bool scanningPageReady;

        // If this bool is true then we are ready to draw the
        // scanning page, otherwise we can not draw it until
        // the prepareScanningPage function has been called.
        bool ScanningPageReady
        {
            get
            {
                lock (draw_page_lock) return scanningPageReady;
            }

        }
        private Panel scanningPanel;

        /// <summary>
        /// This prepares the scanning page, this function must
        /// be called before the scanning page is drawn
        /// </summary>
        public void PrepareScanningPage()
        {
            // Same build-once pattern as the select page, under the shared lock.
            lock (draw_page_lock)
            {

                // If this page has already been prepared then we return.
                if (scanningPageReady) return;

                // Init
                scanningPanel = new Panel();
                scanningPanel.Top = 0;
                scanningPanel.Left = 0;
                scanningPanel.BackColor = Color.White;
                scanningPanel.Controls.Clear();
                scanningPanel.BackgroundImage = Resources.scanning_background;
                scanningPanel.Width = 550;
                scanningPanel.Height = 400;
                scanningPanel.BackgroundImageLayout = ImageLayout.None;

                // Prepare
                int top = 45;
                int left = 100;

                // Per analyzer there are three controls: the name label, the count label 40 px to
                // its left, and the status image 60 px to its left. Their names end in the
                // analyzer index so the timer can find them with Controls[name + i].
                for (var i = 0; i < Scanner.Instance.Analyzers.Count; i++)
                {
                    var lb = new Label();
                    lb.Tag = i;
                    lb.Top = top;
                    lb.Left = left;
                    lb.Name = SCANNING_LABEL_NAME + i.ToString();
                    lb.Text = "- " + Scanner.Instance.Analyzers[i].Name;

                    lb.Width = 140;
                    lb.Font = new Font("Tahoma", 12, GraphicsUnit.Pixel);

                    var lbc = new Label();
                    lbc.Top = top;
                    lbc.Left = left - 40;
                    lbc.AutoSize = false;
                    lbc.Width = 40;

                    lbc.TextAlign = ContentAlignment.TopRight;
                    lbc.Anchor = AnchorStyles.Right;
                    lbc.Name = SCANNING_LABEL_COUNT_NAME + i.ToString();
                    lbc.Text = "0";

                    var img = new PictureBox();
                    img.Top = top;
                    img.Left = left - 60;
                    img.Name = SCANNING_ERROR_IMAGE_NAME + i.ToString();
                    img.Width = 20;
                    img.Height = 20;
                    // Tag 0 means the rotating image has not yet been assigned. The timer sets it
                    // to 1 once it has.
                    img.Tag = 0;

                    // Same column split as the select page: after index Count/2 the next row
                    // restarts at top 45, 256 px further right.
                    if (i == Scanner.Instance.Analyzers.Count / 2)
                    {
                        top = 45;
                        left += 256;
                    }
                    else
                    {
                        top += 23;
                    }


                    scanningPanel.Controls.Add(lb);
                    scanningPanel.Controls.Add(lbc);
                    scanningPanel.Controls.Add(img);
                }

              

                // The total errors number
                var errorLabel = new Label();
                errorLabel.Top = top;
                errorLabel.Left = left - 40;
                errorLabel.AutoSize = false;
                errorLabel.Text = "0";
                errorLabel.Width = 40;
                errorLabel.TextAlign = ContentAlignment.TopRight;
                errorLabel.Anchor = AnchorStyles.Right;
                errorLabel.Name = SCANNING_ERRORS_TOTAL_LABEL_NAME;
                errorLabel.Font = new Font("Tahoma", 12, GraphicsUnit.Pixel);
                errorLabel.Font = new Font(errorLabel.Font, FontStyle.Bold);
                errorLabel.ForeColor = Color.FromArgb(231, 103, 0);

                // Animated image shown next to the analyzer currently running.
                rotateImage = Resources.rotation;

                var itemsLabel = new Label();
                itemsLabel.Top = top;
                itemsLabel.Left = left;
                itemsLabel.Text = "- Total Items Found!";
                itemsLabel.Font = new Font("Tahoma", 12, GraphicsUnit.Pixel);
                itemsLabel.Font = new Font(errorLabel.Font, FontStyle.Bold);
                itemsLabel.ForeColor = Color.FromArgb(231, 103, 0);


                var emptyImg = new PictureBox();
                emptyImg.Top = top - 3;
                emptyImg.Left = left - 70;
                emptyImg.Anchor = AnchorStyles.Right;
                emptyImg.Image = new Bitmap(1, 1);
                emptyImg.Width = 1;
                emptyImg.Height = 1;


                scanningPanel.Controls.Add(errorLabel);
                scanningPanel.Controls.Add(emptyImg);
                scanningPanel.Controls.Add(itemsLabel);

                // The progress image
                var pbImg = new PictureBox();
                pbImg.Top = 280;
                pbImg.Left = 30;
                pbImg.Image = Resources.progress;
                pbImg.Width = Resources.progress.Width;
                pbImg.Height = Resources.progress.Height;
                pbImg.Name = SCANNING_IMAGE_PROGRESS;

                scanningPanel.Controls.Add(pbImg);

                // The current label
                var currentLabel = new Label();
                currentLabel.Top = 303;
                currentLabel.Left = 33;
                currentLabel.Width = 470;
                currentLabel.Font = new Font("Tahoma", 12, GraphicsUnit.Pixel);
                currentLabel.Name = SCANNING_LABEL_CURRENT;
                scanningPanel.Controls.Add(currentLabel);

                // The next button
                var nextImg = new PictureBox();
                nextImg.Image = Resources.button_next;
                nextImg.Width = Resources.button_next.Width;
                nextImg.Height = Resources.button_next.Height;
                nextImg.Top = 358;
                nextImg.Left = 220;
                nextImg.Cursor = Cursors.Hand;
                nextImg.Click += new EventHandler(imgNext_Click);
                nextImg.Name = SCANNING_BUTTON_NEXT;
                nextImg.Enabled = true;

                scanningPanel.Controls.Add(nextImg);

                // Now that we have prepared the page, we add it to the parent
                // and then hide it. This will take care of the Invokes needed in order
                // to accomplish this.
                scanningPageReady = true;

                if (Store.MainThreadName == Thread.CurrentThread.Name)
                {
                    AddScanningPanel();
                }
                else
                {
                    BeginInvoke(new AddPageDelegate(AddScanningPanel));
                }
            }
        }

        private void AddScanningPanel()
        {
            this.Controls.Add(scanningPanel);
        }



        Image rotateImage;
        System.Drawing.Imaging.FrameDimension dimension;
        int frameCount;
        int currentFrame;

        int scanCounter;
        bool scanFinished = false;
        // Draws the scan page, this requires that the page either has been prepared
        // or is in the process of being prepared.
        void DrawScanningPage()
        {
            Store.Processing = true;
            pageNumber = 1;
            // Hide the current panel
            if (currentPanel != null) currentPanel.Hide();

            // On first use the panel is built and shown fresh. On later visits the existing
            // controls are reset instead.
            if (!ScanningPageReady)
            {
                // If we are not ready then we prepare
                PrepareScanningPage();
            }
            else
            {
                // A finished scan keeps its counts, so coming back to this page after a scan shows
                // the results instead of zeroes.
                if (!scanFinished)
                {
                    // Reset the count labels
                    for (int i = 0; i < Scanner.Instance.Analyzers.Count; i++)
                    {
                        scanningPanel.Controls[SCANNING_LABEL_COUNT_NAME + i.ToString()].Text = "0";
                        (scanningPanel.Controls[SCANNING_ERROR_IMAGE_NAME + i.ToString()] as PictureBox).Image = null;
                        (scanningPanel.Controls[SCANNING_ERROR_IMAGE_NAME + i.ToString()] as PictureBox).Tag = 0;
                    }

                    scanningPanel.Controls[SCANNING_ERRORS_TOTAL_LABEL_NAME].Text = "0";
                    scanningPanel.Controls[SCANNING_BUTTON_NEXT].Enabled = true;
                    scanningPanel.Controls[SCANNING_LABEL_CURRENT].Enabled = true;
                }

                // Show the current and the progress label
                scanningPanel.Controls[SCANNING_LABEL_CURRENT].Show();
                scanningPanel.Controls[SCANNING_IMAGE_PROGRESS].Show();

                // Now we show the panel
                scanningPanel.Show();
            }


            currentPanel = scanningPanel;
            currentSection = "scan";

            // Re-entering a finished scan page re-runs ScanFinished. This restores the completion
            // text, and can start the fix again if auto repair is on for a registered copy.
            if (scanFinished) ScanFinished();
        }

        void imgNext_Click(object sender, EventArgs e)
        {
            if (!Store.Processing)
            {
                // Auto repair skips the fix selection list and goes straight to fixing, but only
                // on a registered copy. Otherwise the list is shown, or the no-errors page when
                // nothing was found.
                if (SettingsManager.getBoolOption("auto_repair") && Store.GetOption("registered_copy"))
                {
                    StartFix();
                }
                else if (Scanner.Instance.TotalErrors != 0)
                {
                    DrawSelectFixItemsPage();

                }
                else
                {
                    DrawNoErrorsPage();
                }
            }
            else
            {
                RDMessageBox msg = new RDMessageBox();
                msg.show("Please wait", "Please wait for process to complete");
            }
        }
        /// <summary>
        /// This is a timer tick event handler which updates the
        /// scanning page as the scanning is going on.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event arguments</param>
        void scanTimer_Tick(object sender, EventArgs e)
        {
            bool stopTimer = false;
            // CurrentAnalyzer equal to Count means every analyzer is done. In that case it cannot
            // index Analyzers for the "current" text.
            if (Scanner.Instance.CurrentAnalyzer >= Scanner.Instance.Analyzers.Count)
            {
                stopTimer = true;
            }
            else
            {
                scanningPanel.Controls[SCANNING_LABEL_CURRENT].Text = Scanner.Instance.Analyzers[Scanner.Instance.CurrentAnalyzer].Current;
            }


            // Recomputed from zero on each tick as the sum of ErrorCount over analyzers
            // 0..CurrentAnalyzer. For example, counts 3, 0 and 5 give a total of 8.
            int totalErrors = 0;


            // Update the progress label
            for (int i = 0; i <= Scanner.Instance.CurrentAnalyzer; i++)
            {
                // Handle the count
                var lb = scanningPanel.Controls[SCANNING_LABEL_COUNT_NAME + i.ToString()];
                if (lb is Label)
                {
                    int count = Scanner.Instance.Analyzers[i].ErrorCount;
                    totalErrors += count;
                    (lb as Label).Text = count.ToString();
                }

                // Handle the image
                var img = scanningPanel.Controls[SCANNING_ERROR_IMAGE_NAME + i.ToString()];
                if (img is PictureBox)
                {
                    // Finished analyzers with no errors get the green box if they ran and the
                    // empty box if they were disabled. Finished ones with errors fall through to
                    // the red box.
                    if (Scanner.Instance.Analyzers[i].ErrorCount == 0 && i < Scanner.Instance.CurrentAnalyzer)
                    {
                        if (Scanner.Instance.Analyzers[i].Enabled)
                            (img as PictureBox).Image = Resources.checkboxGreen;
                        else
                            (img as PictureBox).Image = Resources.checkboxEmpty;
                    }
                    else if (i == Scanner.Instance.CurrentAnalyzer)
                    {
                        // The animated image is assigned once per analyzer, instead of again on
                        // every 200 ms tick.
                        if ((int)(img as PictureBox).Tag != 1)
                        {
                            (img as PictureBox).Tag = 1;
                            (img as PictureBox).Image = rotateImage;
                            (img as PictureBox).Height = rotateImage.Height;
                            (img as PictureBox).Width = rotateImage.Width;
                        }
                    }
                    else
                    {
                        (img as PictureBox).Image = Resources.checkboxRed;
                    }

                }
            }

            var score = scanningPanel.Controls[SCANNING_ERRORS_TOTAL_LABEL_NAME];
            if (score is Label)
            {
                (score as Label).Text = totalErrors.ToString();
            }

            // See if we should stop the timer
            if (stopTimer)
            {
                (sender as Timer).Stop();
                ScanFinished();
            }

        }

        /// <summary>
        /// This gets called when the scan is finished
        /// </summary>
        void ScanFinished()
        {
            scanFinished = true;
            ResultsFiller.save();
            var next = scanningPanel.Controls[SCANNING_BUTTON_NEXT];
            if (next is PictureBox)
                (next as PictureBox).Enabled = true;

            // Clearing this is what lets imgNext_Click move past the scan page.
            Store.Processing = false;

            scanningPanel.Controls[SCANNING_LABEL_CURRENT].Text = "Your registry scan has been completed, please click the Next button to continue.";
            scanningPanel.Controls[SCANNING_IMAGE_PROGRESS].Hide();

            if (SettingsManager.getBoolOption("auto_repair") && Store.GetOption("registered_copy"))
            {
                StartFix();
            }
        }

        #endregion

        #region SelectFixItems
        bool selectFixPageReady;

        // If this bool is true then we are ready to draw the
        // select fix items page, otherwise we can not draw it until
        // the prepareSelectFixPage function has been called.
        bool SelectFixPageReady
        {
            get
            {
                lock (draw_page_lock) return selectFixPageReady;
            }

        }
        private Panel selectFixPanel;

        private void AddSelectFixPage()
        {
            this.Controls.Add(selectFixPanel);
        }

        Label lblHealthStatus;
        Label lblLoadingScanResults;
        Label lblLastScanFoundNumber;

        /// <summary>
        /// This prepares the select fix items page, this function must
        /// be called before the select fix items page is drawn
        /// </summary>
        public void PrepareSelectFixPage()
        {
            // Build-once under the shared lock, like the other pages.
            lock (draw_page_lock)
            {

                // If this page has already been prepared then we return.
                if (selectFixPageReady) return;

                // Init
                selectFixPanel = new Panel();
                selectFixPanel.Top = 0;
                selectFixPanel.Left = 0;
                selectFixPanel.BackColor = Color.White;
                selectFixPanel.Controls.Clear();
                selectFixPanel.BackgroundImage = Resources.scan_results;
                selectFixPanel.Width = 550;
                selectFixPanel.Height = 400;
                selectFixPanel.BackgroundImageLayout = ImageLayout.None;

                // Prepare

                //scroll container
                Panel contentPanel = new Panel();
                contentPanel.Top = 110;
                contentPanel.Left = 30;
                contentPanel.Width = 500;
                contentPanel.Height = 215;
                contentPanel.BackColor = Color.White;
                contentPanel.Name = SELECT_FIX_PANEL;
                selectFixPanel.Controls.Add(contentPanel);

                // ErrorsList fills contentPanel with the found items. On later visits the panel is
                // cleared and refilled in DrawSelectFixItemsPage.
                new ErrorsList(contentPanel);

                //labels
                Label lb = new Label();
                lb.Text = "Your Registry Health is:";
                lb.AutoSize = true;
                lb.Top = 45;
                lb.Font = new Font("Tahoma", 12, FontStyle.Bold, GraphicsUnit.Pixel);
                lb.Left = 85;
                selectFixPanel.Controls.Add(lb);

                lblHealthStatus = new Label();
                lblHealthStatus.AutoSize = true;
                lblHealthStatus.Top = 45;
                lblHealthStatus.Font = new Font("Tahoma", 12, FontStyle.Bold, GraphicsUnit.Pixel);
                lblHealthStatus.Left = 245;
                selectFixPanel.Controls.Add(lblHealthStatus);

                // Health bands by TotalErrors at build time, set again on later visits in
                // DrawSelectFixItemsPage: 0..100 is GOOD, 101..300 is MODERATE, 301 and up is
                // SEVERE. For example, 300 gives MODERATE and 301 gives SEVERE.
                if (Scanner.Instance.TotalErrors < 101)
                {
                    lblHealthStatus.Text = "GOOD";
                    lblHealthStatus.ForeColor = Color.FromArgb(66, 117, 15);
                }
                else if (Scanner.Instance.TotalErrors < 301)
                {
                    lblHealthStatus.Text = "MODERATE";
                    lblHealthStatus.ForeColor = Color.FromArgb(231, 103, 0);
                }
                else
                {
                    lblHealthStatus.Text = "SEVERE";
                    lblHealthStatus.ForeColor = Color.FromArgb(255, 0, 0);
                }

                Label lb2 = new Label();
                lb2.Text = "Your last Registry Scan found";
                lb2.AutoSize = true;
                lb2.Top = 62;
                lb2.Font = new Font("Tahoma", 12, GraphicsUnit.Pixel);
                lb2.Left = 85;
                selectFixPanel.Controls.Add(lb2);

                lblLoadingScanResults = new Label();
                lblLoadingScanResults.Text = "Loading Scanning Results..." + Environment.NewLine + "Please Wait";
                lblLoadingScanResults.AutoSize = true;
                lblLoadingScanResults.Top = 100;
                lblLoadingScanResults.Font = new Font("Tahoma", 12, FontStyle.Bold, GraphicsUnit.Pixel);
                lblLoadingScanResults.Left = 45;

                lblLoadingScanResults.ForeColor = Color.FromArgb(231, 103, 0);

                lblLastScanFoundNumber = new Label();
                // Text set at build time. Later visits overwrite it in DrawSelectFixItemsPage with
                // a different suffix.
                lblLastScanFoundNumber.Text = Scanner.Instance.TotalErrors.ToString() + " Items!";
                lblLastScanFoundNumber.AutoSize = true;
                lblLastScanFoundNumber.Top = 62;
                lblLastScanFoundNumber.Font = new Font("Tahoma", 12, FontStyle.Bold, GraphicsUnit.Pixel);
                lblLastScanFoundNumber.Left = 255;
                selectFixPanel.Controls.Add(lblLastScanFoundNumber);

                Label lb4 = new Label();
                lb4.Text = "Below are the Items Selected for Repair:";
                lb4.AutoSize = true;
                lb4.Top = 79;
                lb4.Font = new Font("Tahoma", 12, GraphicsUnit.Pixel);
                lb4.Left = 85;
                selectFixPanel.Controls.Add(lb4);

                // The start fix button
                var img = new PictureBox();
                img.Image = Resources.button_start_fix;
                img.Width = Resources.button_start_fix.Width;
                img.Height = Resources.button_start_fix.Height;
                img.Top = 358;
                img.Left = 220;
                img.Cursor = Cursors.Hand;
                img.Click += new EventHandler(imgFix_Click);
                selectFixPanel.Controls.Add(img);


                // Now that we have prepared the page, we add it to the parent
                // and then hide it. This will take care of the Invokes needed in order
                // to accomplish this.

                selectFixPageReady = true;

                if (Store.MainThreadName == Thread.CurrentThread.Name)
                {
                    AddSelectFixPage();
                }
                else
                {
                    BeginInvoke(new AddPageDelegate(AddSelectFixPage));
                }
            }
        }



        /// <summary>
        /// Draws the select fix items page, if the page has not been prepared 
        /// then we prepare it and then draw it.
        /// </summary>
        void DrawSelectFixItemsPage()
        {
            pageNumber = 2;
            // Hide the current panel
            if (currentPanel != null) currentPanel.Hide();

            // If we are not ready then we prepare
            if (!SelectFixPageReady)
            {
                PrepareSelectFixPage();
            }
            else
            {
                // Prepare the errors
                Panel errorsHolders = selectFixPanel.Controls[SELECT_FIX_PANEL] as Panel;
                errorsHolders.Controls.Clear();
                var list = new ErrorsList(errorsHolders);

                // Now we show the panel
                selectFixPanel.Show();

                lblLastScanFoundNumber.Text = Scanner.Instance.TotalErrors.ToString() + " Total Errors!";
                int errors = Scanner.Instance.TotalErrors;
                lblHealthStatus.Text = errors < 101 ? "GOOD" : errors < 301 ? "MODERATE" : "SEVERE";
                lblHealthStatus.ForeColor = errors < 101 ? Color.FromArgb(66, 117, 15) : errors < 301 ? Color.FromArgb(231, 103, 0) : Color.FromArgb(255, 0, 0);
            }

            currentPanel = selectFixPanel;
            currentSection = "scan";
        }

        void imgFix_Click(object sender, EventArgs e)
        {
            // Only registered copies can fix. Otherwise the user is offered an upgrade.
            if (Store.GetOption("registered_copy"))
            {
                StartFix();
            }
            else
            {
                DialogResult res = MessageBox.Show("The evaluation version of SyriRel has detected " + Scanner.Instance.TotalErrors.ToString() + " items. " +
                    "To enable all SyriRel program features, please upgrade your subscription. Would you like to upgrade now?", "Action Required", MessageBoxButtons.YesNo);

                if (res == DialogResult.Yes)
                {
                    // Records that fixing should follow once a serial is entered, then switches to
                    // the serial tab and opens the registration page.
                    Store.SetOption("fix_after_serial_input", true);
                    MessageDispatcher.SendMessage("enter_serial_tab", null);
                    SyriRelControls.LocalHelper.OpenRegistrationPage();
                }
            }
        }

        /// <summary>
        /// Starts the fix
        /// </summary>
        void StartFix()
        {
            // The restore dialog is shown modally before the fixing page, and only when the option
            // is on and there are active errors to fix.
            if (SettingsManager.getBoolOption("create_rollback") && Scanner.Instance.TotalActiveErrors > 0)
            {
                SysRestoreForm restoreDialog = new SysRestoreForm();
                restoreDialog.ShowDialog();
            }
            // Draw the fixing page
            DrawFixingPage();

            // Start the timer
            Timer timer = new Timer();
            // Polls every 100 ms. fixTimer_Tick stops it once CurrentAnalyzer passes the last
            // analyzer.
            timer.Interval = 100;
            timer.Tick += new EventHandler(fixTimer_Tick);
            timer.Start();

            // Start the fix
            Scanner.Instance.Fix();
        }

        #endregion

        #region NoErrors
        bool noErrorsPageReady;

        // If this bool is true then we are ready to draw the
        // no errors select page, otherwise we can not draw it until
        // the prepareno errors struct function has been called.
        bool NoErrorsPageReady
        {
            get
            {
                lock (draw_page_lock) return noErrorsPageReady;
            }

        }
        private Panel noErrorsPanel;

        private void AddNoErrorsPage()
        {
            this.Controls.Add(noErrorsPanel);
        }

        /// <summary>
        /// This prepares the no errors select page, this function must
        /// be called before the no errors select page is drawn
        /// </summary>
        public void PrepareNoErrorsPage()
        {
            // Build-once under the shared lock.
            lock (draw_page_lock)
            {

                // If this page has already been prepared then we return.
                if (noErrorsPageReady) return;

                // Init
                noErrorsPanel = new Panel();
                noErrorsPanel.Top = 0;
                noErrorsPanel.Left = 0;
                noErrorsPanel.BackColor = Color.White;
                noErrorsPanel.Controls.Clear();
                noErrorsPanel.BackgroundImage = Resources.scan_results;
                noErrorsPanel.Width = 550;
                noErrorsPanel.Height = 400;
                noErrorsPanel.BackgroundImageLayout = ImageLayout.None;

                Label lb = new Label();
                lb.Text = "Your Registry Health is:";
                lb.AutoSize = true;
                lb.Top = 45;
                lb.Font = new Font("Tahoma", 9, FontStyle.Bold);
                lb.Left = 85;
                noErrorsPanel.Controls.Add(lb);

                // This reassigns the same lblHealthStatus field used by the fix selection page.
                // After this runs, the field refers to this page's label.
                lblHealthStatus = new Label();
                lblHealthStatus.Text = "HEALTHY";

                lblHealthStatus.AutoSize = true;
                lblHealthStatus.Top = 45;
                lblHealthStatus.Font = new Font("Tahoma", 9, FontStyle.Bold);
                lblHealthStatus.ForeColor = Color.FromArgb(103, 231, 0);
                // Placed right after the preceding AutoSize label, using that label's width at
                // this point.
                lblHealthStatus.Left = lb.Left + lb.Width + 1;
                noErrorsPanel.Controls.Add(lblHealthStatus);

                Label lb2 = new Label();
                lb2.Text = "Your last Registry Scan found";
                lb2.AutoSize = true;
                lb2.Top = 62;
                lb2.Font = new Font("Tahoma", 9);
                lb2.Left = 85;
                noErrorsPanel.Controls.Add(lb2);

                Label lb3 = new Label();
                lb3.Text = "No Items!";
                lb3.AutoSize = true;
                lb3.Top = 62;
                lb3.Font = new Font("Tahoma", 9, FontStyle.Bold);
                lb3.Left = lb2.Left + lb2.Width + 1;
                noErrorsPanel.Controls.Add(lb3);

                // The next button
                var img = new PictureBox();
                img.Image = Resources.button_next;
                img.Width = Resources.button_next.Width;
                img.Height = Resources.button_next.Height;
                img.Top = 358;
                img.Left = 220;
                img.Cursor = Cursors.Hand;
                img.Click += new EventHandler(imgNextGood_Click);

                noErrorsPanel.Controls.Add(img);

                // Now that we have prepared the page, we add it to the parent
                // and then hide it. This will take care of the Invokes needed in order
                // to accomplish this.

                noErrorsPageReady = true;

                if (Store.MainThreadName == Thread.CurrentThread.Name)
                {
                    AddNoErrorsPage();
                }
                else
                {
                    BeginInvoke(new AddPageDelegate(AddNoErrorsPage));
                }
            }
        }

        /// <summary>
        /// Resets the scan flow to the select step, saves results and switches to the results
        /// section.
        /// </summary>
        void imgNextGood_Click(object sender, EventArgs e)
        {
            pageNumber = 0;
            ResultsFiller.save();
            MessageDispatcher.SendMessage("result", null);
        }

        // Draws the no errors select page, if the page has not been prepared then we prepare
        // it and then draw it.
        void DrawNoErrorsPage()
        {
            pageNumber = 2;
            // Hide the current panel
            if (currentPanel != null) currentPanel.Hide();

            // If we are not ready then we prepare
            if (!NoErrorsPageReady)
            {
                PrepareNoErrorsPage();
            }

            // Now we show the panel
            noErrorsPanel.Show();
            currentPanel = noErrorsPanel;
            currentSection = "scan";
        }
        #endregion
        #region Fixing
        bool fixingPageReady;

        // If this bool is true then we are ready to draw the
        // fixing page, otherwise we can not draw it until
        // the prepareFixingPage function has been called.
        bool FixingPageReady
        {
            get
            {
                lock (draw_page_lock) return fixingPageReady;
            }

        }
        private Panel fixingPanel;

        private void AddFixingPage()
        {
            this.Controls.Add(fixingPanel);
        }

        /// <summary>
        /// This prepares the fixing page, this function must
        /// be called before the fixing page is drawn
        /// </summary>
        public void PrepareFixingPage()
        {
            // Build-once under the shared lock.
            lock (draw_page_lock)
            {

                // If this page has already been prepared then we return.
                if (fixingPageReady) return;

                // Init
                fixingPanel = new Panel();
                fixingPanel.Top = 0;
                fixingPanel.Left = 0;
                fixingPanel.BackColor = Color.White;
                fixingPanel.Controls.Clear();
                fixingPanel.Width = 550;
                fixingPanel.Height = 400;

                // The progress bar
                ProgressBar pb = new ProgressBar();
                pb.Top = 200;
                pb.Left = 30;
                pb.Name = FIX_PROGRESS_BAR_NAME;
                pb.Maximum = 100;
                pb.Width = 500;
                pb.Minimum = 0;
                pb.Style = ProgressBarStyle.Continuous;

                fixingPanel.Controls.Add(pb);

                Label lb = new Label();
                lb.Top = 170;
                lb.Left = 50;
                // Three points larger than the label's default font, keeping the same family.
                lb.Font = new Font(lb.Font.FontFamily.ToString(), lb.Font.Size + 3);
                lb.Text = "Fixing Errors...";
                fixingPanel.Controls.Add(lb);

                // Now that we have prepared the page, we add it to the parent
                // and then hide it. This will take care of the Invokes needed in order
                // to accomplish this.

                if (Store.MainThreadName == Thread.CurrentThread.Name)
                {
                    AddFixingPage();
                }
                else
                {
                    BeginInvoke(new AddPageDelegate(AddFixingPage));
                }

                fixingPageReady = true;
            }
        }


        /// <summary>
        /// Draws the fixing page, if the page has not been prepared then we prepare
        /// it and then draw it.
        /// </summary>
        void DrawFixingPage()
        {
            // Marks the app busy while fixing. FixFinished clears it.
            Store.Processing = true;
            pageNumber = 3;
            // Hide the current panel
            if (currentPanel != null) currentPanel.Hide();

            // If we are not ready then we prepare
            if (!FixingPageReady)
            {
                PrepareFixingPage();
            }
            else
            {
                // Reset the progress bar
                (fixingPanel.Controls[FIX_PROGRESS_BAR_NAME] as ProgressBar).Value = 0;

                // Now we show the panel
                fixingPanel.Show();
            }

            currentPanel = fixingPanel;
            currentSection = "scan";
        }

        /// <summary>
        /// This is a timer tick event handler which updates the
        /// fixing page as the fixing is going on.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event arguments</param>
        void fixTimer_Tick(object sender, EventArgs e)
        {
            // Update the progress bar
            if (Scanner.Instance.CurrentAnalyzer >= Scanner.Instance.Analyzers.Count)
            {
                (sender as Timer).Stop();
                FixFinished();
            }
            else
            {
                var pb = fixingPanel.Controls[FIX_PROGRESS_BAR_NAME];
                if (pb is ProgressBar)
                {
                    (pb as ProgressBar).Value = ((pb as ProgressBar).Value + 1) % (pb as ProgressBar).Maximum;
                }
            }
        }


        /// <summary>
        /// This gets called when the fix is finished
        /// </summary>
        void FixFinished()
        {

            // First
            pageNumber = 0;
            ResultsFiller.save();
            // With close_after_fix the parent form is closed here. The cleanup and result message
            // below still run in this call.
            if (SettingsManager.getBoolOption("close_after_fix"))
                ParentForm.Close();

            // Each analyzer's cleanUp runs after results are saved.
            for (int i = 0; i < Scanner.Instance.Analyzers.Count; i++)
            {
                Scanner.Instance.Analyzers[i].cleanUp();
            }

            Store.Processing = false;
            // Send the result message
            MessageDispatcher.SendMessage("result", null);

        }

        #endregion
        #region Results
        bool resultsPageReady;


        // If this bool is true then we are ready to draw the
        // results page, otherwise we can not draw it until
        // the prepareresultsstruct function has been called.
        bool ResultsPageReady
        {
            get
            {
                lock (draw_page_lock) return resultsPageReady;
            }

        }
        private Panel resultsPanel;


        private void AddResultsPage()
        {
            this.Controls.Add(resultsPanel);
        }

        /// <summary>
        /// This prepares the results page, this function must
        /// be called before the results page is drawn
        /// </summary>
        public void PrepareResultsPage()
        {
            // Build-once under the shared lock.
            lock (draw_page_lock)
            {

                // If this page has already been prepared then we return.
                if (resultsPageReady) return;

                // Init
                resultsPanel = new Panel();
                resultsPanel.Top = 0;
                resultsPanel.Left = 0;
                resultsPanel.BackColor = Color.White;
                resultsPanel.Controls.Clear();
                resultsPanel.BackgroundImage = Resources.scan_results_backgound;
                resultsPanel.Width = 550;
                resultsPanel.Height = 400;
                resultsPanel.Font = new Font(FontFamily.GenericSansSerif, 11, GraphicsUnit.Pixel);
                resultsPanel.BackgroundImageLayout = ImageLayout.None;

                // Prepare

                // The grid
                GridControl gc = new GridControl();
                gc.Font = new Font(FontFamily.GenericSansSerif, 11, GraphicsUnit.Pixel);
                gc.Width = 500;
                gc.Height = 300;
                gc.Left = 30;
                gc.Top = 40;
                gc.Name = RESULTS_GRID_CONTROL;
                gc.Table = new DataTable();
                // Column order is fixed: Name, Items, Optimized, Ignored. The widths below are set
                // by index to match it.
                gc.Table.Columns.AddRange(new DataColumn[] { new DataColumn("Name"), new DataColumn("Items"), new DataColumn("Optimized"), new DataColumn("Ignored") });
                int totalCleaned = 0;
                int totalErrors = 0;
                // Fills the table and returns the totals through the ref arguments. Both start at
                // zero here.
                ResultsFiller.create(gc.Table, ref totalErrors, ref totalCleaned);

                gc.GetDataGrid().DataSource = gc.Table.DefaultView;
                gc.GetDataGrid().Columns[0].Width = 320;
                gc.GetDataGrid().Columns[1].Width = 60;
                gc.GetDataGrid().Columns[2].Width = 60;
                gc.GetDataGrid().Columns[3].Width = 60;
                resultsPanel.Controls.Add(gc);

                // The total
                Label lblTotal = new Label();
                lblTotal.Text = "Totals:";
                lblTotal.Left = 300;
                lblTotal.Top = 350;
                lblTotal.AutoSize = true;
                resultsPanel.Controls.Add(lblTotal);

                Label lblTotalItems = new Label();
                lblTotalItems.Text = totalErrors.ToString();
                lblTotalItems.Left = 349;
                lblTotalItems.Name = "lblErrors";
                lblTotalItems.Top = 350;
                lblTotalItems.AutoSize = true;
                resultsPanel.Controls.Add(lblTotalItems);

                Label lblTotalCleaned = new Label();
                lblTotalCleaned.Text = totalCleaned.ToString();
                lblTotalCleaned.Name = "lblCleaned";
                lblTotalCleaned.Left = 410;
                lblTotalCleaned.Top = 350;
                lblTotalCleaned.AutoSize = true;
                resultsPanel.Controls.Add(lblTotalCleaned);

                Label lblTotalIgnored = new Label();
                // Ignored is derived as items minus cleaned. For example, 120 found and 100
                // cleaned shows 20.
                lblTotalIgnored.Text = (totalErrors - totalCleaned).ToString();
                lblTotalIgnored.Name = "lblIgnored";
                lblTotalIgnored.Left = 468;
                lblTotalIgnored.Top = 350;
                lblTotalIgnored.AutoSize = true;

                resultsPanel.Controls.Add(lblTotalIgnored);

                // Now that we have prepared the page, we add it to the parent
                // and then hide it. This will take care of the Invokes needed in order
                // to accomplish this.

                if (Store.MainThreadName == Thread.CurrentThread.Name)
                {
                    AddResultsPage();
                }
                else
                {
                    BeginInvoke(new AddPageDelegate(AddResultsPage));
                }

                resultsPageReady = true;
            }
        }

        /// <summary>
        /// Draws the results page, if the page has not been prepared then we prepare
        /// it and then draw it.
        /// </summary>
        void DrawResultsPage()
        {
            // Hide the current panel
            if (currentPanel != null) currentPanel.Hide();

            // If we are not ready then we prepare
            if (!ResultsPageReady)
            {
                PrepareResultsPage();
            }
            else
            {
                //Update the results page
                GridControl gc = resultsPanel.Controls[RESULTS_GRID_CONTROL] as GridControl;
                int totalCleaned = 0;
                int totalErrors = 0;
                ResultsFiller.create(gc.Table, ref totalErrors, ref totalCleaned);

                (resultsPanel.Controls["lblErrors"] as Label).Text = totalErrors.ToString();
                (resultsPanel.Controls["lblCleaned"] as Label).Text = totalCleaned.ToString();
                (resultsPanel.Controls["lblIgnored"] as Label).Text = (totalErrors - totalCleaned).ToString();

            }

            // Now we show the panel
            resultsPanel.Show();
            currentPanel = resultsPanel;
            currentSection = "result";
        }

        #endregion
        #region Ignore
        bool ignorePageReady;

        // If this bool is true then we are ready to draw the
        // ignore page, otherwise we can not draw it until
        // the prepareIgnorePage function has been called.
        bool IgnorePageReady
        {
            get
            {
                lock (draw_page_lock) return ignorePageReady;
            }

        }
        private Panel ignorePanel;

        private void AddIgnorePage()
        {
            this.Controls.Add(ignorePanel);
        }

        /// <summary>
        /// This prepares the ignore page, this function must
        /// be called before the ignore page is drawn
        /// </summary>
        public void PrepareIgnorePage()
        {
            // Build-once under the shared lock.
            lock (draw_page_lock)
            {

                // If this page has already been prepared then we return.
                if (ignorePageReady) return;

                // Init
                TabControl ignoreTabs = new TabControlEx();

                ignoreTabs.Name = IGNORE_TABS_CONTROL;

                // Tab 0 holds keywords and tab 1 holds entries. The click handlers and
                // DrawIgnorePage reach the grids through Controls[0] and Controls[1], so this
                // order must stay.
                ignoreTabs.TabPages.Add("Keywords");
                ignoreTabs.TabPages.Add("Entries");

                // Init
                ignorePanel = new Panel();
                ignorePanel.Top = 0;
                ignorePanel.Left = 0;
                ignorePanel.BackColor = Color.White;
                ignorePanel.Controls.Clear();
                ignorePanel.BackgroundImage = Resources.ignore_list_background;
                ignorePanel.Width = 550;
                ignorePanel.Height = Resources.ignore_list_background.Height;
                ignorePanel.BackgroundImageLayout = ImageLayout.None;

                // Prepare
                ignoreTabs.Width = 500;
                ignoreTabs.Height = 355;
                ignoreTabs.Left = 30;
                ignoreTabs.Top = 30;

                ignorePanel.Controls.Add(ignoreTabs);

                // The grid

                GridControl ignoreGrid = new GridControl();

                // Prepare the grid
                ignoreGrid.Width = 490;
                ignoreGrid.Height = 280;
                ignoreGrid.Left = 0;
                ignoreGrid.Top = 0;
                ignoreGrid.Name = IGNORE_GRID_CONTROL;

                // Prepare the grid
                GridControl ignoreKeywords = new GridControl();
                ignoreKeywords.Width = 490;
                ignoreKeywords.Height = 280;
                ignoreKeywords.Left = 0;
                ignoreKeywords.Top = 0;
                ignoreKeywords.Name = IGNORE_KEYWORDS_CONTROL;
                // Keyword cells enter edit mode as soon as they are focused.
                ignoreKeywords.GetDataGrid().EditMode = DataGridViewEditMode.EditOnEnter;

                noIgnores = new Label();
                noIgnores.AutoSize = true;
                noIgnores.Text = "To select ignore items, you must first run the Registry Scan.";
                noIgnores.Font = new Font("Tahoma", 12, GraphicsUnit.Pixel);
                noIgnores.Left = 30;
                noIgnores.Top = 20;
                noIgnores.Visible = false;

                ignoreTabs.TabPages[0].BackColor = Color.White;
                ignoreTabs.TabPages[1].BackColor = Color.White;

                ignoreTabs.TabPages[1].Controls.Add(noIgnores);
                ignoreKeywords.Table = new DataTable();
                ignoreKeywords.Font = new Font(FontFamily.GenericSansSerif, 11, GraphicsUnit.Pixel);
                ignoreKeywords.Table.Columns.AddRange(new DataColumn[] { new DataColumn("Name") });
                IgnoreFiller.createKeywords(ignoreKeywords.Table);
                ignoreKeywords.GetDataGrid().DataSource = ignoreKeywords.Table.DefaultView;
                ignoreKeywords.GetDataGrid().Columns[0].Width = 470;


                // Prepare the table
                ignoreGrid.Table = new DataTable();
                ignoreGrid.Font = new Font(FontFamily.GenericSansSerif, 11, GraphicsUnit.Pixel);
                ignoreGrid.Table.Columns.AddRange(new DataColumn[] { new DataColumn("Category"), new DataColumn("Name") });
                IgnoreFiller.create(ignoreGrid.Table);
                ignoreGrid.GetDataGrid().DataSource = ignoreGrid.Table.DefaultView;
                ignoreGrid.GetDataGrid().Columns[0].Width = 100;
                ignoreGrid.GetDataGrid().Columns[1].Width = 370;

                // Controls 

                addKeywordButton = new PictureBox();
                addKeywordButton.Image = Resources.add;
                addKeywordButton.Width = Resources.add.Width;
                addKeywordButton.Height = Resources.add.Height;
                addKeywordButton.Top = 285;
                addKeywordButton.Cursor = Cursors.Hand; ;
                addKeywordButton.Left = 90;
                addKeywordButton.Click += new EventHandler(btnAddNewKeyword_Click);

                removeSelectedKeywordButton = new PictureBox();
                removeSelectedKeywordButton.Image = Resources.button_remove_selected;
                removeSelectedKeywordButton.Width = Resources.button_remove_selected.Width;
                removeSelectedKeywordButton.Height = Resources.button_remove_selected.Height;
                removeSelectedKeywordButton.Top = 285;
                removeSelectedKeywordButton.Left = 210;
                removeSelectedKeywordButton.Cursor = Cursors.Hand; ;
                removeSelectedKeywordButton.Click += new EventHandler(btnRemoveKeyword_Click);


                ignoreTabs.TabPages[0].Controls.Add(addKeywordButton);
                ignoreTabs.TabPages[0].Controls.Add(removeSelectedKeywordButton);

                removeAllButton = new PictureBox();
                removeAllButton.Image = Resources.button_remove_all;
                removeAllButton.Width = Resources.button_remove_all.Width;
                removeAllButton.Height = Resources.button_remove_all.Height;
                removeAllButton.Top = 285;
                removeAllButton.Cursor = Cursors.Hand;
                removeAllButton.Left = 70;
                removeAllButton.Click += new EventHandler(removeAllButton_Click);
                ignoreTabs.TabPages[1].Controls.Add(removeAllButton);

                removeSelectedButton = new PictureBox();
                removeSelectedButton.Image = Resources.button_remove_selected;
                removeSelectedButton.Width = Resources.button_remove_selected.Width;
                removeSelectedButton.Height = Resources.button_remove_selected.Height;
                removeSelectedButton.Top = 285;

                removeSelectedButton.Left = 230;
                removeSelectedButton.Cursor = Cursors.Hand;
                removeSelectedButton.Click += new EventHandler(removeSelectedButton_Click);

                ignoreTabs.TabPages[1].Controls.Add(removeSelectedButton);
                // With no ignored entries, the grid and its buttons are hidden and the "run a scan
                // first" label is shown instead.
                if (ignoreGrid.Table.Rows.Count == 0)
                {
                    ignoreGrid.Visible = false;
                    noIgnores.Visible = true;
                    removeAllButton.Visible = false;
                    removeSelectedButton.Visible = false;
                }
                ignoreTabs.TabPages[1].Controls.Add(ignoreGrid);

                ignoreTabs.TabPages[0].Controls.Add(ignoreKeywords);

                ignoreTabs.TabPages[0].UseVisualStyleBackColor = false;
                ignoreTabs.TabPages[1].UseVisualStyleBackColor = false;

                // Now that we have prepared the page, we add it to the parent
                // and then hide it. This will take care of the Invokes needed in order
                // to accomplish this.

                if (Store.MainThreadName == Thread.CurrentThread.Name)
                {
                    AddIgnorePage();
                }
                else
                {
                    BeginInvoke(new AddPageDelegate(AddIgnorePage));
                }

                ignorePageReady = true;
            }
        }

        void btnRemoveKeyword_Click(object sender, EventArgs e)
        {
            // The grid is found by walking panel, then the tab control, then tab 0, then the grid
            // by name. This depends on the names and tab order set in PrepareIgnorePage.
            GridControl ignoreKeywords = ignorePanel.Controls[IGNORE_TABS_CONTROL].
                                              Controls[0].Controls[IGNORE_KEYWORDS_CONTROL] as GridControl;

            DataGridView dgv = ignoreKeywords.GetDataGrid();

            // Only the first selected row is removed. After that the table is rebuilt from
            // Ignores.
            if (dgv.SelectedRows.Count > 0)
            {
                Ignores.remove_keyword(dgv.SelectedRows[0].Cells[0].Value.ToString());

                IgnoreFiller.createKeywords(ignoreKeywords.Table);
                dgv.Refresh();
            }
        }

        void btnAddNewKeyword_Click(object sender, EventArgs e)
        {
            string input = "";
            if (UIUtility.InputBox.Show("Enter keyword", "Keyword to ignore:", ref input) == DialogResult.OK)
            {
                GridControl ignoreKeywords = ignorePanel.Controls[IGNORE_TABS_CONTROL].
                                             Controls[0].Controls[IGNORE_KEYWORDS_CONTROL] as GridControl;

                DataGridView dgv = ignoreKeywords.GetDataGrid();
                // An empty input is ignored even after OK is pressed.
                if (input != "")
                {
                    Ignores.add_keyword(input);

                    IgnoreFiller.createKeywords(ignoreKeywords.Table);
                    dgv.Refresh();
                }
            }
        }

        void removeSelectedButton_Click(object sender, EventArgs e)
        {
            GridControl ignoreGrid = ignorePanel.Controls[IGNORE_TABS_CONTROL].
                                              Controls[1].Controls[IGNORE_GRID_CONTROL] as GridControl;

            DataGridView dgv = ignoreGrid.GetDataGrid();

            if (dgv.SelectedRows.Count > 0)
            {
                // Arguments are Name (cell 1) first, then Category (cell 0), which is the reverse
                // of the column order.
                Ignores.remove(dgv.SelectedRows[0].Cells[1].Value.ToString(),
                            dgv.SelectedRows[0].Cells[0].Value.ToString());

                IgnoreFiller.create(ignoreGrid.Table);
                dgv.Refresh();
            }
        }

        void removeAllButton_Click(object sender, EventArgs e)
        {
            GridControl ignoreGrid = ignorePanel.Controls[IGNORE_TABS_CONTROL].
                                                     Controls[1].Controls[IGNORE_GRID_CONTROL] as GridControl;

            DataGridView dgv = ignoreGrid.GetDataGrid();

            // Removes every row shown in the grid. The table is rebuilt only once, after the loop.
            for (int i = 0; i < dgv.RowCount; i++)
            {
                Ignores.remove(dgv.Rows[i].Cells[1].Value.ToString(),
                                    dgv.Rows[i].Cells[0].Value.ToString());
            }

            IgnoreFiller.create(ignoreGrid.Table);
            dgv.Refresh();
        }

        PictureBox removeAllButton, removeSelectedButton,
                    addKeywordButton, removeSelectedKeywordButton;
        Label noIgnores;
        /// <summary>
        /// Draws the ignore page, if the page has not been prepared then we prepare
        /// it and then draw it.
        /// </summary>
        void DrawIgnorePage()
        {
            // Hide the current panel
            if (currentPanel != null) currentPanel.Hide();

            // If we are not ready then we prepare
            if (!IgnorePageReady)
            {
                PrepareIgnorePage();
            }
            else
            {
                GridControl ignoreGrid = ignorePanel.Controls[IGNORE_TABS_CONTROL].
                                    Controls[1].Controls[IGNORE_GRID_CONTROL] as GridControl;

                // Refills both tables on each visit and switches between the grid and the
                // empty-state label depending on whether any entries remain.
                IgnoreFiller.create(ignoreGrid.Table);

                if (ignoreGrid.Table.Rows.Count == 0)
                {
                    ignoreGrid.Visible = false;
                    noIgnores.Visible = true;
                    removeAllButton.Visible = false;
                    removeSelectedButton.Visible = false;
                }
                else
                {
                    ignoreGrid.Visible = true;
                    noIgnores.Visible = false;
                    removeAllButton.Visible = true;
                    removeSelectedButton.Visible = true;
                }

                GridControl ignoreKeywords = ignorePanel.Controls[IGNORE_TABS_CONTROL].
                                     Controls[0].Controls[IGNORE_KEYWORDS_CONTROL] as GridControl;

                IgnoreFiller.createKeywords(ignoreKeywords.Table);
            }

            // Now we show the panel
            ignorePanel.Show();
            currentPanel = ignorePanel;
            currentSection = "ignore";
        }

        #endregion
        #region Defrag
        bool defragPageReady;


        // If this bool is true then we are ready to draw the
        // defrag page, otherwise we can not draw it until
        // the preparedefragstruct function has been called.
        bool DefragPageReady
        {
            get
            {
                lock (draw_page_lock) return defragPageReady;
            }

        }
        private Panel defragPanel;

        private void AddDefragPage()
        {
            this.Controls.Add(defragPanel);
        }

        /// <summary>
        /// This prepares the defrag page, this function must
        /// be called before the defrag page is drawn
        /// </summary>
        public void PrepareDefragPage()
        {
            // Build-once under the shared lock. Only the background is set here, and
            // DrawDefragPage adds the content.
            lock (draw_page_lock)
            {

                // If this page has already been prepared then we return.
                if (defragPageReady) return;

                // Init
                defragPanel = new Panel();
                defragPanel.Top = 0;
                defragPanel.Left = 0;
                defragPanel.BackColor = Color.White;
                defragPanel.Controls.Clear();
                defragPanel.BackgroundImage = Resources.defrag_background;
                defragPanel.Width = Resources.defrag_background.Width;
                defragPanel.Height = Resources.defrag_background.Height;
                defragPanel.BackgroundImageLayout = ImageLayout.None;

                // Now that we have prepared the page, we add it to the parent
                // and then hide it. This will take care of the Invokes needed in order
                // to accomplish this.

                if (Store.MainThreadName == Thread.CurrentThread.Name)
                {
                    AddDefragPage();
                }
                else
                {
                    BeginInvoke(new AddPageDelegate(AddDefragPage));
                }

                defragPageReady = true;
            }
        }



        /// <summary>
        /// Draws the defrag page, if the page has not been prepared then we prepare
        /// it and then draw it.
        /// </summary>
        void DrawDefragPage()
        {
            // Hide the current panel
            if (currentPanel != null) currentPanel.Hide();

            // If we are not ready then we prepare
            if (!DefragPageReady)
            {
                PrepareDefragPage();
            }
            else
            {
                // Content is rebuilt on every draw, so status, last date and buttons always follow
                // DefragManager and the DefragmentScheduled setting.
                defragPanel.Controls.Clear();
            }


            // The label

            Label lbStatus = new Label();
            lbStatus.AutoSize = true;

            lbStatus.Left = 360;
            lbStatus.Top = 276;
            lbStatus.Font = new Font("Tahoma", 11, FontStyle.Bold);
            defragPanel.Controls.Add(lbStatus);

            PictureBox healhty = new PictureBox();
            healhty.Top = 275;
            healhty.Left = 325;
            defragPanel.Controls.Add(healhty);

            // Draw the current status
            if (DefragManager.CurrentFragmentationState ==
                    RegistryFragmentationState.Fragmented)
            {
                lbStatus.ForeColor = Color.FromArgb(255, 0, 0);
                lbStatus.Text = "Fragmented";
                healhty.Image = Resources.icon_fragmented;
                healhty.Height = Resources.icon_fragmented.Height;
                healhty.Width = Resources.icon_fragmented.Width;
                
            }
            else
            {
                lbStatus.ForeColor = Color.FromArgb(66, 117, 15);
                lbStatus.Text = "Healthy";
                healhty.Image = Resources.icon_healthy;
                healhty.Height = Resources.icon_healthy.Height;
                healhty.Width = Resources.icon_healthy.Width;
            }

            Label lbLastTime = new Label();
            lbLastTime.Text = DefragManager.LastDefragDate;
            lbLastTime.AutoSize = true;

            lbLastTime.Left = 200;
            lbLastTime.Top = 305;
            lbLastTime.Font = new Font("Tahoma", 11, FontStyle.Bold);
            defragPanel.Controls.Add(lbLastTime);

            // The start button

            if (SettingsManager.getBoolOption("DefragmentScheduled"))
            {
                var img1 = new PictureBox();
                img1.Image = Resources.button_reboot_now;
                img1.Width = Resources.button_reboot_now.Width;
                img1.Height = Resources.button_reboot_now.Height;
                img1.Left = 27;
                img1.Top = 357;
                img1.Click += new EventHandler(btnRebootNow_Click);
                img1.Cursor = Cursors.Hand;
                defragPanel.Controls.Add(img1);

                var img2 = new PictureBox();
                img2.Image = Resources.button_cancel_defrag;
                img2.Width = Resources.button_cancel_defrag.Width;
                img2.Height = Resources.button_cancel_defrag.Height;
                img2.Left = 284;
                img2.Top = 357;
                img2.Cursor = Cursors.Hand;
                img2.Click += new EventHandler(btnCancelDefrag_Click);

                defragPanel.Controls.Add(img2);
            }
            else
            {
                var img = new PictureBox();
                img.Image = Resources.button_start_defrag;
                img.Width = Resources.button_start_defrag.Width;
                img.Height = Resources.button_start_defrag.Height;
                img.Left = 143;
                img.Top = 357;
                img.Cursor = Cursors.Hand;
                img.Click += new EventHandler(pbStartDefrag_Click);

                defragPanel.Controls.Add(img);
            }
            // Now we show the panel
            defragPanel.Show();
            currentPanel = defragPanel;
            currentSection = "defrag";
        }

        private void btnCancelDefrag_Click(object sender, EventArgs e)
        {
            DefragManager.CancelDefrag();
            // Redraws so the start button replaces reboot and cancel.
            DrawDefragPage();
        }

        private void btnRebootNow_Click(object sender, EventArgs e)
        {
            WindowsController.ExitWindows(RestartOptions.Reboot, false);
        }

        /// <summary>
        /// This method gets called when the user clicks the start defrag button
        /// </summary>
        private void pbStartDefrag_Click(object sender, EventArgs e)
        {
            // Nothing is shown when setup returns false. On success the user chooses between
            // rebooting now or redrawing the page with the scheduled buttons.
            if (DefragManager.SetUpDefrag())
            {

                // Prompt the user to reboot now
                if (MessageBox.Show("Registry defragmentation requires your computer to be rebooted. " +
                            "You can reboot now or do it manually at a later time. " +
                            Environment.NewLine + Environment.NewLine +
                            "Do you want to reboot now? " + Environment.NewLine + Environment.NewLine +
                            "Press YES to reboot now or NO to manually reboot later.",
                    "Confirm Reboot", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    WindowsController.ExitWindows(RestartOptions.Reboot, false);

                }
                else
                {
                    DrawDefragPage();
                }
            }
        }

        #endregion
        /// <summary>
        /// Routes dispatcher messages. Section keys are ignored when that section is already
        /// showing. "scan" resumes the step stored in pageNumber, and any other value does nothing.
        /// </summary>
        public override void Message(string key, object e)
        {
            if (key == "scan" && currentSection != key)
            {
                switch (pageNumber)
                {
                    case 0:
                        DrawScanSelectPage();
                        break;
                    case 1:
                        DrawScanningPage();
                        break;
                    case 2:
                        if (Scanner.Instance.TotalErrors != 0)
                            DrawSelectFixItemsPage();
                        else
                            DrawNoErrorsPage();
                        break;
                    case 3:
                        DrawFixingPage();
                        break;
                    default:
                        break;
                }

                return;
            }

            if (key == "result" && currentSection != key)
            {
                DrawResultsPage();
                return;
            }

            if (key == "ignore" && currentSection != key)
            {
                DrawIgnorePage();
                return;
            }

            // Starting a scan by message only happens while the scan section is showing.
            if (key == "go_scanning" && currentSection == "scan")
            {
                StartScan();
                return;
            }

            // Starts a fix unconditionally, without the registered-copy check in imgFix_Click.
            if (key == "go_fining")
            {
                StartFix();
                return;
            }

            // "defrag" always redraws, even when already showing, so the content is refreshed.
            if (key == "defrag")
            {
                DrawDefragPage();
                return;
            }

        }
        #region Component Designer generated code

        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ScanPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Name = "ScanPage";
            this.Size = new System.Drawing.Size(550, 400);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
