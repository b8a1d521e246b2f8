/*
 * Draws a pill-shaped button whose colours come from four things checked in order: enabled state,
 * then the Primary flag, then the Danger flag, then the hover and down flags. The mouse handlers
 * set those flags and invalidate the button. PreferredWidth uses the same text width and 26-unit
 * glyph slot as OnPaint, so a button sized with it fits its centred content.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MiveZa
{
    // Pill button with hover/press feedback.
    internal class RoundButton : Control
    {
        public bool Primary, Danger;
        public string Glyph;
        bool hover, down;

        public RoundButton()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.SupportsTransparentBackColor |
                     ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer, true);
            // Not selectable, so clicking the button does not move focus to it.
            SetStyle(ControlStyles.Selectable, false);
            BackColor = Color.White;
            Cursor = Cursors.Hand;
            Height = Ui.ToPixels(44);
        }

        public int PreferredWidth() =>
            Ui.TextW(Text, Ui.SemiboldFont(15)) + Ui.ToPixels(44) + (Glyph != null ? Ui.ToPixels(26) : 0);

        protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
        /// <summary>
        /// Leaving also clears down, so dragging out while pressed drops the pressed look.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e) { hover = false; down = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnMouseDown(MouseEventArgs e) { down = true; Invalidate(); base.OnMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e) { down = false; Invalidate(); base.OnMouseUp(e); }
        protected override void OnEnabledChanged(EventArgs e) { Cursor = Enabled ? Cursors.Hand : Cursors.Default; Invalidate(); base.OnEnabledChanged(e); }
        protected override void OnTextChanged(EventArgs e) { Invalidate(); base.OnTextChanged(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            Rectangle r = new Rectangle(0, 0, Width, Height);
            Color fill, line, fg;
            // Disabled wins over Primary and Danger, and Primary wins over Danger when both are
            // set; Danger ignores down.
            if (!Enabled) { fill = Ui.Bg; line = Ui.Border; fg = Ui.Faint; }
            else if (Primary)
            {
                fill = down ? Ui.AccentDark : hover ? Color.FromArgb(88, 90, 230) : Ui.Accent;
                line = fill; fg = Color.White;
            }
            else if (Danger)
            {
                fill = hover ? Ui.RedBg : Color.White;
                line = Ui.Red; fg = Ui.Red;
            }
            else
            {
                fill = down ? Ui.Border : hover ? Ui.Bg : Color.White;
                line = Ui.Border; fg = Ui.Text;
            }
            Ui.FillRound(g, r, Ui.ToPixels(10), fill, line);

            if (Glyph != null)
            {
                // Glyph and text are centred as one block. The glyph takes an 18-wide slot and the
                // text starts 26 units after the block's left edge.
                int contentW = Ui.TextW(Text, Ui.SemiboldFont(15)) + Ui.ToPixels(26);
                int startX = (Width - contentW) / 2;
                Ui.Glyph(g, Glyph, 14, fg, new Rectangle(startX, 0, Ui.ToPixels(18), Height));
                Ui.Draw(g, Text, Ui.SemiboldFont(15), fg,
                    new Rectangle(startX + Ui.ToPixels(26), 0, Width, Height),
                    TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }
            else
            {
                // Without a glyph the text is centred across the whole button, without ellipsis.
                Ui.Draw(g, Text, Ui.SemiboldFont(15), fg, r,
                    TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix);
            }
        }
    }
}
