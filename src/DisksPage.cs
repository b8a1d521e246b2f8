/*
 * Shows the health of each disk. DiskCard turns one DiskInfo into header badges, a ring with the
 * remaining life, a grid of label/value indicator rows and a verdict box. DisksPage keeps a pool
 * of DiskCards, a loading card and a card that opens a storage checker. Rebuild reads Main.Info,
 * fills or hides the pooled cards and calls Relayout. Arrange stacks either the loading card
 * alone, or the visible disk cards followed by the checker card.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MiveZa {
    /// <summary>
    /// Una tarjeta por disco, con sus indicadores SMART y la vida restante.
    /// </summary>
    class DiskCard : Card {
        public DiskInfo Disk;

        /// <summary>
        /// A negative numeric field means the value was not reported, and its row is left out. Rpm
        /// appears only when above zero, and Serial and Firmware only when they are not empty. The
        /// number of rows this returns drives the grid height in BodyHeight.
        /// </summary>
        List<Kv> Rows() {
            DiskInfo d = Disk;
            List<Kv> l = new List<Kv>();

            // Health 0, 1 and 2 map to healthy, warning and failing; any other value shows "—" in
            // the neutral text colour.
            string health = d.Health == 0 ? Ui.L("Saludable", "Healthy", "Saudável")
                : d.Health == 1 ? Ui.L("Advertencia", "Warning", "Aviso")
                : d.Health == 2 ? Ui.L("Con fallas", "Unhealthy", "Com falhas")
                : "—";
            l.Add(new Kv(Ui.L("Estado según Windows", "Status (Windows)", "Estado no Windows"), health,
                d.Health == 0 ? Ui.Green : d.Health == 2 ? Ui.Red : Ui.Text));
            if (d.Temp >= 0) l.Add(new Kv(Ui.L("Temperatura", "Temperature", "Temperatura"), d.Temp + " °C", Ui.TempColor(d.Temp, 70)));
            // Shows the hours and the same time in days, e.g. 4800 h gives 4800 / 24.0 = 200 days.
            if (d.Hours >= 0) l.Add(new Kv(Ui.L("Horas encendido", "Power-on hours", "Horas ligado"), Ui.Num(d.Hours) + " h" + "  (" + Ui.Num(d.Hours / 24.0) + Ui.L(" días)", " days)", " dias)")));
            if (d.PowerCycles >= 0) l.Add(new Kv(Ui.L("Veces encendido", "Power cycles", "Vezes ligado"), Ui.Num(d.PowerCycles)));
            if (d.TbWritten >= 0) l.Add(new Kv(Ui.L("Datos escritos", "Data written", "Dados gravados"), Ui.Num(d.TbWritten, 2) + " TB"));
            if (d.TbRead >= 0) l.Add(new Kv(Ui.L("Datos leídos", "Data read", "Dados lidos"), Ui.Num(d.TbRead, 2) + " TB"));
            if (d.Unsafe >= 0) l.Add(new Kv(Ui.L("Apagados bruscos", "Unsafe shutdowns", "Desligamentos bruscos"), Ui.Num(d.Unsafe)));
            if (d.Spare >= 0) l.Add(new Kv(Ui.L("Reserva disponible", "Available spare", "Reserva disponível"), d.Spare + " %"));
            // Media errors, pending sectors and uncorrectable errors turn red when non-zero, and
            // reallocated sectors turn amber.
            if (d.MediaErrors >= 0) l.Add(new Kv(Ui.L("Errores de integridad", "Integrity errors", "Erros de integridade"), Ui.Num(d.MediaErrors), d.MediaErrors > 0 ? Ui.Red : Ui.Text));
            if (d.Reallocated >= 0) l.Add(new Kv(Ui.L("Sectores reasignados", "Reallocated sectors", "Setores realocados"), Ui.Num(d.Reallocated), d.Reallocated > 0 ? Ui.Amber : Ui.Text));
            if (d.Pending >= 0) l.Add(new Kv(Ui.L("Sectores pendientes", "Pending sectors", "Setores pendentes"), Ui.Num(d.Pending), d.Pending > 0 ? Ui.Red : Ui.Text));
            if (d.Uncorrectable >= 0) l.Add(new Kv(Ui.L("Errores incorregibles", "Uncorrectable errors", "Erros incorrigíveis"), Ui.Num(d.Uncorrectable), d.Uncorrectable > 0 ? Ui.Red : Ui.Text));
            if (d.Rpm > 0) l.Add(new Kv(Ui.L("Velocidad de giro", "Spindle speed", "Rotação"), Ui.Num(d.Rpm) + " RPM"));
            if (d.Serial != "") l.Add(new Kv(Ui.L("N.º de serie", "Serial", "N.º de série"), d.Serial));
            if (d.Firmware != "") l.Add(new Kv("Firmware", d.Firmware));
            return l;
        }

        /// <summary>
        /// The width passed in is the text area beside the ring. Below 760 px the rows use one
        /// column, otherwise two.
        /// </summary>
        int Cols(int w) { return w < Ui.ToPixels(760) ? 1 : 2; }

        /// <summary>
        /// Must mirror PaintBody's layout. Example: the text width is w − 150 − 28, and with 9 rows
        /// in 2 columns, lines = (9 + 1) / 2 = 5, giving 5 × 35 = 175. The ring block is 150 + 28 =
        /// 178, so 178 is kept, then 16 px and the verdict height are added.
        /// </summary>
        protected override int BodyHeight(int w) {
            if (Disk == null) return 0;
            int gauge = Ui.ToPixels(150);
            int tw = w - gauge - Ui.ToPixels(28);
            int rows = Rows().Count;
            int cols = Cols(tw);
            int rowH = Ui.ToPixels(35);
            int lines = (rows + cols - 1) / cols;
            Check v = Eval.DiskVerdict(Disk);
            return Math.Max(gauge + Ui.ToPixels(28), lines * rowH) + Ui.ToPixels(16) + Ui.VerdictHeight(w, v.Name, v.Detail);
        }

        protected override void PaintBody(Graphics g, Rectangle b) {
            if (Disk == null) return;
            DiskInfo d = Disk;

            // insignias del encabezado
            int hx = Pad + Ui.ToPixels(40) + Ui.TextW(Title, Ui.SemiboldFont(19)) + Ui.ToPixels(14);
            int hy = Ui.ToPixels(25);
            // The badges sit in the header, right of the icon (40 px) and the title text plus 14
            // px. Each Pill returns its width, which moves hx on by that width plus 6 px. The boot
            // badge is drawn last, so it does not move hx.
            hx += Ui.Pill(g, Eval.DiskKind(d), hx, hy, Ui.AccentDark, Ui.AccentBg) + Ui.ToPixels(6);
            hx += Ui.Pill(g, Ui.Size(d.Size), hx, hy, Ui.Muted, Ui.Bg) + Ui.ToPixels(6);
            if (d.Letters != "") hx += Ui.Pill(g, d.Letters, hx, hy, Ui.Muted, Ui.Bg) + Ui.ToPixels(6);
            if (d.IsBoot) Ui.Pill(g, Ui.L("Windows", "Windows", "Windows"), hx, hy, Ui.GreenText, Ui.GreenBg);

            Check v = Eval.DiskVerdict(d);
            int life = Eval.DiskLife(d);

            // el anillo con la vida restante
            int gauge = Ui.ToPixels(150);
            Rectangle ring = new Rectangle(b.X, b.Y + Ui.ToPixels(4), gauge, gauge);
            Color rc = Ui.Kind(v.Kind)[3];
            // When the remaining life is unknown, the ring is full if the verdict is OK and empty
            // otherwise, and the verdict name replaces the percentage inside the ring.
            Draw.Ring(g, ring, life >= 0 ? life : (v.Kind == Ui.OK ? 100 : 0), rc, Ui.ToPixels(13));
            if (life >= 0) {
                Ui.Draw(g, life + " %", Ui.SemiboldFont(30), Ui.Text, new Rectangle(ring.X, ring.Y + gauge / 2 - Ui.ToPixels(30), gauge, Ui.ToPixels(40)),
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
                Ui.Draw(g, Ui.L("vida restante", "life left", "vida restante"), Ui.RegularFont(13), Ui.Muted, new Rectangle(ring.X, ring.Y + gauge / 2 + Ui.ToPixels(8), gauge, Ui.ToPixels(20)),
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
            } else {
                Ui.Draw(g, v.Name, Ui.SemiboldFont(22), Ui.Kind(v.Kind)[2], new Rectangle(ring.X, ring.Y + gauge / 2 - Ui.ToPixels(18), gauge, Ui.ToPixels(36)),
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
            }

            // los indicadores, en dos columnas
            List<Kv> rows = Rows();
            int tx = b.X + gauge + Ui.ToPixels(28);
            int tw = b.Width - gauge - Ui.ToPixels(28);
            int cols = Cols(tw);
            // The column width is the text width minus a 24 px gutter for each extra column,
            // divided by the number of columns.
            int colW = (tw - (cols - 1) * Ui.ToPixels(24)) / cols;
            int rowH = Ui.ToPixels(35);
            int lines = (rows.Count + cols - 1) / cols;

            using (Pen divider = new Pen(Ui.Border))
            for (int i = 0; i < rows.Count; i++) {
                // Rows fill column by column. With 9 rows and lines = 5, item 6 goes to column 1,
                // row 1.
                int col = i / lines;
                int row = i % lines;
                int x = tx + col * (colW + Ui.ToPixels(24));
                int y = b.Y + row * rowH;
                Kv k = rows[i];
                // The label gets the left 60 % of the column. The value is right-aligned in a box
                // from 40 % to 100 %, so the two boxes overlap in the middle fifth, and an
                // ellipsis truncates long values.
                Ui.Draw(g, k.Label, Ui.RegularFont(15), Ui.Muted, new Rectangle(x, y, colW * 6 / 10, rowH));
                Ui.Draw(g, k.Value, k.Strong ? Ui.SemiboldFont(15) : Ui.RegularFont(15), k.Color,
                    new Rectangle(x + (colW * 4 / 10), y, colW * 6 / 10, rowH),
                    TextFormatFlags.Right | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
                g.DrawLine(divider, x, y + rowH - 1, x + colW, y + rowH - 1);
            }

            // Uses the same max as BodyHeight, so the verdict lands below whichever is taller, the
            // ring block or the row grid.
            int vy = b.Y + Math.Max(gauge + Ui.ToPixels(28), lines * rowH) + Ui.ToPixels(16);
            Ui.Verdict(g, new Rectangle(b.X, vy, b.Width, Ui.VerdictHeight(b.Width, v.Name, v.Detail)),
                v.Kind, Ui.L("Salud: ", "Health: ", "Saúde: ") + v.Name, v.Detail);
        }
    }

    /// <summary>
    /// "Salud de discos": el estado de cada disco y su vida restante.
    /// </summary>
    class DisksPage : Page {
        /// <summary>
        /// Shown alone while Main.Info is still null.
        /// </summary>
        TextCard loading = Loading.Card();
        /// <summary>
        /// A pool of disk cards. Cards are added when needed and never removed. Surplus cards are
        /// only hidden.
        /// </summary>
        List<DiskCard> cards = new List<DiskCard>();
        /// <summary>
        /// Links to a separate storage checker. Its click handler opens a web page through
        /// Ui.OpenUrl.
        /// </summary>
        ActionCard lector = new ActionCard();

        public DisksPage() {
            Add(loading);
            Add(lector);
            lector.Icon = "\uE88E";
            lector.Button.Click += delegate { Ui.OpenUrl("https://tools.example/apps/lector"); };
        }

        public override string Glyph { get { return "\uEDA2"; } }
        public override string Caption { get { return Ui.L("Salud de discos", "Disk health", "Saúde dos discos"); } }

        public override void Rebuild() {
            // A missing Main is treated like missing Info, which is the loading state.
            SysInfo i = Main == null ? null : Main.Info;
            loading.Visible = i == null;
            lector.Visible = i != null;
            lector.Title = Ui.L("¿Pendrive o tarjeta sospechosa?", "Suspicious USB drive or card?", "Pendrive ou cartão suspeito?");
            lector.Paragraph = Ui.L("El Lector de Almacenamientos llena la unidad con datos de prueba y detecta si su capacidad es falsa.",
                "The Storage Checker fills the drive with test data and detects fake capacity.",
                "O Leitor de Armazenamento preenche a unidade com dados de teste e detecta capacidade falsa.");
            lector.Button.Text = Ui.L("Ver Lector", "Open Checker", "Ver Leitor");
            // The checker texts above are assigned on every Rebuild, before this early return.
            if (i == null) { Loading.Set(loading); Relayout(); return; }

            // Creates cards only for disks beyond the pool size and adds each one to the page
            // once. Example: with 3 pooled cards and 2 disks, no card is created and the third one
            // is hidden.
            while (cards.Count < i.Disks.Count) {
                DiskCard c = new DiskCard();
                c.Icon = "\uEDA2";
                cards.Add(c);
                Add(c);
            }
            for (int n = 0; n < cards.Count; n++) {
                cards[n].Visible = n < i.Disks.Count;
                if (n < i.Disks.Count) { cards[n].Disk = i.Disks[n]; cards[n].Title = i.Disks[n].Name; }
            }
            Relayout();
        }

        protected override int Arrange(int w, int y) {
            // Row returns the next y, which is threaded through each card in order.
            if (loading.Visible) return Row(y, w, loading);
            foreach (DiskCard c in cards) if (c.Visible) y = Row(y, w, c);
            return Row(y, w, lector);
        }
    }
}
