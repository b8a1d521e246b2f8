/*
 * Paints the dashboard's cards and their parts with GDI+ shapes and WinForms text rendering. The
 * static Draw helper renders progress rings, colour-coded advice notes, traffic-light check rows
 * and line charts. The Card subclasses lay out and paint their bodies with those helpers. Every
 * size passes through Ui.ToPixels. Each height method repeats the fonts, widths and margins of the
 * matching paint method, so a card's reserved height fits what it draws. Cards with buttons place
 * them in OnResize, and HeroCard's text width depends on where that left Copy.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MiveZa
{
    internal static class Draw
    {
        /// <summary>
        /// Draws a full track ellipse in Ui.Empty, then a round-capped arc in c when pct is
        /// positive. The box is inset by half the pen width on each side so the thick stroke stays
        /// inside r. pct above 100 is capped, and zero or negative draws just the track.
        /// </summary>
        public static void Ring(Graphics g, Rectangle r, double pct, Color c, int thick)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle box = new Rectangle(r.X + thick / 2, r.Y + thick / 2,
                                          r.Width - thick, r.Height - thick);
            using (Pen track = new Pen(Ui.Empty, thick))
                g.DrawEllipse(track, box);
            if (pct > 0)
                using (Pen arc = new Pen(c, thick))
                {
                    arc.StartCap = arc.EndCap = LineCap.Round;
                    // GDI+ measures angles clockwise from the positive x-axis, so -90 starts at
                    // twelve o'clock; pct 25 sweeps 25 * 3.6 = 90 degrees, a quarter turn.
                    g.DrawArc(arc, box, -90, (float)(Math.Min(100, pct) * 3.6));
                }
            // Antialiasing is switched off again so later drawing on this Graphics is unaffected.
            g.SmoothingMode = SmoothingMode.None;
        }

        /// <summary>Height a piece of colour-coded <paramref name="a"/> advice needs
        /// at this width, to match <see cref="Advice(Graphics,Rectangle,Advice)"/>.</summary>
        public static int AdviceHeight(int w, Advice a)
        {
            // Mirrors Advice step by step: 18 top margin, the title wrapped at w - 64, a 4 gap,
            // then per line an 8 gap plus its height wrapped at w - 58, and an 18 bottom margin.
            // Changing a font, width or gap in one method without the other clips or overlaps the
            // note.
            int h = Ui.ToPixels(18) + Ui.TextH(a.Title, Ui.SemiboldFont(17), w - Ui.ToPixels(64)) + Ui.ToPixels(4);
            foreach (string line in a.Lines)
                h += Ui.ToPixels(8) + Ui.TextH(line, Ui.RegularFont(15), w - Ui.ToPixels(58));
            return h + Ui.ToPixels(18);
        }

        /// <summary>A coloured, iconned note with a title and bulleted lines.</summary>
        public static void Advice(Graphics g, Rectangle r, Advice a)
        {
            // c[0] and c[1] are handed to FillRound for the box, c[2] colours the title, and c[3]
            // colours the icon and bullets.
            Color[] c = Ui.Kind(a.Kind);
            Ui.FillRound(g, r, Ui.ToPixels(12), c[0], c[1]);
            // Any kind other than OK, Alert or Warn gets the last glyph.
            string icon = a.Kind == Ui.OK ? "\uE73E" : a.Kind == Ui.Alert ? "\uE711"
                        : a.Kind == Ui.Warn ? "\uE7BA" : "\uE946";
            Ui.Glyph(g, icon, 17, c[3], new Rectangle(r.X + Ui.ToPixels(16), r.Y + Ui.ToPixels(16),
                                                      Ui.ToPixels(22), Ui.ToPixels(26)));

            // The text column starts 46 from the left edge and is 64 narrower than the card, the
            // same width AdviceHeight measures the title at.
            int tx = r.X + Ui.ToPixels(46), tw = r.Width - Ui.ToPixels(64);

            // Measured with the exact call used to draw, so the title never runs
            // into the first bullet.
            int titleH = Ui.TextH(a.Title, Ui.SemiboldFont(17), r.Width - Ui.ToPixels(64));
            Ui.Draw(g, a.Title, Ui.SemiboldFont(17), c[2],
                    new Rectangle(tx, r.Y + Ui.ToPixels(18), tw, titleH + 2),
                    TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl
                    | TextFormatFlags.NoPrefix);

            // The first bullet line starts 4 below the title, matching the gap counted in
            // AdviceHeight.
            int y = r.Y + Ui.ToPixels(18) + titleH + Ui.ToPixels(4);
            foreach (string line in a.Lines)
            {
                y += Ui.ToPixels(8);
                // Each line is measured at r.Width - 58, the width it is drawn at and the width
                // AdviceHeight uses, so y advances by exactly the drawn height.
                int h = Ui.TextH(line, Ui.RegularFont(15), r.Width - Ui.ToPixels(58));
                using (SolidBrush b = new SolidBrush(c[3]))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    // The 6-pixel bullet sits 26 in from the edge and 8 below the line's top,
                    // roughly level with the first text line.
                    g.FillEllipse(b, r.X + Ui.ToPixels(26), y + Ui.ToPixels(8), Ui.ToPixels(6), Ui.ToPixels(6));
                    g.SmoothingMode = SmoothingMode.None;
                }
                Ui.Draw(g, line, Ui.RegularFont(15), Ui.Text,
                        new Rectangle(r.X + Ui.ToPixels(46), y, r.Width - Ui.ToPixels(58), h + 2),
                        TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl
                        | TextFormatFlags.NoPrefix);
                y += h;
            }
        }

        /// <summary>One traffic-light row: marker, name, detail.</summary>
        public static void CheckRow(Graphics g, Rectangle r, Check c)
        {
            // The marker is a d-sized circle centred vertically in the row, at offset (r.Height -
            // d) / 2.
            Color[] col = Ui.Kind(c.Kind);
            int d = Ui.ToPixels(26);
            Rectangle dot = new Rectangle(r.X, r.Y + (r.Height - d) / 2, d, d);

            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (SolidBrush b = new SolidBrush(col[0]))
                g.FillEllipse(b, dot);
            g.SmoothingMode = SmoothingMode.None;

            // For Warn the glyph is empty, so Glyph draws nothing and the bold "!" below supplies
            // the mark.
            string icon = c.Kind == Ui.OK ? "\uE73E" : c.Kind == Ui.Alert ? "\uE711"
                        : c.Kind == Ui.Warn ? "" : "\uE946";   // Warn: the bold "!" below alone
            Ui.Glyph(g, icon, 11, col[3], dot);
            if (c.Kind == Ui.Warn)
                Ui.Draw(g, "!", Ui.Bold(15), col[3], dot,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter
                        | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);

            // The name column is the name's measured width plus 12, capped at half the row so the
            // detail always keeps the rest. A longer name is cut with an ellipsis.
            int nameW = Math.Min(r.Width / 2, Ui.TextW(c.Name, Ui.RegularFont(15.5f)) + Ui.ToPixels(12));
            Ui.Draw(g, c.Name, Ui.RegularFont(15.5f), Ui.Text,
                    new Rectangle(r.X + d + Ui.ToPixels(12), r.Y, nameW, r.Height),
                    TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter
                    | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);

            // The detail fills whatever width remains after the marker and name, right-aligned. It
            // is red for Alert and muted otherwise.
            Ui.Draw(g, c.Detail, Ui.RegularFont(14.5f), c.Kind == Ui.Alert ? Ui.RedText : Ui.Muted,
                    new Rectangle(r.X + d + Ui.ToPixels(12) + nameW, r.Y,
                                  r.Width - d - Ui.ToPixels(12) - nameW, r.Height),
                    TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter
                    | TextFormatFlags.Right | TextFormatFlags.SingleLine
                    | TextFormatFlags.NoPrefix);
        }

        /// <summary>A polyline chart over a fixed vertical range with quiet gridlines.</summary>
        public static void Lines(Graphics g, Rectangle r, List<float[]> series,
                                 List<Color> colors, float min, float max,
                                 int gridLines, string unit)
        {
            using (Font axis = Ui.RegularFont(12.5f))
            {
                // A 56-wide gutter on the left holds the axis labels. The plot loses 6 at the top
                // and 6 at the bottom so edge gridlines and strokes are not clipped.
                int left = Ui.ToPixels(56);
                Rectangle plot = new Rectangle(r.X + left, r.Y + Ui.ToPixels(6),
                                               r.Width - left, r.Height - Ui.ToPixels(12));

                using (Pen grid = new Pen(Ui.Border) { DashStyle = DashStyle.Dash })
                for (int i = 0; i <= gridLines; i++)
                {
                    // Gridline i sits i/gridLines of the plot height above the bottom. With
                    // gridLines 4 and a 200-high plot, i = 1 lands 50 above the bottom.
                    int y = plot.Bottom - (int)(plot.Height * i / (float)gridLines);
                    g.DrawLine(grid, plot.X, y, plot.Right, y);
                    // The label value interpolates the same way. With min 0, max 100 and gridLines
                    // 4, i = 1 labels 25.
                    float v = min + (max - min) * i / gridLines;
                    // The 20-high label box is offset 10 above y so the text centres on its
                    // gridline, right-aligned 8 short of the plot.
                    Ui.Draw(g, Ui.Num(v, 0) + unit, axis, Ui.Faint,
                            new Rectangle(r.X, y - Ui.ToPixels(10), left - Ui.ToPixels(8), Ui.ToPixels(20)),
                            TextFormatFlags.Right | TextFormatFlags.VerticalCenter
                            | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix
                            | TextFormatFlags.EndEllipsis);
                }

                g.SmoothingMode = SmoothingMode.AntiAlias;
                for (int s = 0; s < series.Count; s++)
                {
                    float[] vals = series[s];
                    // A series with no values draws nothing.
                    if (vals.Length < 1) continue;

                    // A missing reading (NaN) breaks the line instead of
                    // dropping to the bottom of the range.
                    var pts = new List<PointF>();
                    // Draws the run collected so far and empties it. A single point becomes a
                    // 4-pixel dot because DrawLines needs at least two points. It runs at each NaN
                    // and once after the loop, so every run is drawn.
                    Action flush = delegate
                    {
                        if (pts.Count == 1)
                            using (SolidBrush b = new SolidBrush(colors[s]))
                                g.FillEllipse(b, pts[0].X - 2, pts[0].Y - 2, 4, 4);
                        if (pts.Count > 1)
                            using (Pen line = new Pen(colors[s], Ui.ToPixels(2.5f))
                                   { LineJoin = LineJoin.Round })
                                g.DrawLines(line, pts.ToArray());
                        pts.Clear();
                    };

                    for (int i = 0; i < vals.Length; i++)
                    {
                        if (float.IsNaN(vals[i])) { flush(); continue; }
                        // Points are spread evenly across the plot width. With 5 values and width
                        // 400, i = 2 lands 200 in. A one-value series is placed at the right edge
                        // instead of dividing by zero.
                        float x = plot.X + (vals.Length == 1 ? plot.Width
                                  : plot.Width * i / (float)(vals.Length - 1));
                        // Values are clamped to the 0..1 range so out-of-range readings pin to the
                        // plot edge. With min 0 and max 100, 150 draws at the top and -10 at the
                        // bottom.
                        float norm = Math.Max(0, Math.Min(1, (vals[i] - min) / (max - min)));
                        pts.Add(new PointF(x, plot.Bottom - norm * plot.Height));
                    }
                    flush();
                }
                g.SmoothingMode = SmoothingMode.None;
            }
        }
    }

    /// <summary>The device name and a summary line, with export and copy buttons.</summary>
    internal class HeroCard : Card
    {
        public RoundButton Export, Copy;
        /// <summary>
        /// Glyph is drawn in white on the gradient tile; DeviceName and Line are the two text rows
        /// beside it.
        /// </summary>
        public string DeviceName = "", Line = "", Glyph = "\uE7F8";
        public HeroCard()
        {
            Export = new RoundButton { Primary = true, Glyph = "\uE74E" };
            Copy   = new RoundButton { Glyph = "\uE8C8" };
            Controls.Add(Export);
            Controls.Add(Copy);
        }
        /// <summary>
        /// At 860 and wider the buttons share the text row, giving 132. Narrower cards need 196 so
        /// the buttons can sit on their own row below.
        /// </summary>
        public override int Measure(int width)
        {
            return width >= Ui.ToPixels(860) ? Ui.ToPixels(132) : Ui.ToPixels(196);
        }
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Wide layout: Copy then Export sit at the right edge, 12 apart and centred
            // vertically. Narrow layout: both sit 68 above the bottom, starting 90 right of Pad.
            int ew = Export.PreferredWidth(), cw = Copy.PreferredWidth();
            bool wide = Width >= Ui.ToPixels(860);
            int by = wide ? (Height - Ui.ToPixels(44)) / 2 : Height - Ui.ToPixels(68);
            int bx = wide ? Width - Pad - ew - cw - Ui.ToPixels(12) : Pad + Ui.ToPixels(90);
            Copy.SetBounds(bx, by, cw, Ui.ToPixels(44));
            Export.SetBounds(bx + cw + Ui.ToPixels(12), by, ew, Ui.ToPixels(44));
        }
        protected override void PaintBody(Graphics g, Rectangle b)
        {
            int icon = Ui.ToPixels(72);
            Rectangle ic = new Rectangle(Pad, Ui.ToPixels(30), icon, icon);
            // The tile is filled with a 45-degree gradient between two fixed colours, clipped to a
            // rounded path with radius 18.
            using (LinearGradientBrush grad = new LinearGradientBrush(ic,
                       Color.FromArgb(91, 94, 236), Color.FromArgb(129, 140, 248), 45f))
            using (GraphicsPath p = Ui.Round(ic, Ui.ToPixels(18)))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.FillPath(grad, p);
                g.SmoothingMode = SmoothingMode.None;
            }
            DrawGlyph(g, ic);

            int tx = ic.Right + Ui.ToPixels(20);
            // In the wide layout the text must stop 16 short of Copy, so this reads the bounds
            // OnResize set. In the narrow layout it runs to Width - Pad.
            int maxW = Width < Ui.ToPixels(860) ? Width - Pad : Copy.Left - Ui.ToPixels(16);
            Ui.Draw(g, DeviceName, Ui.SemiboldFont(25), Ui.Text,
                    new Rectangle(tx, Ui.ToPixels(30), maxW - tx, Ui.ToPixels(38)),
                    TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter
                    | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
            Ui.Draw(g, Line, Ui.RegularFont(15), Ui.Muted,
                    new Rectangle(tx, Ui.ToPixels(70), maxW - tx, Ui.ToPixels(28)),
                    TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter
                    | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
        }

        private void DrawGlyph(Graphics g, Rectangle ic)
        {
            Ui.Glyph(g, Glyph, 30, Color.White, ic);
        }
    }

    /// <summary>Label, big value, small subline - with a hover cursor for cards that drill down.</summary>
    internal class TileCard : Card
    {
        /// <summary>
        /// Invoked on every mouse click before the base handling, when a handler is set.
        /// </summary>
        public Action Clicked;
        public string Label = "", Value = "", Sub = "";
        public Color Tint = Ui.Accent;
        public TileCard() { Cursor = Cursors.Hand; }
        public override int Measure(int width) { return Ui.ToPixels(128); }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            if (Clicked != null) Clicked();
            base.OnMouseClick(e);
        }

        protected override void PaintBody(Graphics g, Rectangle b)
        {
            Rectangle ic = new Rectangle(Pad, Ui.ToPixels(22), Ui.ToPixels(40), Ui.ToPixels(40));
            // The icon tile is Tint at alpha 28, so it reads as a pale wash of the glyph colour.
            Ui.FillRound(g, ic, Ui.ToPixels(10), Color.FromArgb(28, Tint), Color.Empty);
            // Falls back to a default glyph when Icon is null.
            Ui.Glyph(g, Icon ?? "\uE946", 18, Tint, ic);

            Ui.Draw(g, Label, Ui.RegularFont(14.5f), Ui.Muted,
                    new Rectangle(ic.Right + Ui.ToPixels(12), ic.Y, Width - ic.Right - Ui.ToPixels(12) - Pad, ic.Height),
                    TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter
                    | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
            // Value and Sub sit at fixed offsets 70 and 96, which together fit inside the fixed
            // 128 that Measure returns.
            Ui.Draw(g, Value, Ui.SemiboldFont(18), Ui.Text,
                    new Rectangle(Pad, Ui.ToPixels(70), Width - Pad * 2, Ui.ToPixels(26)),
                    TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter
                    | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
            Ui.Draw(g, Sub, Ui.RegularFont(13.5f), Ui.Muted,
                    new Rectangle(Pad, Ui.ToPixels(96), Width - Pad * 2, Ui.ToPixels(22)),
                    TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter
                    | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
        }
    }

    /// <summary>A card of check rows under an optional verdict.</summary>
    internal class CheckCard : Card
    {
        public Check Verdict;
        public List<Check> Items = new List<Check>();
        private int RowH { get { return Ui.ToPixels(42); } }

        /// <summary>
        /// Each item takes a fixed RowH, so three items need 3 * RowH. A verdict adds its wrapped
        /// height plus a 14 gap, using the same call PaintBody uses.
        /// </summary>
        protected override int BodyHeight(int w)
        {
            int h = Items.Count * RowH;
            if (Verdict != null) h += Ui.ToPixels(14) + Ui.VerdictHeight(w, Verdict.Name, Verdict.Detail);
            return h;
        }

        protected override void PaintBody(Graphics g, Rectangle b)
        {
            int y = b.Y;
            if (Verdict != null)
            {
                int h = Ui.VerdictHeight(b.Width, Verdict.Name, Verdict.Detail);
                Ui.Verdict(g, new Rectangle(b.X, y, b.Width, h),
                           Verdict.Kind, Verdict.Name, Verdict.Detail);
                // The 14 gap after the verdict matches the one counted in BodyHeight.
                y += h + Ui.ToPixels(14);
            }
            using (Pen sep = new Pen(Ui.Border))
            foreach (Check c in Items)
            {
                Draw.CheckRow(g, new Rectangle(b.X, y, b.Width, RowH), c);
                // Each separator runs along the last pixel row of its check row, starting 38 in so
                // it begins past the marker.
                g.DrawLine(sep, b.X + Ui.ToPixels(38), y + RowH - 1, b.Right, y + RowH - 1);
                y += RowH;
            }
        }
    }

    /// <summary>A key-value card that carries one piece of coloured advice beneath.</summary>
    internal class AdviceCard : KvCard
    {
        public Advice Advice;

        /// <summary>
        /// The 16 gap separates the advice from the rows above it and is added only when there are
        /// rows, so an advice-only card has no empty band at the top.
        /// </summary>
        protected override int BodyHeight(int w)
        {
            int h = base.BodyHeight(w);
            if (Advice != null)
                h += (Rows.Count > 0 ? Ui.ToPixels(16) : 0) + Draw.AdviceHeight(w, Advice);
            return h;
        }

        protected override void PaintBody(Graphics g, Rectangle b)
        {
            // The base key-value body is painted into a rectangle exactly as tall as its own
            // height, so the advice can start directly below it.
            int kv = base.BodyHeight(b.Width);
            base.PaintBody(g, new Rectangle(b.X, b.Y, b.Width, kv));

            if (Advice != null)
            {
                int y = b.Y + kv + (Rows.Count > 0 ? Ui.ToPixels(16) : 0);
                // The note's height comes from AdviceHeight at the same width, keeping it
                // consistent with what BodyHeight reserved.
                Draw.Advice(g, new Rectangle(b.X, y, b.Width, Draw.AdviceHeight(b.Width, Advice)),
                            Advice);
            }
        }
    }

    /// <summary>A single sentence with one button beside it.</summary>
    internal class ActionCard : Card
    {
        public string Paragraph = "";
        public RoundButton Button = new RoundButton();
        public ActionCard() { Controls.Add(Button); }
        protected override int BodyHeight(int w)
        {
            // The paragraph wraps in the width left after the button and a 24 gap. The body is
            // never shorter than the 44-high button.
            return Math.Max(Ui.ToPixels(44), Ui.TextH(Paragraph, Ui.RegularFont(15), w - Button.PreferredWidth() - Ui.ToPixels(24)));
        }
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            int bw = Button.PreferredWidth();
            Rectangle b = Body;
            // The button is right-aligned inside Pad and centred vertically within the card's Body
            // rectangle.
            Button.SetBounds(Width - Pad - bw, b.Y + (b.Height - Ui.ToPixels(44)) / 2, bw, Ui.ToPixels(44));
        }
        protected override void PaintBody(Graphics g, Rectangle b)
        {
            // Uses the same text width as BodyHeight so the measured height matches the wrap. The
            // text is then centred vertically in the body, which may be taller when the button
            // sets the height.
            int textW = b.Width - Button.PreferredWidth() - Ui.ToPixels(24);
            int h = Ui.TextH(Paragraph, Ui.RegularFont(15), textW);
            Ui.Draw(g, Paragraph, Ui.RegularFont(15), Ui.Muted,
                    new Rectangle(b.X, b.Y + (b.Height - h) / 2, textW, h + 2),
                    TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl
                    | TextFormatFlags.NoPrefix);
        }
    }
}
