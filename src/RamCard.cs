/*
 * Draws the memory card: one row per RAM slot, with a drawn module or a dashed free slot, plus
 * summary rows and an advice block. The number of slot rows is the larger of the reported slot
 * count and the module count, so a module beyond the reported slots still gets a row. From 720 px
 * width, slots take the left 55 % and the summary sits on the right; narrower cards stack the
 * summary below. BodyHeight reproduces PaintBody's layout, and Info and Advice must be set before
 * either runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MiveZa {
    /// <summary>
    /// Memoria RAM: ranuras de la placa y qué se le puede agregar / ampliar.
    /// </summary>
    class RamCard : Card {
        public SysInfo Info;
        public Advice Advice;

        /// <summary>
        /// Each slot row advances 78 px, and SlotRow draws into 66 px of it, leaving a 12 px gap.
        /// </summary>
        int SlotH { get { return Ui.ToPixels(78); } }

        bool TwoCol(int w) { return w >= Ui.ToPixels(720); }

        protected override int BodyHeight(int w) {
            if (Info == null) return 0;
            // Example: 2 reported slots and 3 modules give 3 rows.
            int slots = Math.Max(Info.RamSlots, Info.Modules.Count);
            int sl = slots * SlotH;
            int kv = Rows().Count * Ui.ToPixels(35);
            // Two columns use the taller of slots and rows. One column stacks them with a 16 px
            // gap. An 18 px gap and the advice height follow.
            int body = TwoCol(w) ? Math.Max(sl, kv) : sl + Ui.ToPixels(16) + kv;
            return body + Ui.ToPixels(18) + Draw.AdviceHeight(w, Advice);
        }

        List<Kv> Rows() {
            SysInfo i = Info;
            List<Kv> l = new List<Kv>();
            l.Add(new Kv(Ui.L("Instalada", "Installed", "Instalada"), Ui.Gb(i.RamTotal), Ui.Text));
            l.Add(new Kv(Ui.L("Máximo admitido", "Max supported", "Máximo suportado"),
                i.RamMax > 0 ? Ui.Gb(i.RamMax) : Ui.L("No informado", "Not reported", "Não informado"), Ui.Accent));
            // The free count is clamped at zero when there are more modules than reported slots.
            // Example: 4 slots and 2 modules give "4 (2 used, 2 free)", shown in green.
            int free = Math.Max(0, i.RamSlots - i.Modules.Count);
            l.Add(new Kv(Ui.L("Ranuras", "Slots", "Slots"),
                i.RamSlots + "  (" + i.Modules.Count + Ui.L(" ocupadas, ", " used, ", " ocupados, ") + free + Ui.L(" libres)", " free)", " livres)"),
                free > 0 ? Ui.Green : Ui.Text));
            // Trim drops the leading space when RamType is empty.
            l.Add(new Kv(Ui.L("Tipo", "Type", "Tipo"), (i.RamType + " " + (i.SoDimm ? "SO-DIMM" : "DIMM")).Trim()));
            if (i.RamSpeed > 0) l.Add(new Kv(Ui.L("Velocidad", "Speed", "Velocidade"), i.RamSpeed + " MHz"));
            // The channel label depends only on having two or more modules, not on which slots
            // they occupy.
            l.Add(new Kv(Ui.L("Canal", "Channel", "Canal"),
                i.Modules.Count >= 2 ? Ui.L("Doble canal", "Dual channel", "Canal duplo") : Ui.L("Canal simple", "Single channel", "Canal simples")));
            return l;
        }

        protected override void PaintBody(Graphics g, Rectangle b) {
            if (Info == null) return;
            SysInfo i = Info;

            bool two = TwoCol(b.Width);
            int slotsW = two ? (int)(b.Width * 0.55) : b.Width;
            int rowsN = Math.Max(i.RamSlots, i.Modules.Count);

            // las ranuras
            int y = b.Y;
            for (int n = 0; n < rowsN; n++) {
                // Modules are paired with slot rows by list index. Rows past the end of the list
                // are drawn as free slots.
                MemModule m = n < i.Modules.Count ? i.Modules[n] : null;
                // In two-column mode, a 24 px gutter is taken off the slot width.
                SlotRow(g, new Rectangle(b.X, y, slotsW - (two ? Ui.ToPixels(24) : 0), SlotH - Ui.ToPixels(12)), n, m);
                y += SlotH;
            }

            // datos a la derecha (o bajo los slots)
            int kx = two ? b.X + slotsW : b.X;
            int ky = two ? b.Y : y + Ui.ToPixels(16);
            int kw = two ? b.Width - slotsW : b.Width;
            using (Pen divider = new Pen(Ui.Border))
            foreach (Kv k in Rows()) {
                // The label box covers the left half and the value box runs from one third to the
                // right edge, right-aligned, so the two overlap.
                Ui.Draw(g, k.Label, Ui.RegularFont(15.5f), Ui.Muted, new Rectangle(kx, ky, kw / 2, Ui.ToPixels(35)));
                Ui.Draw(g, k.Value, k.Strong ? Ui.SemiboldFont(15.5f) : Ui.RegularFont(15.5f), k.Color,
                    new Rectangle(kx + kw / 3, ky, kw - kw / 3, Ui.ToPixels(35)),
                    TextFormatFlags.Right | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
                g.DrawLine(divider, kx, ky + Ui.ToPixels(35) - 1, kx + kw, ky + Ui.ToPixels(35) - 1);
                ky += Ui.ToPixels(35);
            }

            // la recomendación, debajo de todo
            int aBottom = (two ? Math.Max(y, ky) : ky) + Ui.ToPixels(18);
            // The advice starts 18 px below the lower of the slot column and the summary rows in
            // two-column mode, or below the rows when stacked, matching BodyHeight's 18 px gap.
            Draw.Advice(g, new Rectangle(b.X, aBottom, b.Width, Draw.AdviceHeight(b.Width, Advice)), Advice);
        }

        void SlotRow(Graphics g, Rectangle r, int i, MemModule m) {
            // el dibujo de la tira a la izquierda, los datos a la derecha
            int areaW = Math.Min(Ui.ToPixels(230), r.Width / 2);
            Rectangle area = new Rectangle(r.X, r.Y + Ui.ToPixels(6), areaW, r.Height - Ui.ToPixels(12));

            // Antialiasing is on only for the rounded shapes and is set back to None at the end of
            // the picture.
            g.SmoothingMode = SmoothingMode.AntiAlias;
            if (m == null) {
                using (GraphicsPath gp = Ui.Round(area, Ui.ToPixels(6)))
                using (Pen dash = new Pen(Ui.Faint, Ui.ToPixels(1.5f))) {
                    dash.DashStyle = DashStyle.Dash;
                    using (SolidBrush b = new SolidBrush(Ui.Bg)) g.FillPath(b, gp);
                    g.DrawPath(dash, gp);
                }
                Ui.Draw(g, Ui.L("LIBRE", "FREE", "LIVRE"), Ui.SemiboldFont(14), Ui.Green, area,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
            } else {
                // la tira: placa + chips + muesca
                Color board = m.Soldered ? Color.FromArgb(75, 85, 99) : Color.FromArgb(22, 128, 82);
                // The board is 6 px shorter than the area. The contact pads are drawn along its
                // bottom edge.
                using (GraphicsPath gp = Ui.Round(new Rectangle(area.X, area.Y, area.Width, area.Height - Ui.ToPixels(6)), Ui.ToPixels(4)))
                using (SolidBrush b = new SolidBrush(board)) g.FillPath(b, gp);

                using (SolidBrush gold = new SolidBrush(Color.FromArgb(234, 179, 8)))
                for (int x = area.X + Ui.ToPixels(8); x < area.Right - Ui.ToPixels(8); x += Ui.ToPixels(5)) {
                    // Pads within 5 px of 42 % of the width are skipped, leaving a gap in the row
                    // of pads.
                    if (Math.Abs(x - (area.X + area.Width * 0.42)) > Ui.ToPixels(5))
                        g.FillRectangle(gold, x, area.Bottom - Ui.ToPixels(10), Ui.ToPixels(3), Ui.ToPixels(8));
                }

                int chips = 4;
                // Example: with a 230 px area, (230 − 20) / 4 = 52, minus 6 px spacing gives 46 px
                // per chip.
                int cw = (area.Width - Ui.ToPixels(20)) / chips - Ui.ToPixels(6);
                using (SolidBrush chip = new SolidBrush(Color.FromArgb(31, 41, 55)))
                for (int c = 0; c < chips; c++)
                    g.FillRectangle(chip, area.X + Ui.ToPixels(12) + c * (cw + Ui.ToPixels(6)), area.Y + Ui.ToPixels(7),
                        cw, area.Height - Ui.ToPixels(26));

                string size = Ui.Gb(m.Bytes);
                int bw = Ui.TextW(size, Ui.Bold(13.5f)) + Ui.ToPixels(16);
                int bh = Ui.ToPixels(22);
                // The badge is centred across the area, and vertically within the area minus the
                // bottom 16 px.
                Rectangle badge = new Rectangle(area.X + (area.Width - bw) / 2, area.Y + (area.Height - Ui.ToPixels(16) - bh) / 2, bw, bh);
                Ui.FillRound(g, badge, Ui.ToPixels(4), Color.White, Color.Empty);
                Ui.Draw(g, size, Ui.Bold(13.5f), Ui.Text, badge,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
            }
            g.SmoothingMode = SmoothingMode.None;

            // datos
            int tx = area.Right + Ui.ToPixels(16);
            int tw = r.Right - tx;
            // Slot numbers are shown one-based, with the locator appended when it is not empty.
            Ui.Draw(g, Ui.L("Ranura ", "Slot ", "Slot ") + (i + 1) + (m != null && m.Locator != "" ? "  ·  " + m.Locator : ""),
                Ui.RegularFont(13.5f), Ui.Muted, new Rectangle(tx, r.Y + Ui.ToPixels(4), tw, Ui.ToPixels(20)));
            if (m == null) {
                Ui.Draw(g, Ui.L("Disponible para ampliar", "Available for an upgrade", "Disponível para ampliar"),
                    Ui.SemiboldFont(15.5f), Ui.GreenText, new Rectangle(tx, r.Y + Ui.ToPixels(24), tw, Ui.ToPixels(24)));
            } else {
                string line1 = Ui.Gb(m.Bytes) + " " + HwInfo.MemTypeName(m.Type, m.Speed) + (m.Speed > 0 ? " · " + m.Speed + " MHz" : "");
                if (m.Soldered) line1 += " · " + Ui.L("soldada", "soldered", "soldada");
                Ui.Draw(g, line1, Ui.SemiboldFont(15.5f), Ui.Text, new Rectangle(tx, r.Y + Ui.ToPixels(24), tw, Ui.ToPixels(24)));
                // Trim removes stray spaces when the maker or the part number is empty.
                Ui.Draw(g, (m.Maker + "  " + m.Part).Trim(), Ui.RegularFont(13.5f), Ui.Muted,
                    new Rectangle(tx, r.Y + Ui.ToPixels(46), tw, Ui.ToPixels(20)));
            }
        }
    }
}
