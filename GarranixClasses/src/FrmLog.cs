/*
 * Shows lines of log text in a read-only, non-wrapping rich text box inside a fixed tool window
 * that the OK button or Enter closes. The constructor colours each line as it appends it. Lines
 * containing "error" are red, lines containing "warning" are dark orange, and all others are
 * black. Each time the form is activated, the caret moves to the end of the text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Garranix.Classes
{
    public class FrmLog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button _btnOk;
        private System.Windows.Forms.RichTextBox _rtbLog;
        private System.ComponentModel.Container components;

        public FrmLog(string[] sLogText)
        {
            InitializeComponent();
            foreach (string sLine in sLogText)
            {
                // The colour has to be set before AppendText, because appended text takes the
                // current selection colour. Resetting it to black first stops one line's colour
                // from carrying over to the next line.
                _rtbLog.SelectionColor = Color.Black;
                if (sLine.ToLower().Contains("error")) _rtbLog.SelectionColor = Color.Red;
                // This check runs after the "error" check, so a line containing both words ends up
                // dark orange.
                if (sLine.ToLower().Contains("warning")) _rtbLog.SelectionColor = Color.DarkOrange;

                _rtbLog.AppendText(sLine + "\r\n");
            }
        }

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

        private void InitializeComponent()
        {
            this._btnOk = new System.Windows.Forms.Button();
            this._rtbLog = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // _btnOk
            // 
            this._btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btnOk.Location = new System.Drawing.Point(586, 382);
            this._btnOk.Name = "_btnOk";
            this._btnOk.Size = new System.Drawing.Size(75, 23);
            this._btnOk.TabIndex = 0;
            this._btnOk.Text = "OK";
            // 
            // _rtbLog
            // 
            this._rtbLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._rtbLog.BackColor = System.Drawing.Color.White;
            this._rtbLog.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this._rtbLog.Location = new System.Drawing.Point(8, 12);
            this._rtbLog.Name = "_rtbLog";
            this._rtbLog.ReadOnly = true;
            this._rtbLog.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedBoth;
            this._rtbLog.Size = new System.Drawing.Size(658, 354);
            this._rtbLog.TabIndex = 3;
            this._rtbLog.Text = "";
            this._rtbLog.WordWrap = false;
            // 
            // FrmLog
            // 
            this.AcceptButton = this._btnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(674, 416);
            this.ControlBox = false;
            this.Controls.Add(this._rtbLog);
            this.Controls.Add(this._btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FrmLog";
            this.Text = "Log File";
            this.Activated += new System.EventHandler(this.frmLog_Activated);
            this.Load += new System.EventHandler(this.frmLog_Load);
            this.ResumeLayout(false);

        }

        private void frmLog_Load(object sender, System.EventArgs e)
        {
        }

        private void frmLog_Activated(object sender, System.EventArgs e)
        {
            _rtbLog.Focus();
            _rtbLog.SelectionLength = 0;
            // The caret is placed past the last character so the box opens showing the end of the
            // log, with nothing selected.
            _rtbLog.SelectionStart = _rtbLog.TextLength + 1;
        }
    }
}
