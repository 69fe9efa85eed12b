/*
 * A modal password prompt: the constructor keeps the expected password, each showing clears the
 * box and shows the red complaint when the last OK did not match it, and the OK handler records
 * the typed text for the caller to compare.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Garranix.Tools.Properties;


namespace Garranix.Tools.Controls
{
    /// <summary>
    /// Asks for the password of the package manifest. OK closes the dialog whatever was typed: the
    /// caller compares Password and shows the same dialog again after a wrong one, which then says
    /// so and starts with an empty box.
    /// </summary>
    public class EnterPasswordDialog : Form
    {
        /// <summary>
        /// Used only to decide whether the complaint label shows; the dialog itself never rejects
        /// an OK.
        /// </summary>
        private readonly string _expectedPassword;

        private PictureBox pbKeys;

        private Label lblPassword;

        private TextBox txtPassword;

        private Label lblWrongPassword;

        private Button btnOk;

        private Button btnCancel;

        public EnterPasswordDialog(string expectedPassword)
        {
            this._expectedPassword = expectedPassword;
            this.InitializeComponent();
        }

        /// <summary>
        /// The password typed at the last OK.
        /// </summary>
        public string Password { get; private set; }

        protected override void OnVisibleChanged(EventArgs e)
        {
            if (this.Visible)
            {
                // Null before the first OK, so the first showing has no complaint.
                this.lblWrongPassword.Visible = this.Password != null && this.Password != this._expectedPassword;
                // Cleared on every showing, so a wrong password is never offered again as it
                // stands.
                this.txtPassword.Text = string.Empty;
                this.ActiveControl = this.txtPassword;
            }

            base.OnVisibleChanged(e);
        }

        private void BtnOkClick(object sender, EventArgs e)
        {
            // Runs while the OK click is handled, so Password is set by the time ShowDialog
            // returns OK; Cancel leaves the value of the previous OK in place.
            this.Password = this.txtPassword.Text;
        }

        private void InitializeComponent()
        {
            this.pbKeys = new PictureBox();
            this.lblPassword = new Label();
            this.txtPassword = new TextBox();
            this.lblWrongPassword = new Label();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();

            // pbKeys
            this.pbKeys.Image = Resources.icon_keys;
            this.pbKeys.Location = new Point(12, 12);
            this.pbKeys.Name = "pbKeys";
            this.pbKeys.Size = new Size(32, 32);
            this.pbKeys.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pbKeys.TabStop = false;

            // lblPassword
            this.lblPassword.Location = new Point(56, 12);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new Size(256, 20);
            this.lblPassword.TabIndex = 0;
            this.lblPassword.Text = "Enter the password to continue:";
            this.lblPassword.TextAlign = ContentAlignment.MiddleLeft;

            // txtPassword
            this.txtPassword.Location = new Point(56, 36);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new Size(256, 20);
            this.txtPassword.TabIndex = 1;
            this.txtPassword.UseSystemPasswordChar = true;

            // lblWrongPassword
            this.lblWrongPassword.ForeColor = Color.Red;
            this.lblWrongPassword.Location = new Point(56, 60);
            this.lblWrongPassword.Name = "lblWrongPassword";
            this.lblWrongPassword.Size = new Size(256, 20);
            this.lblWrongPassword.TabIndex = 2;
            this.lblWrongPassword.Text = "The password is incorrect. Please try again.";
            this.lblWrongPassword.TextAlign = ContentAlignment.MiddleLeft;
            this.lblWrongPassword.Visible = false;

            // btnOk
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new Point(156, 88);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = "&OK";
            this.btnOk.Click += this.BtnOkClick;

            // btnCancel
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(237, 88);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "&Cancel";

            // EnterPasswordDialog
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(324, 123);
            this.Controls.Add(this.pbKeys);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblWrongPassword);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = Resources.favicon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EnterPasswordDialog";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Password";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
