using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MiveZa
{
    // Left navigation: one entry per page, with its glyph and caption.
    internal class NavBar : Control
    {
        readonly MainForm main;
        List<Page> pages = new List<Page>();
        int selected = -1;

        public NavBar(MainForm m)
        {
            main = m;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Ui.Bg;
            Cursor = Cursors.Hand;
        }

        public void SetPages(List<Page> p) { pages = p; Invalidate(); }
        public int Selected { get { return selected; } set { selected = value; Invalidate(); } }
        // Captions are read while painting, so a new language only needs a repaint.
        public void Rebuild() { Invalidate(); }

        int ItemH { get { return Ui.ToPixels(52); } }
        Rectangle Item(int i) { return new Rectangle(Ui.ToPixels(10), Ui.ToPixels(10) + i * ItemH, Width - Ui.ToPixels(20), ItemH - Ui.ToPixels(4)); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            Ui.FillRound(g, new Rectangle(0, 0, Width, Math.Min(Height, Item(pages.Count).Y + Ui.ToPixels(6))), Ui.ToPixels(16), Ui.Card, Ui.Border);
            for (int i = 0; i < pages.Count; i++)
            {
                Rectangle r = Item(i);
                bool on = i == selected;
                if (on) Ui.FillRound(g, r, Ui.ToPixels(10), Ui.AccentBg, Color.Empty);
                Ui.Glyph(g, pages[i].Glyph, 17, on ? Ui.Accent : Ui.Muted, new Rectangle(r.X + Ui.ToPixels(8), r.Y, Ui.ToPixels(32), r.Height));
                Ui.Draw(g, pages[i].Caption, on ? Ui.SemiboldFont(15.5f) : Ui.RegularFont(15.5f), on ? Ui.AccentDark : Ui.Text,
                    new Rectangle(r.X + Ui.ToPixels(48), r.Y, r.Width - Ui.ToPixels(52), r.Height));
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            for (int i = 0; i < pages.Count; i++)
                if (Item(i).Contains(e.Location)) main.Show(i);
            base.OnMouseClick(e);
        }
    }
}
