using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;


namespace Garranix.Tools.Controls
{
    /// <summary>
    /// A progress bar whose filled part runs from StartColor on the left to EndColor on the right.
    /// Maximum and Value behave as on ProgressBar, with a minimum of 0.
    /// </summary>
    public class ProgressBarEx : Control
    {
        private int _maximum = 100;
        private int _value;
        private Color _startColor = Color.FromArgb(0, 211, 40);
        private Color _endColor = Color.FromArgb(0, 211, 40);

        public ProgressBarEx()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw |
                     ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Selectable, false);
            TabStop = false;
        }

        /// <summary>
        /// The value of a full bar. A Value above a new Maximum is lowered to it, as on ProgressBar.
        /// </summary>
        public int Maximum
        {
            get { return _maximum; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("Maximum", value, "Maximum must not be negative.");
                }

                _maximum = value;
                if (_value > _maximum)
                {
                    _value = _maximum;
                }

                Invalidate();
            }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException, an ArgumentException, outside 0 to Maximum.
        /// </summary>
        public int Value
        {
            get { return _value; }
            set
            {
                if (value < 0 || value > _maximum)
                {
                    throw new ArgumentOutOfRangeException("Value", value, "Value must be between 0 and Maximum.");
                }

                _value = value;
                Invalidate();
            }
        }

        public Color StartColor
        {
            get { return _startColor; }
            set
            {
                _startColor = value;
                Invalidate();
            }
        }

        public Color EndColor
        {
            get { return _endColor; }
            set
            {
                _endColor = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var bounds = new Rectangle(0, 0, Width - 1, Height - 1);
            if (bounds.Width <= 1 || bounds.Height <= 1)
            {
                return;
            }

            if (_maximum > 0 && _value > 0)
            {
                var bar = new Rectangle(1, 1, (int)((long)(bounds.Width - 1) * _value / _maximum), bounds.Height - 1);
                if (bar.Width > 0)
                {
                    // The gradient spans the whole bar, so a colour stands for a fixed point of it
                    // and the filled part only uncovers more of the gradient.
                    using (var brush = new LinearGradientBrush(bounds, _startColor, _endColor, LinearGradientMode.Horizontal))
                    {
                        e.Graphics.FillRectangle(brush, bar);
                    }
                }
            }

            using (var pen = new Pen(SystemColors.ControlDark))
            {
                e.Graphics.DrawRectangle(pen, bounds);
            }

            base.OnPaint(e);
        }
    }
}
