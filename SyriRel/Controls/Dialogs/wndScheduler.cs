using System;
using System.Windows.Forms;
using SyriRel.Logger;
using TaskScheduler;

namespace SyriRel.Controls.Dialogs
{
    /// <summary>
    /// Sets how often the Task Scheduler runs the automatic scan "SyriRel.exe -scan": never,
    /// daily, weekly on a weekday or monthly on a day of the month, at a time. Opens on the
    /// schedule already kept; Never removes it.
    /// </summary>
    public class wndScheduler : Form
    {
        private const string TASK_NAME = "SyriRel scan";

        private ScheduledTasks tasks = new ScheduledTasks();
        private ComboBox cbFrequency;
        private ComboBox cbDay;
        private DateTimePicker dtpTime;
        private Button btnSave;
        private Button btnCancel;

        public wndScheduler()
        {
            InitializeComponent();

            int day = 0;
            dtpTime.Value = DateTime.Today.AddHours(12);
            cbFrequency.SelectedIndex = 0;

            try
            {
                Task task = tasks.OpenTask(TASK_NAME);
                if (task != null && task.Trigger != null)
                {
                    dtpTime.Value = DateTime.Today.AddHours(task.Trigger.StartHour).AddMinutes(task.Trigger.StartMinute);
                    if (task.Trigger is DailyTrigger)
                        cbFrequency.SelectedIndex = 1;
                    if (task.Trigger is WeeklyTrigger)
                    {
                        cbFrequency.SelectedIndex = 2;
                        day = (int)((WeeklyTrigger)task.Trigger).WeekDay;
                    }
                    if (task.Trigger is MonthlyTrigger)
                    {
                        cbFrequency.SelectedIndex = 3;
                        day = ((MonthlyTrigger)task.Trigger).MonthDay - 1;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(Modules.SCHEDULER, ex);
            }

            if (cbDay.Items.Count > day)
                cbDay.SelectedIndex = day;
        }

        /// <summary>
        /// The day list follows the frequency: weekdays for Weekly (index = DayOfWeek), 1 to 31
        /// for Monthly, none otherwise.
        /// </summary>
        private void cbFrequency_SelectedIndexChanged(object sender, EventArgs e)
        {
            cbDay.Items.Clear();
            if (cbFrequency.SelectedIndex == 2)
                cbDay.Items.AddRange(Enum.GetNames(typeof(DayOfWeek)));
            if (cbFrequency.SelectedIndex == 3)
                for (int i = 1; i <= 31; i++)
                    cbDay.Items.Add(i.ToString());
            if (cbDay.Items.Count > 0)
                cbDay.SelectedIndex = 0;

            cbDay.Enabled = cbDay.Items.Count > 0;
            dtpTime.Enabled = cbFrequency.SelectedIndex > 0;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                short hour = (short)dtpTime.Value.Hour;
                short minutes = (short)dtpTime.Value.Minute;

                if (cbFrequency.SelectedIndex == 0)
                {
                    tasks.DeleteTask(TASK_NAME);
                }
                else
                {
                    Task task = tasks.CreateTask(TASK_NAME);
                    task.ApplicationName = Application.ExecutablePath;
                    task.Parameters = "-scan";
                    if (cbFrequency.SelectedIndex == 1)
                        task.Trigger = new DailyTrigger(hour, minutes);
                    if (cbFrequency.SelectedIndex == 2)
                        task.Trigger = new WeeklyTrigger(hour, minutes, (DayOfWeek)cbDay.SelectedIndex);
                    if (cbFrequency.SelectedIndex == 3)
                        task.Trigger = new MonthlyTrigger(hour, minutes, cbDay.SelectedIndex + 1);
                    task.Save();
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(Modules.SCHEDULER, ex);
            }

            Close();
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            Label lblFrequency = new Label();
            Label lblDay = new Label();
            Label lblTime = new Label();
            this.cbFrequency = new ComboBox();
            this.cbDay = new ComboBox();
            this.dtpTime = new DateTimePicker();
            this.btnSave = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            //
            // labels
            //
            lblFrequency.AutoSize = true;
            lblFrequency.Location = new System.Drawing.Point(12, 15);
            lblFrequency.Text = "Scan automatically:";
            lblDay.AutoSize = true;
            lblDay.Location = new System.Drawing.Point(12, 45);
            lblDay.Text = "On:";
            lblTime.AutoSize = true;
            lblTime.Location = new System.Drawing.Point(12, 75);
            lblTime.Text = "At:";
            //
            // cbFrequency
            //
            this.cbFrequency.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbFrequency.Items.AddRange(new object[] { "Never", "Daily", "Weekly", "Monthly" });
            this.cbFrequency.Location = new System.Drawing.Point(130, 12);
            this.cbFrequency.Size = new System.Drawing.Size(140, 21);
            this.cbFrequency.SelectedIndexChanged += new EventHandler(this.cbFrequency_SelectedIndexChanged);
            //
            // cbDay
            //
            this.cbDay.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbDay.Location = new System.Drawing.Point(130, 42);
            this.cbDay.Size = new System.Drawing.Size(140, 21);
            //
            // dtpTime
            //
            this.dtpTime.Format = DateTimePickerFormat.Custom;
            this.dtpTime.CustomFormat = "HH:mm";
            this.dtpTime.ShowUpDown = true;
            this.dtpTime.Location = new System.Drawing.Point(130, 72);
            this.dtpTime.Size = new System.Drawing.Size(140, 20);
            //
            // btnSave
            //
            this.btnSave.Location = new System.Drawing.Point(114, 110);
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.Text = "Save";
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            //
            // btnCancel
            //
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(195, 110);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Text = "Cancel";
            //
            // wndScheduler
            //
            this.AcceptButton = this.btnSave;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(284, 147);
            this.Controls.AddRange(new Control[] { lblFrequency, lblDay, lblTime, this.cbFrequency, this.cbDay, this.dtpTime, this.btnSave, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "wndScheduler";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Manage Schedule";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
