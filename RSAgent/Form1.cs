using System;
using System.Windows.Forms;

namespace RSAgent
{
    /// <summary>
    /// The agent's window for an unregistered copy: Register and Support open their pages in the
    /// browser, Close ends the agent.
    /// </summary>
    public class Form1 : Form
    {
        private Label lblMessage;
        private Button btnRegister;
        private Button btnSupport;
        private Button btnClose;

        public Form1()
        {
            InitializeComponent();
        }

        private void btnRegister_Click(object sender, EventArgs e)
        {
            LocalHelper.OpenRegistrationPage();
        }

        private void btnSupport_Click(object sender, EventArgs e)
        {
            LocalHelper.OpenSupportPage();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.btnRegister = new Button();
            this.btnSupport = new Button();
            this.btnClose = new Button();
            this.SuspendLayout();
            this.lblMessage.Location = new System.Drawing.Point(12, 12);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(336, 40);
            this.lblMessage.Text = "This copy of SyriRel is not registered. Register it to enable all of its features.";
            this.btnRegister.Location = new System.Drawing.Point(12, 64);
            this.btnRegister.Name = "btnRegister";
            this.btnRegister.Size = new System.Drawing.Size(104, 28);
            this.btnRegister.Text = "Register";
            this.btnRegister.Click += new EventHandler(this.btnRegister_Click);
            this.btnSupport.Location = new System.Drawing.Point(128, 64);
            this.btnSupport.Name = "btnSupport";
            this.btnSupport.Size = new System.Drawing.Size(104, 28);
            this.btnSupport.Text = "Support";
            this.btnSupport.Click += new EventHandler(this.btnSupport_Click);
            this.btnClose.Location = new System.Drawing.Point(244, 64);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(104, 28);
            this.btnClose.Text = "Close";
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            this.ClientSize = new System.Drawing.Size(360, 104);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.btnRegister);
            this.Controls.Add(this.btnSupport);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "SyriRel";
            this.ResumeLayout(false);
        }
    }
}
