/*
 * A logon dialog whose three text boxes are its only state: the constructor fills them after
 * InitializeComponent creates them, the UserName, Password and Domain properties read them live,
 * and SetTranslations can replace the visible texts before the dialog is shown. The domain label
 * keeps its English text, as SetTranslations takes no text for it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Garranix.Tools.Properties;


namespace Garranix.Tools.Controls
{
    /// <summary>
    /// Asks for the account that logs on automatically after a reboot. The boxes start with the
    /// values given, and the caller reads the typed values back after OK.
    /// </summary>
    public class EnterUserPasswordDialog : Form
    {
        private PictureBox pbKeys;

        private Label lblLogin;

        private Label lblUserName;

        private TextBox txtUserName;

        private Label lblPassword;

        private TextBox txtPassword;

        private Label lblDomain;

        private TextBox txtDomain;

        private Button btnOk;

        private Button btnCancel;

        public EnterUserPasswordDialog(string userName, string password, string domain)
        {
            // Must come first: the text boxes are null until InitializeComponent creates them, so
            // setting Text before it would throw NullReferenceException.
            this.InitializeComponent();
            this.txtUserName.Text = userName;
            this.txtPassword.Text = password;
            this.txtDomain.Text = domain;
        }

        public string UserName
        {
            // Reads the box live, so after Cancel it still returns whatever was typed; the caller
            // tells OK from Cancel by the DialogResult.
            get { return this.txtUserName.Text; }
        }

        public string Password
        {
            get { return this.txtPassword.Text; }
        }

        public string Domain
        {
            get { return this.txtDomain.Text; }
        }

        /// <summary>
        /// Applies the texts of the current language. A missing translation leaves the English
        /// text in place.
        /// </summary>
        public void SetTranslations(string title, string login, string userName, string password, string ok, string cancel)
        {
            // Passing the form itself sets the window title.
            SetText(this, title);
            SetText(this.lblLogin, login);
            SetText(this.lblUserName, userName);
            SetText(this.lblPassword, password);
            SetText(this.btnOk, ok);
            SetText(this.btnCancel, cancel);
        }

        protected override void OnShown(EventArgs e)
        {
            // The user name is usually right already, so the password is what gets typed.
            this.ActiveControl = string.IsNullOrEmpty(this.txtUserName.Text) ? this.txtUserName : this.txtPassword;
            base.OnShown(e);
        }

        private static void SetText(Control control, string text)
        {
            // An empty string counts as missing too, so no label can be blanked through this
            // method.
            if (!string.IsNullOrEmpty(text))
            {
                control.Text = text;
            }
        }

        private void InitializeComponent()
        {
            this.pbKeys = new PictureBox();
            this.lblLogin = new Label();
            this.lblUserName = new Label();
            this.txtUserName = new TextBox();
            this.lblPassword = new Label();
            this.txtPassword = new TextBox();
            this.lblDomain = new Label();
            this.txtDomain = new TextBox();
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

            // lblLogin
            this.lblLogin.Font = new Font(this.Font, FontStyle.Bold);
            this.lblLogin.Location = new Point(56, 12);
            this.lblLogin.Name = "lblLogin";
            this.lblLogin.Size = new Size(256, 20);
            this.lblLogin.TabIndex = 0;
            this.lblLogin.Text = "Login";
            this.lblLogin.TextAlign = ContentAlignment.MiddleLeft;

            // lblUserName
            this.lblUserName.Location = new Point(56, 40);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.Size = new Size(80, 20);
            this.lblUserName.TabIndex = 1;
            this.lblUserName.Text = "Username";
            this.lblUserName.TextAlign = ContentAlignment.MiddleLeft;

            // txtUserName
            this.txtUserName.Location = new Point(140, 40);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new Size(172, 20);
            this.txtUserName.TabIndex = 2;

            // lblPassword
            this.lblPassword.Location = new Point(56, 66);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new Size(80, 20);
            this.lblPassword.TabIndex = 3;
            this.lblPassword.Text = "Password";
            this.lblPassword.TextAlign = ContentAlignment.MiddleLeft;

            // txtPassword
            this.txtPassword.Location = new Point(140, 66);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new Size(172, 20);
            this.txtPassword.TabIndex = 4;
            this.txtPassword.UseSystemPasswordChar = true;

            // lblDomain
            this.lblDomain.Location = new Point(56, 92);
            this.lblDomain.Name = "lblDomain";
            this.lblDomain.Size = new Size(80, 20);
            this.lblDomain.TabIndex = 5;
            this.lblDomain.Text = "Domain";
            this.lblDomain.TextAlign = ContentAlignment.MiddleLeft;

            // txtDomain
            this.txtDomain.Location = new Point(140, 92);
            this.txtDomain.Name = "txtDomain";
            this.txtDomain.Size = new Size(172, 20);
            this.txtDomain.TabIndex = 6;

            // btnOk
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new Point(156, 124);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 7;
            this.btnOk.Text = "Ok";

            // btnCancel
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(237, 124);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Cancel";

            // EnterUserPasswordDialog
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(324, 159);
            this.Controls.Add(this.pbKeys);
            this.Controls.Add(this.lblLogin);
            this.Controls.Add(this.lblUserName);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblDomain);
            this.Controls.Add(this.txtDomain);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = Resources.favicon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EnterUserPasswordDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Logon credentials";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
