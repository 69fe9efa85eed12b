using System;
using System.Drawing;
using System.Windows.Forms;

using Garranix.Tools.Properties;


namespace Garranix.Tools.Controls
{
    /// <summary>
    /// The window shown while the main window loads the container. It lives on the thread that
    /// shows it, without a message loop of its own: Program pumps messages once after showing it,
    /// and FrmMain closes it at the end of its Load, on the same thread.
    /// </summary>
    public class SplashScreen : Form
    {
        private static SplashScreen _splashScreen;

        private PictureBox pbLogo;

        private Label lblLoading;

        private SplashScreen()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Shows the splash screen and paints it at once. A second call leaves the open one alone.
        /// </summary>
        public static void ShowSplashScreen()
        {
            if (_splashScreen != null)
            {
                return;
            }

            _splashScreen = new SplashScreen();
            _splashScreen.Show();
            _splashScreen.Refresh();
        }

        /// <summary>
        /// Closes the splash screen. Does nothing when none is open.
        /// </summary>
        public static void CloseForm()
        {
            if (_splashScreen == null)
            {
                return;
            }

            _splashScreen.Close();
            _splashScreen.Dispose();
            _splashScreen = null;
        }

        private void InitializeComponent()
        {
            this.pbLogo = new PictureBox();
            this.lblLoading = new Label();
            this.SuspendLayout();

            // pbLogo
            this.pbLogo.BackColor = Color.Transparent;
            this.pbLogo.Image = Resources.favicon.ToBitmap();
            this.pbLogo.Location = new Point(16, 16);
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.Size = new Size(32, 32);
            this.pbLogo.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pbLogo.TabStop = false;

            // lblLoading
            this.lblLoading.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblLoading.Location = new Point(64, 16);
            this.lblLoading.Name = "lblLoading";
            this.lblLoading.Size = new Size(256, 32);
            this.lblLoading.Text = "Loading, please wait...";
            this.lblLoading.TextAlign = ContentAlignment.MiddleLeft;

            // SplashScreen
            this.BackColor = Color.White;
            this.ClientSize = new Size(336, 64);
            this.Controls.Add(this.pbLogo);
            this.Controls.Add(this.lblLoading);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.ControlBox = false;
            this.Name = "SplashScreen";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = string.Empty;
            this.ResumeLayout(false);
        }
    }
}
