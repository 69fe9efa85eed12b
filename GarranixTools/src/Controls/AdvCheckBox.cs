using System;
using System.Drawing;
using System.Windows.Forms;

using Garranix.Tools.Properties;


namespace Garranix.Tools
{
    /// <summary>
    /// The check box of one package. It draws the package status as an icon in front of the text,
    /// and a click toggles only the Start flag, and only while no other flag is set, so a package
    /// that is disabled, busy or finished keeps its status.
    /// </summary>
    public class AdvCheckBox : Control
    {
        private const int IconSize = 16;
        private const int Spacing = 2;

        private PackageStatus _status;
        private bool _warningAvailable;
        private Control _parent;

        public AdvCheckBox()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw |
                     ControlStyles.SupportsTransparentBackColor, true);
            // Two quick clicks are two clicks, as on a check box, and not a double click.
            SetStyle(ControlStyles.StandardDoubleClick, false);
            BackColor = Color.Transparent;
        }

        /// <summary>
        /// Raised instead of Click when the box is clicked while disabled, so the user can still
        /// read the messages of a package that cannot be started.
        /// </summary>
        public event EventHandler ClickWhileDisabled;

        /// <summary>
        /// The status drawn by the box. Start is the check; the click handlers read the new value
        /// back from here after a click.
        /// </summary>
        public PackageStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Adds the information marker, which tells the user that a click shows the messages of
        /// the package.
        /// </summary>
        public bool WarningAvailable
        {
            get { return _warningAvailable; }
            set
            {
                _warningAvailable = value;
                Invalidate();
            }
        }

        protected override void OnClick(EventArgs e)
        {
            if (_status == PackageStatus.None || _status == PackageStatus.Start)
            {
                Status = _status ^ PackageStatus.Start;
            }

            base.OnClick(e);
        }

        protected virtual void OnClickWhileDisabled(EventArgs e)
        {
            ClickWhileDisabled?.Invoke(this, e);
        }

        /// <summary>
        /// A disabled control gets no mouse input: its parent gets the click, so the box listens
        /// to the clicks of whatever parent it is on.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            if (_parent != null)
            {
                _parent.MouseClick -= ParentMouseClick;
            }

            _parent = Parent;
            if (_parent != null)
            {
                _parent.MouseClick += ParentMouseClick;
            }

            base.OnParentChanged(e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            Invalidate();
            base.OnEnabledChanged(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            Invalidate();
            base.OnTextChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int top = (Height - IconSize) / 2;
            int left = Spacing;

            DrawIcon(e.Graphics, StatusIcon(), left, top);
            left += IconSize + Spacing;

            if (_warningAvailable)
            {
                DrawIcon(e.Graphics, Resources.icon_information, left, top);
                left += IconSize + Spacing;
            }

            var textBounds = new Rectangle(left, 0, Math.Max(0, Width - left), Height);
            TextRenderer.DrawText(
                e.Graphics,
                Text,
                Font,
                textBounds,
                Enabled ? ForeColor : SystemColors.GrayText,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis |
                TextFormatFlags.SingleLine);

            base.OnPaint(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _parent != null)
            {
                _parent.MouseClick -= ParentMouseClick;
                _parent = null;
            }

            base.Dispose(disposing);
        }

        private void ParentMouseClick(object sender, MouseEventArgs e)
        {
            if (!Enabled && Visible && Bounds.Contains(e.Location))
            {
                OnClickWhileDisabled(EventArgs.Empty);
            }
        }

        /// <summary>
        /// One icon per status. When several flags are set, the one that matters most to the user
        /// wins: a running package over its result, a failure over a reboot request, and so on.
        /// </summary>
        private Image StatusIcon()
        {
            if (_status.HasFlag(PackageStatus.Busy))
            {
                return Resources.icon_busy;
            }

            if (_status.HasFlag(PackageStatus.Failed))
            {
                return Resources.icon_failed;
            }

            if (_status.HasFlag(PackageStatus.Reboot))
            {
                return Resources.icon_reboot;
            }

            if (_status.HasFlag(PackageStatus.Warning))
            {
                return Resources.icon_warning;
            }

            if (_status.HasFlag(PackageStatus.Success))
            {
                return Resources.icon_success;
            }

            if (_status.HasFlag(PackageStatus.Skipped))
            {
                return Resources.icon_skipped;
            }

            return _status.HasFlag(PackageStatus.Start) ? Resources.icon_checked : Resources.icon_unchecked;
        }

        private static void DrawIcon(Graphics graphics, Image icon, int left, int top)
        {
            if (icon != null)
            {
                graphics.DrawImage(icon, new Rectangle(left, top, IconSize, IconSize));
            }
        }
    }
}
