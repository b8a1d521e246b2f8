/*
 * Lets the user choose how much free RAM to test and how many passes, runs a RamTester, and shows
 * its live progress and final verdict. RamControls holds the two drop-downs and the Start and Stop
 * buttons, and RamTestPage wires their clicks. Each run gets a new RamTester, which is handed to
 * both the memory map and the RamProgress card; these read its counters directly whenever they
 * paint. A 300 ms UI timer repaints them during the run. When the tester raises Finished, the
 * handler moves to the UI thread, builds a RamTestResult, stores it on the progress card and on
 * Main, and rebuilds the page so the controls return to their idle state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace MiveZa
{
    internal class RamProgress : Card
    {
        /// <summary>
        /// The run being shown. While this is null, every readout shows zero or a dash.
        /// </summary>
        public RamTester Tester;
        /// <summary>
        /// Result of the last finished run. StartTest sets it back to null, so the idle text shows
        /// "Ready" rather than a stale result.
        /// </summary>
        public RamTestResult Last;

        /// <summary>
        /// Sums the space for the headline block, six 35-unit statistic rows, a 16-unit gap and a
        /// minimum verdict area. It must stay in step with the rows PaintBody draws.
        /// </summary>
        protected override int BodyHeight(int w) { return Ui.ToPixels(150) + 6 * Ui.ToPixels(35) + Ui.ToPixels(16) + Ui.ToPixels(120); }
        protected override void PaintBody(Graphics g, Rectangle b)
        {
            // Capped at 100. When Total is zero it falls back to 0, which avoids dividing by zero
            // before the tester has sized its work.
            double pct = Tester != null && Tester.Total > 0 ? Math.Min(100, Tester.Done * 100.0 / Tester.Total) : 0;
            bool run = Tester != null && Tester.Running;
            Ui.Draw(g, Ui.Num(pct, 0) + "%", Ui.SemiboldFont(44), Ui.Accent, new Rectangle(b.X, b.Y, b.Width, Ui.ToPixels(60)),
                TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
            string phase;
            // Phase 0 means memory is being reserved, 1 means writing, and any other value means
            // verifying. Pass is zero-based, so it is shown plus one.
            if (run)
                phase = Tester.Phase == 0 ? Ui.L("Reservando memoria…", "Reserving memory…", "Reservando memória…")
                    : Ui.L("Pasada ", "Pass ", "Passada ") + (Tester.Pass + 1) + Ui.L(" de ", " of ", " de ") + Tester.Passes + " · " +
                      (Tester.Phase == 1 ? Ui.L("Escribiendo", "Writing", "Gravando") : Ui.L("Verificando", "Verifying", "Verificando")) +
                      " (" + RamTester.PatternName(Tester.Pass) + ")";
            else
                phase = Last != null
                    ? (Last.Completed ? Ui.L("Completado", "Completed", "Concluído") : Ui.L("Detenido", "Stopped", "Interrompido"))
                    : Ui.L("Listo para empezar", "Ready to start", "Pronto para começar");
            Ui.Draw(g, phase, Ui.RegularFont(15.5f), Ui.Text, new Rectangle(b.X, b.Y + Ui.ToPixels(62), b.Width, Ui.ToPixels(26)),
                TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
            Rectangle bar = new Rectangle(b.X, b.Y + Ui.ToPixels(100), b.Width, Ui.ToPixels(12));
            Ui.FillRound(g, bar, Ui.ToPixels(6), Ui.Empty, Color.Empty);
            // The filled part is never narrower than the bar's height, so a small value still
            // draws as a rounded pill. For example, a 600 px bar at 1% gives 6 px, which is raised
            // to the 12-unit height.
            if (pct > 0)
                Ui.FillRound(g, new Rectangle(bar.X, bar.Y, Math.Max(bar.Height, (int)(bar.Width * pct / 100)), bar.Height), Ui.ToPixels(6), Ui.Accent, Color.Empty);

            double secs = Tester != null ? Tester.Clock.Elapsed.TotalSeconds : 0;
            // Done is formatted as a byte size below, so rate is bytes per second. It waits until
            // half a second has passed so that the first tiny elapsed times do not give huge
            // spikes.
            double rate = secs > 0.5 ? Tester.Done / secs : 0;
            // Cells reserved times the chunk size. Before the reservation this is zero and the row
            // shows a dash.
            long memTested = Tester != null ? Tester.State.Length * RamTester.Chunk : 0;
            // Interlocked.Read gives an untorn 64-bit read of a counter that the test updates
            // while the UI paints.
            long errs = Tester != null ? Interlocked.Read(ref Tester.Errors) : 0;
            List<Kv> rows = new List<Kv>();
            rows.Add(new Kv(Ui.L("Memoria a probar", "Memory under test", "Memória em teste"), memTested > 0 ? Ui.Size(memTested) : "—"));
            rows.Add(new Kv(Ui.L("Memoria total", "Total memory", "Memória total"), Ui.Size(Native.Memory().ullTotalPhys)));
            rows.Add(new Kv(Ui.L("Errores", "Errors", "Erros"), Ui.Num(errs, 0), errs > 0 ? Ui.Red : Ui.Green));
            rows.Add(new Kv(Ui.L("Velocidad", "Speed", "Velocidade"), rate > 0 ? Ui.Size(rate) + "/s" : "—"));
            rows.Add(new Kv(Ui.L("Tiempo", "Time", "Tempo"), secs > 0 ? Ui.Time(secs) : "—"));
            // Example: with Total 8 GB, Done 2 GB and 10 s elapsed, the rate is 0.2 GB/s, so 6 GB
            // remain and the estimate is 30 s.
            rows.Add(new Kv(Ui.L("Restante (aprox.)", "Remaining (approx.)", "Restante (aprox.)"), run && rate > 0 ? Ui.Time((Tester.Total - Tester.Done) / rate) : "—"));

            int row = b.Y + Ui.ToPixels(140);
            using (Pen pen = new Pen(Ui.Border))
                foreach (var it in rows)
                {
                    Ui.Draw(g, it.Label, Ui.RegularFont(15.5f), Ui.Muted, new Rectangle(b.X, row, b.Width / 2, Ui.ToPixels(35)),
                        TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
                    // The value box starts at one third of the width while the label gets half.
                    // The overlap lets a long right-aligned value extend left into the label's
                    // space.
                    Ui.Draw(g, it.Value, it.Strong ? Ui.SemiboldFont(15.5f) : Ui.RegularFont(15.5f), it.Color, new Rectangle(b.X + b.Width / 3, row, b.Width - b.Width / 3, Ui.ToPixels(35)),
                        TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.Right | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
                    // Drawn one pixel above the row's bottom so the separator stays inside the
                    // row.
                    g.DrawLine(pen, b.X, row + Ui.ToPixels(35) - 1, b.Right, row + Ui.ToPixels(35) - 1);
                    row += Ui.ToPixels(35);
                }
            row += Ui.ToPixels(16);

            int level;
            string title, text;
            // Order of precedence: a running test, then a last result with errors, then a clean
            // completed run, and otherwise the introduction. A run stopped early with no errors
            // falls through to the introduction.
            if (run)
            {
                level = errs > 0 ? Ui.Alert : Ui.Warn;
                title = errs > 0 ? Ui.L("Se encontraron errores", "Errors found", "Foram encontrados erros") : Ui.L("Prueba en curso…", "Test running…", "Teste em andamento…");
                text = Ui.L("El equipo puede ponerse lento mientras dura. No abras programas pesados.",
                    "The PC may feel slow meanwhile. Avoid heavy apps.", "O computador pode ficar lento enquanto isso. Evite programas pesados.");
            }
            else if (Last != null && Last.Errors > 0)
            {
                level = Ui.Alert;
                title = Ui.L("La RAM tiene errores", "The RAM has errors", "A RAM tem erros");
                text = Ui.L("Algún módulo está fallando. Prueba con un módulo a la vez para encontrar cuál.",
                    "A module is failing. Test one module at a time to find which.", "Algum módulo está falhando. Teste um módulo por vez para descobrir qual.");
            }
            else if (Last != null && Last.Completed)
            {
                level = Ui.OK;
                title = Ui.L("Sin errores", "No errors", "Sem erros");
                text = Ui.L("La memoria probada respondió bien en todas las pasadas.",
                    "The tested memory passed every pass.", "A memória testada respondeu bem em todas as passadas.");
            }
            else
            {
                level = 3;
                title = Ui.L("Prueba rápida desde Windows", "Quick test from Windows", "Teste rápido pelo Windows");
                text = Ui.L("Prueba la RAM libre sin reiniciar. La parte que usa Windows no se puede probar desde aquí.",
                    "Tests free RAM without rebooting. The part Windows is using can't be tested from here.", "Testa a RAM livre sem reiniciar. A parte que o Windows usa não pode ser testada daqui.");
            }
            // The verdict box stretches to the bottom of the card but is never shorter than its
            // text needs.
            Ui.Verdict(g, new Rectangle(b.X, row, b.Width, Math.Max(Ui.VerdictHeight(b.Width, title, text), b.Bottom - row)), level, title, text);
        }
    }

    internal class RamControls : Card
    {
        public ComboBox Amount = new ComboBox(), Passes = new ComboBox();
        public RoundButton Start = new RoundButton(), Stop = new RoundButton();

        public RamControls()
        {
            foreach (ComboBox c in new[] { Amount, Passes })
            {
                c.DropDownStyle = ComboBoxStyle.DropDownList; c.Font = Ui.RegularFont(15); c.FlatStyle = FlatStyle.System;
                Controls.Add(c);
            }
            Start.Primary = true; Stop.Danger = true;
            Controls.Add(Start); Controls.Add(Stop);
        }

        /// <summary>
        /// Must use the same 900-unit threshold as OnResize. The controls take one row when the
        /// card is wide and two when the buttons stack.
        /// </summary>
        public override int Measure(int width) { return width >= Ui.ToPixels(900) ? Ui.ToPixels(96) : Ui.ToPixels(160); }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            int top = Ui.ToPixels(26);
            Amount.SetBounds(Pad, top + Ui.ToPixels(6), Ui.ToPixels(330), Ui.ToPixels(32));
            Passes.SetBounds(Amount.Right + Ui.ToPixels(12), top + Ui.ToPixels(6), Ui.ToPixels(150), Ui.ToPixels(32));
            // Buttons are at least 170 and 130 units wide, and grow to fit longer translated
            // labels.
            int sw = Math.Max(Ui.ToPixels(170), Start.PreferredWidth()), xw = Math.Max(Ui.ToPixels(130), Stop.PreferredWidth());
            bool stacked = Width < Ui.ToPixels(900);
            int by = stacked ? top + Ui.ToPixels(62) : top;
            // Wide layout right-aligns the pair of buttons on the drop-downs' row. Stacked layout
            // puts them at the left, 62 units lower.
            int bx = stacked ? Pad : Width - Pad - sw - xw - Ui.ToPixels(12);
            Start.SetBounds(bx, by, sw, Ui.ToPixels(44));
            Stop.SetBounds(bx + sw + Ui.ToPixels(12), by, xw, Ui.ToPixels(44));
        }
    }

    internal class RamTestPage : Page
    {
        /// <summary>
        /// Replaced on every start. It stays null until the first run.
        /// </summary>
        RamTester tester;
        RamControls controls = new RamControls();
        CellMap map = new CellMap();
        RamProgress progress = new RamProgress();
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        public RamTestPage()
        {
            Add(controls); Add(map); Add(progress);
            map.Icon = "\uE964";
            timer.Interval = 300;
            timer.Tick += delegate { map.Invalidate(); progress.Invalidate(); };
            controls.Start.Click += delegate { StartTest(); };
            // Only asks the tester to stop. The result and the cleanup of the buttons happen later
            // in Finished.
            controls.Stop.Click += delegate { if (tester != null) tester.Stop(); };
        }

        public override string Glyph { get { return "\uE964"; } }
        public override string Caption { get { return Ui.L("Test de RAM", "RAM test", "Teste de RAM"); } }
        public bool Busy { get { return tester != null && tester.Running; } }

        // 12% of physical memory, at least 1 GB, is left free for the system.
        long FreeForTest()
        {
            Native.MEMORYSTATUSEX m = Native.Memory();
            // Example: 16 GB total gives a 1.92 GB reserve, so with 10 GB available 8.08 GB is
            // tested. With 4 GB total, 12% is 0.48 GB, so the 1 GB minimum is reserved. If
            // available memory is below the reserve, one chunk is still returned.
            long reserve = Math.Max(1L << 30, (long)(m.ullTotalPhys * 0.12));
            return Math.Max(RamTester.Chunk, (long)m.ullAvailPhys - reserve);
        }

        public override void Rebuild()
        {
            long free = FreeForTest();
            // Keeps the user's choice across rebuilds, for example after a language change. On
            // first build it defaults to index 2, all free RAM. StartTest reads the options by
            // index, so their order must not change.
            int ai = controls.Amount.SelectedIndex < 0 ? 2 : controls.Amount.SelectedIndex;
            controls.Amount.Items.Clear();
            controls.Amount.Items.Add(Ui.L("Rápida · 2 GB", "Quick · 2 GB", "Rápido · 2 GB"));
            controls.Amount.Items.Add(Ui.L("La mitad de la RAM libre · ", "Half of free RAM · ", "Metade da RAM livre · ") + Ui.Size(free / 2));
            controls.Amount.Items.Add(Ui.L("Toda la RAM libre · ", "All free RAM · ", "Toda a RAM livre · ") + Ui.Size(free));
            controls.Amount.SelectedIndex = ai;
            // The pass count defaults to index 2, which is 4 passes in the list below.
            int pi = controls.Passes.SelectedIndex < 0 ? 2 : controls.Passes.SelectedIndex;
            controls.Passes.Items.Clear();
            foreach (int p in new[] { 1, 2, 4 })
                controls.Passes.Items.Add(p + (p == 1 ? Ui.L(" pasada", " pass", " passada") : Ui.L(" pasadas", " passes", " passadas")));
            controls.Passes.SelectedIndex = pi;
            controls.Start.Text = Ui.L("Iniciar prueba", "Start test", "Iniciar teste");
            controls.Stop.Text = Ui.L("Detener", "Stop", "Parar");
            map.Title = Ui.L("Mapa de memoria", "Memory map", "Mapa de memória");
            map.Subtitle = tester != null && tester.State.Length > 0
                ? Ui.L("Cada celda = 64 MB  ·  ", "Each cell = 64 MB  ·  ", "Cada célula = 64 MB  ·  ") + tester.State.Length + Ui.L(" celdas", " cells", " células")
                : Ui.L("Cada celda = 64 MB", "Each cell = 64 MB", "Cada célula = 64 MB");
            progress.Title = Ui.L("Progreso", "Progress", "Progresso");
            UpdateButtons();
            Relayout();
        }

        void UpdateButtons()
        {
            bool run = Busy;
            controls.Start.Enabled = !run; controls.Stop.Enabled = run; controls.Stop.Danger = run;
            controls.Amount.Enabled = controls.Passes.Enabled = !run;
        }

        /// <summary>
        /// Forces the quick 2 GB option but keeps the chosen pass count.
        /// </summary>
        public void StartQuick() { controls.Amount.SelectedIndex = 0; StartTest(); }

        void StartTest()
        {
            long free = FreeForTest();
            // Free memory is measured again here, so the size tested can differ from the size
            // shown in the drop-down label. Index 0 is capped at 2 GB or free memory, whichever is
            // smaller.
            long target = controls.Amount.SelectedIndex == 0 ? Math.Min((long)2 << 30, free)
                : controls.Amount.SelectedIndex == 1 ? free / 2 : free;
            tester = new RamTester();
            tester.Target = target;
            // Math.Max turns a missing selection (-1) into index 0, which is one pass.
            tester.Passes = new[] { 1, 2, 4 }[Math.Max(0, controls.Passes.SelectedIndex)];
            // Finished touches controls, so the handler is sent to the UI thread through
            // Main.RunOnUiThread.
            tester.Finished += delegate { Main.RunOnUiThread(Finished); };
            map.Tester = tester; progress.Tester = tester; progress.Last = null;
            tester.Start();
            timer.Start();
            // Rebuild comes after Start, so Busy is already true and the buttons switch to the
            // running state. The map subtitle can also show the cell count.
            Rebuild();
        }

        void Finished()
        {
            timer.Stop();
            RamTestResult r = new RamTestResult();
            r.Bytes = tester.State.Length * RamTester.Chunk;
            r.Passes = tester.Passes;
            r.Errors = tester.Errors;
            r.Seconds = tester.Clock.Elapsed.TotalSeconds;
            // Requiring Total > 0 means a run that stopped before sizing its work counts as not
            // completed.
            r.Completed = tester.Done >= tester.Total && tester.Total > 0;
            // For a stopped run, the zero-based current pass equals the number of passes fully
            // finished. For example, stopping during the third pass gives 2.
            r.PassesDone = r.Completed ? tester.Passes : tester.Pass;
            r.When = DateTime.Now;
            progress.Last = r;
            Main.RamResult = r;
            if (tester.Error != "")
                MessageBox.Show(Main, tester.Error, MainForm.AppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            Rebuild(); map.Invalidate(); progress.Invalidate();
        }

        public void StopTest() { if (tester != null) tester.Stop(); }

        public override void OnHidden() { }

        protected override int Arrange(int w, int y)
        {
            y = Row(y, w, controls);
            // Puts the controls on their own row, then the map and progress cards side by side in
            // a 1.55 to 1 ratio, or stacked.
            return RowOrStack(y, w, new Card[] { map, progress }, 1.55f, 1f);
        }
    }
}
