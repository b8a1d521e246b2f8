/*
 * Draws a battery-health card: a 200 px ring centred in the body shows the health percentage, with
 * a verdict box placed below it. Measure and PaintBody both get the verdict height from
 * VerdictHeight, so the height reserved for the verdict follows the length of its text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MiveZa {
    /// <summary>
    /// Anillo grande con el estado de salud de la batería del equipo.
    /// </summary>
    class BatteryGauge : Card {
        public BatteryInfo Bat;

        /// <summary>
        /// Total height is the header, 210 px for the ring area, a 16 px gap, the wrapped verdict
        /// height at the width inside both paddings, and a 22 px bottom margin.
        /// </summary>
        public override int Measure(int width) {
            return HeadH + Ui.ToPixels(210) + Ui.ToPixels(16) + VerdictHeight(width - Pad * 2) + Ui.ToPixels(22);
        }

        /// <summary>
        /// Recomputes the verdict from Bat on each call instead of caching it.
        /// </summary>
        int VerdictHeight(int w) {
            Check v = Eval.BatteryVerdict(Bat);
            return Ui.VerdictHeight(w, v.Name, v.Detail);
        }

        protected override void PaintBody(Graphics g, Rectangle b) {
            if (Bat == null) return;
            // A negative health value means unknown: the ring is drawn empty and "—" replaces the
            // percentage. The label caps values above 100 at "100 %".
            double h = Eval.BatteryHealth(Bat);
            Check v = Eval.BatteryVerdict(Bat);

            int gd = Ui.ToPixels(200);
            Rectangle ring = new Rectangle(b.X + (b.Width - gd) / 2, b.Y, gd, gd);
            Draw.Ring(g, ring, h < 0 ? 0 : h, Ui.Kind(v.Kind)[3], Ui.ToPixels(16));
            Ui.Draw(g, h >= 0 ? Ui.Num(Math.Min(100, h)) + " %" : "—", Ui.SemiboldFont(40),
                Ui.Text, new Rectangle(ring.X, ring.Y + gd / 2 - Ui.ToPixels(38), gd, Ui.ToPixels(52)),
                TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
            Ui.Draw(g, Ui.L("de salud", "health", "de saúde"), Ui.RegularFont(15), Ui.Muted,
                new Rectangle(ring.X, ring.Y + gd / 2 + Ui.ToPixels(14), gd, Ui.ToPixels(22)),
                TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);

            // 226 = the 210 px ring area plus the 16 px gap that Measure reserves.
            int y = b.Y + Ui.ToPixels(226);
            Ui.Verdict(g, new Rectangle(b.X, y, b.Width, VerdictHeight(b.Width)), v.Kind, v.Name, v.Detail);
        }
    }
}
