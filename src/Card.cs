/*
 * Paints a rounded card with an optional header and leaves the body to subclasses. The header
 * holds an icon badge, a title and a subtitle. Layout code first calls Measure(width) for a
 * height, then sizes the card. OnPaint then derives the Body rectangle from the same Pad and HeadH
 * values, so measured and painted geometry agree. KvCard fills the body with label/value rows, an
 * optional verdict and a note. TextCard fills it with a wrapped paragraph and an optional verdict.
 * The public fields are plain fields, so changing them neither re-measures nor repaints the card.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MiveZa
{
    // Card shell: rounded surface with an icon badge + title head.
    internal class Card : Control
    {
        public string Icon;
        public string Title = "";
        public string Subtitle = "";
        public Color IconColor = Ui.Accent;

        public Card()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Ui.Bg;
        }

        protected int Pad => Ui.ToPixels(24);
        /// <summary>
        /// With no title the header is only a 20-unit top margin. Otherwise it is 22 top, 30 title
        /// line, 24 more if there is a subtitle, and a 12 gap, so a titled card without a subtitle
        /// reserves 22+30+12 units.
        /// </summary>
        protected int HeadH => Title == "" ? Ui.ToPixels(20) : (Ui.ToPixels(22) + Ui.ToPixels(30) + (Subtitle != "" ? Ui.ToPixels(24) : 0) + Ui.ToPixels(12));

        /// <summary>
        /// Subtracting Pad twice gives BodyHeight the same width that Body hands to PaintBody, and
        /// the trailing 22 matches the bottom margin Body leaves.
        /// </summary>
        public virtual int Measure(int width) => HeadH + BodyHeight(width - Pad * 2) + Ui.ToPixels(22);
        protected virtual int BodyHeight(int w) => 0;

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            Ui.FillRound(g, new Rectangle(0, 0, Width, Height), Ui.ToPixels(16), Ui.Card, Ui.Border);

            if (Title != "")
            {
                int x = Pad;
                if (Icon != null)
                {
                    // The badge shares the title's y of 22 and height of 30, so icon and title sit
                    // on one centred line.
                    Rectangle badge = new Rectangle(Pad, Ui.ToPixels(22), Ui.ToPixels(30), Ui.ToPixels(30));
                    Ui.FillRound(g, badge, Ui.ToPixels(8), Ui.AccentBg, Color.Empty);
                    Ui.Glyph(g, Icon, 15, IconColor, badge);
                    // This shifts the title by the 30-unit badge plus a 10-unit gap.
                    x += Ui.ToPixels(40);
                }
                Ui.Draw(g, Title, Ui.SemiboldFont(19), Ui.Text,
                    new Rectangle(x, Ui.ToPixels(22), Width - x - Pad, Ui.ToPixels(30)),
                    TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                if (Subtitle != "")
                {
                    // The subtitle starts at Pad even when there is an icon, so it runs under the
                    // badge; its y of 54 is the 22 top plus the 30 title line plus 2.
                    Ui.Draw(g, Subtitle, Ui.RegularFont(14.5f), Ui.Muted,
                        new Rectangle(Pad, Ui.ToPixels(54), Width - Pad * 2, Ui.ToPixels(22)),
                        TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                }
            }

            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            PaintBody(g, Body);
        }

        /// <summary>
        /// Height comes from the control's actual size, not from Measure, so a row that stretches
        /// cards to its tallest member gives this body extra room.
        /// </summary>
        protected Rectangle Body => new Rectangle(Pad, HeadH, Width - Pad * 2, Height - HeadH - Ui.ToPixels(22));
        protected virtual void PaintBody(Graphics g, Rectangle body) { }
    }

    // ---- KeyValue card: rows + optional verdict banner ---------------------
    internal class Kv
    {
        public string Label, Value;
        public Color Color;
        public bool Strong;
        public Kv(string l, string v) { Label = l; Value = v; Color = Ui.Text; }
        /// <summary>
        /// Passing a colour also sets Strong, so coloured values are drawn semibold.
        /// </summary>
        public Kv(string l, string v, Color c) { Label = l; Value = v; Color = c; Strong = true; }
    }

    internal class KvCard : Card
    {
        public List<Kv> Rows = new List<Kv>();
        /// <summary>
        /// Any negative value hides the verdict; any value of zero or more shows it and is passed
        /// on as the verdict kind.
        /// </summary>
        public int VerdictKind = -1;
        public string VerdictTitle = "";
        public string VerdictText = "";
        public string Note = "";

        int RowH => Ui.ToPixels(35);

        /// <summary>
        /// Must add exactly what PaintBody advances y by: one RowH per row, then 16 plus the
        /// verdict height, then 12 plus the wrapped note height.
        /// </summary>
        protected override int BodyHeight(int w)
        {
            int h = Rows.Count * RowH;
            if (VerdictKind >= 0)
                h += Ui.ToPixels(16) + Ui.VerdictHeight(w, VerdictTitle, VerdictText);
            if (Note != "")
                h += Ui.ToPixels(12) + Ui.TextH(Note, Ui.RegularFont(13.5f), w);
            return h;
        }

        protected override void PaintBody(Graphics g, Rectangle b)
        {
            int y = b.Y;
            using (Pen line = new Pen(Ui.Border))
            {
                foreach (Kv r in Rows)
                {
                    // The value column is its text width plus 16, capped at two thirds of the
                    // body, and the label keeps at least a third. With a 600-wide body and a
                    // 100-wide value, valW is 116 and labW is 484. With a 500-wide value, valW is
                    // capped at 400 and labW is 200.
                    int valW = System.Math.Min(b.Width * 2 / 3, Ui.TextW(r.Value, r.Strong ? Ui.SemiboldFont(15.5f) : Ui.RegularFont(15.5f)) + Ui.ToPixels(16));
                    int labW = System.Math.Max(b.Width / 3, b.Width - valW);
                    Ui.Draw(g, r.Label, Ui.RegularFont(15.5f), Ui.Muted,
                        new Rectangle(b.X, y, labW, RowH),
                        TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                    Ui.Draw(g, r.Value, r.Strong ? Ui.SemiboldFont(15.5f) : Ui.RegularFont(15.5f), r.Color,
                        new Rectangle(b.X + labW, y, b.Width - labW, RowH),
                        TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.Right | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                    // The divider sits on the last pixel row of each row, inside its RowH.
                    g.DrawLine(line, b.X, y + RowH - 1, b.Right, y + RowH - 1);
                    y += RowH;
                }
            }
            if (VerdictKind >= 0)
            {
                y += Ui.ToPixels(16);
                int vh = Ui.VerdictHeight(b.Width, VerdictTitle, VerdictText);
                Ui.Verdict(g, new Rectangle(b.X, y, b.Width, vh), VerdictKind, VerdictTitle, VerdictText);
                y += vh;
            }
            if (Note != "")
            {
                y += Ui.ToPixels(12);
                // The note rectangle runs 10 scaled units past the body bottom into the card's
                // bottom margin.
                Ui.Draw(g, Note, Ui.RegularFont(13.5f), Ui.Muted,
                    new Rectangle(b.X, y, b.Width, b.Bottom - y + Ui.ToPixels(10)),
                    TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl | TextFormatFlags.NoPrefix);
            }
        }
    }

    // ---- Text card: a multi-line paragraph, optional verdict ----------------
    internal class TextCard : Card
    {
        public string Paragraph = "";
        public int VerdictKind = -1;
        public string VerdictTitle = "";

        protected override int BodyHeight(int w)
        {
            int h = Ui.TextH(Paragraph, Ui.RegularFont(15), w);
            // The 14-unit gap is added only when the paragraph has height, so an empty paragraph
            // puts the verdict at the body top; PaintBody uses the same rule.
            if (VerdictKind >= 0) h += (h > 0 ? Ui.ToPixels(14) : 0) + Ui.VerdictHeight(w, VerdictTitle, "");
            return h;
        }

        protected override void PaintBody(Graphics g, Rectangle b)
        {
            int h = Ui.TextH(Paragraph, Ui.RegularFont(15), b.Width);
            // The paragraph box is 4 pixels taller than its measured height.
            Ui.Draw(g, Paragraph, Ui.RegularFont(15), Ui.Muted,
                new Rectangle(b.X, b.Y, b.Width, h + 4),
                TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl | TextFormatFlags.NoPrefix);
            if (VerdictKind >= 0)
            {
                int y = b.Y + h + (h > 0 ? Ui.ToPixels(14) : 0);
                Ui.Verdict(g, new Rectangle(b.X, y, b.Width, Ui.VerdictHeight(b.Width, VerdictTitle, "")), VerdictKind, VerdictTitle, "");
            }
        }
    }
}
