using System;
using System.Drawing;
using System.Windows.Forms;

namespace MiveZa
{
    // Base for the top-level sections. Pages own their own scrolling and
    // card layout.
    internal abstract class Page : Panel
    {
        public MainForm Main;
        // Never store a scroll offset in AutoScrollPosition: on a scrolled
        // container WinForms flips the sign in both directions, so a stored
        // value drifts by the scroll range on every read/write while the view
        // stays put. Negotiate the fixpoint as a plain displacement instead.
        bool arranging;

        public abstract string Glyph { get; }
        public abstract string Caption { get; }

        // Places the page's cards for the given width and scroll offset;
        // returns the bottom of the laid-out content.
        protected abstract int Arrange(int width, int y0);

        protected Page()
        {
            AutoScroll = true;
            BackColor = Ui.Bg;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        // Fully rebuild content before the page shows.
        public virtual void Rebuild() { }

        // Hooks for when the page is shown or hidden.
        public virtual void OnShown() { }
        public virtual void OnHidden() { }

        // Every layout path converges here.
        public void Relayout()
        {
            // Setting AutoScrollMinSize or calling PerformLayout can raise OnResize, which would
            // re-enter here.
            if (arranging) return;
            arranging = true;
            try
            {
                // Each pass can show or hide the vertical scrollbar and change the client width,
                // so there are at most three passes.
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    int cw = ClientSize.Width;
                    int w = cw - Ui.ToPixels(20);
                    // Nothing is laid out while the page is too narrow to hold cards.
                    if (w <= 50) break;
                    // y0 is zero or negative when scrolled, so Arrange places cards in client
                    // coordinates. Subtracting y0 turns the returned bottom into content height.
                    // For example, with y0 = -300 and a bottom of 900, the height is 1200 + 24.
                    int y0 = AutoScrollPosition.Y;
                    int bottom = Arrange(w, y0) - y0 + Ui.ToPixels(24);
                    if (AutoScrollMinSize.Height != bottom)
                        AutoScrollMinSize = new Size(0, bottom);

                    // AutoScrollMinSize makes the client narrower once a vertical
                    // scrollbar shows. Laid-out children do not adopt the
                    // shrunken width by themselves, so lay out again while the
                    // negotiated content height keeps changing.
                    PerformLayout();

                    bool sameWidth = ClientSize.Width == cw;
                    bool settled = AutoScrollPosition.Y == y0;

                    if (sameWidth && settled)
                        break;
                }
            }
            finally { arranging = false; }
            // Invalidation happens once, after the loop, rather than on every pass.
            foreach (Control c in Controls) c.Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Relayout();
        }

        // Never let a child's Select() scroll the page sideways/vertically.
        protected override Point ScrollToControl(Control activeControl) => DisplayRectangle.Location;

        public void ScrollTop()
        {
            // The scroll is reset before the relayout, so Arrange sees a y0 of 0.
            AutoScrollPosition = new Point(0, 0);
            Relayout();
        }

        // Lay cards side by side across the full width; every card in the
        // row gets the height of the tallest so panels align.
        protected int Row(int y, int width, Card[] cards, float[] weights)
        {
            float total = 0; foreach (float w in weights) total += w;
            int gap = Gap;
            int avail = width - gap * (cards.Length - 1);
            int[] cw = new int[cards.Length];
            int used = 0;
            int rowH = 0;
            for (int i = 0; i < cards.Length; i++)
            {
                // The last card takes the remainder, so truncation never leaves the row short.
                // With 980 available and weights 1 and 2, the cards get 326 and 654.
                cw[i] = i == cards.Length - 1 ? avail - used : (int)(avail * weights[i] / total);
                used += cw[i];
                rowH = Math.Max(rowH, cards[i].Measure(cw[i]));
            }
            int x = 0;
            for (int i = 0; i < cards.Length; i++)
            {
                cards[i].SetBounds(x, y, cw[i], rowH);
                x += cw[i] + gap;
            }
            // The returned y includes the trailing gap, ready for the next row.
            return y + rowH + gap;
        }

        protected int Row(int y, int width, params Card[] cards)
        {
            float[] eq = new float[cards.Length];
            for (int i = 0; i < eq.Length; i++) eq[i] = 1;
            return Row(y, width, cards, eq);
        }

        protected int RowOrStack(int y, int width, Card[] cards, params float[] weights)
        {
            // Below 820 px, each card gets its own full-width row.
            if (width >= Ui.ToPixels(820))
                return Row(y, width, cards, weights);
            foreach (Card c in cards)
                y = Row(y, width, c);
            return y;
        }

        protected int Gap => Ui.ToPixels(20);

        protected T Add<T>(T c) where T : Control
        {
            Controls.Add(c);
            return c;
        }
    }
}
