/*
 * Shows battery health as one of three layouts, chosen from Main.Battery: a loading card, a
 * no-battery card, or gauge, details and chart cards. Rebuild sets every card's visibility and
 * content and then calls Relayout. Arrange then places only the visible cards. Rebuild runs when
 * the page is shown and again every three seconds while it stays visible, after the timer re-reads
 * the charge or discharge rate. BatteryChart plots full-charge and design capacity from the stored
 * history as percentages of the highest value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MiveZa {
  // salud de la batería: capacidad real vs. de diseño a lo largo del tiempo.
  class BatteryChart : Card {
    public BatteryInfo Bat;
    protected override int BodyHeight(int w) { return Ui.ToPixels(250); }
    protected override void PaintBody(Graphics g, Rectangle b) {
      // Nothing is drawn without data, though Rebuild already hides the chart unless History has
      // more than one entry.
      if (Bat == null || Bat.History.Count == 0) return;
      var h = Bat.History;
      // Both series are scaled against one shared maximum so they sit on one axis: a design of
      // 50000 and a best full charge of 48000 give max 50000, and those points become 100 and 96.
      long max = Math.Max(h.Max(x => x.Design), h.Max(x => x.Full));      // el 100 % es la más alta
      var full = h.Select(x => x.Full * 100f / max).ToArray();
      // The lower axis bound below rounds the smallest percentage down to a multiple of ten and
      // drops ten more, never below zero: a lowest value of 73.4 gives 60.
      var design = h.Select(x => x.Design * 100f / max).ToArray();
      // la escala arranca donde el mejor dato se queda corto, no en cero: la diferencia es lo que importa
      float min = Math.Max(0, (float)Math.Floor(Math.Min(full.Min(), design.Min()) / 10) * 10 - 10);

      int y = b.Y, x0 = b.X;
      // Legend returns the width it used, so the second entry starts after the first plus a
      // 20-pixel scaled gap.
      x0 += Legend(g, x0, y, Ui.Accent, Ui.L("Capacidad real", "Actual capacity", "Capacidade real"));
      Legend(g, x0 + Ui.ToPixels(20), y, Ui.Faint, Ui.L("Capacidad de diseño", "Design capacity", "Capacidade de projeto"));

      // The plot starts 32 scaled pixels down, below the legend row, and is 58 shorter than the
      // body, which leaves 26 underneath for the 22-pixel date labels.
      Rectangle r = new Rectangle(b.X, b.Y + Ui.ToPixels(32), b.Width, b.Height - Ui.ToPixels(58));
      Draw.Lines(g, r, new List<float[]> { design, full },
        new List<Color> { Ui.Faint, Ui.Accent }, min, 100f, 4, "%");
      // Only the first and last history dates are labelled: one 44 pixels in from the left edge,
      // the other right-aligned.
      Ui.Draw(g, h[0].Date.ToString("d", Ui.Culture), Ui.RegularFont(12.5f), Ui.Faint,
        new Rectangle(r.X + Ui.ToPixels(44), r.Bottom, Ui.ToPixels(140), Ui.ToPixels(22)),
        TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
      Ui.Draw(g, h[h.Count - 1].Date.ToString("d", Ui.Culture), Ui.RegularFont(12.5f), Ui.Faint,
        new Rectangle(r.Right - Ui.ToPixels(140), r.Bottom, Ui.ToPixels(140), Ui.ToPixels(22)),
        TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.Right | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
    }
    /// <summary>
    /// Draws a colour bar and its label, then returns the horizontal space used: 20 scaled pixels
    /// for bar and gap plus the text width.
    /// </summary>
    static int Legend(Graphics g, int x, int y, Color c, string t) {
      using (SolidBrush br = new SolidBrush(c)) g.FillRectangle(br, x, y + Ui.ToPixels(9), Ui.ToPixels(14), Ui.ToPixels(4));
      int w = Ui.TextW(t, Ui.RegularFont(14));
      Ui.Draw(g, t, Ui.RegularFont(14), Ui.Muted, new Rectangle(x + Ui.ToPixels(20), y, w + Ui.ToPixels(4), Ui.ToPixels(22)),
        TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
      return Ui.ToPixels(20) + w;
    }
  }

  class BatteryPage : Page {
    readonly TextCard loading = Loading.Card(), none = new TextCard();
    readonly BatteryGauge gauge = new BatteryGauge();
    readonly KvCard details = new KvCard();
    readonly BatteryChart chart = new BatteryChart();
    readonly Timer timer = new Timer();
    int rate;                                              // mW: + carga, − descarga

    public BatteryPage() {
      foreach (Card c in new Card[] { loading, none, gauge, details, chart }) Add(c);
      gauge.Icon = "\uEBB5"; details.Icon = "\uE946"; chart.Icon = "\uE9D2"; none.Icon = "\uEBB5";
      timer.Interval = 3000;
      // Each tick re-reads only the rate; the rest comes again from Main.Battery and PowerStatus
      // inside Rebuild.
      timer.Tick += delegate {
        rate = HwInfo.BatteryRate();
        Rebuild();
      };
    }
    public override string Glyph { get { return "\uEBB5"; } }
    public override string Caption { get { return Ui.L("Batería", "Battery", "Bateria"); } }

    public override void OnShown() {
      // The rate is read before the first Rebuild, so the rate row does not wait for the first
      // tick.
      rate = HwInfo.BatteryRate();
      Rebuild();
      timer.Start();
    }
    public override void OnHidden() { timer.Stop(); }

    public override void Rebuild() {
      // A null battery, including when Main is not set, is the loading state; Present false is the
      // no-battery state; only when both checks pass do the gauge and details show.
      BatteryInfo bat = Main == null ? null : Main.Battery;
      loading.Visible = bat == null;
      none.Visible = bat != null && !bat.Present;
      bool ok = bat != null && bat.Present;
      gauge.Visible = details.Visible = ok;
      // Requiring two history entries also guarantees PaintBody a first and last date to label.
      chart.Visible = ok && bat.History.Count > 1;

      if (bat == null) {
        loading.Title = Ui.L("Leyendo la batería…", "Reading the battery…", "Lendo a bateria…");
        loading.Paragraph = Ui.L("Windows está generando el informe de batería.",
                             "Windows is generating the battery report.", "O Windows está gerando o relatório da bateria.");
        // Each early return still calls Relayout so Arrange sees the new visibility.
        Relayout(); return;
      }

      none.Title = Ui.L("Este equipo no tiene batería", "This PC has no battery", "Este computador não tem bateria");
      none.Paragraph = Ui.L("Es normal en PCs de escritorio. Si es un notebook, la batería puede estar desconectada o dañada.",
                        "That's normal on desktop PCs. On a laptop, the battery may be disconnected or damaged.",
                        "É normal em PCs de mesa. Se for um notebook, a bateria pode estar desconectada ou danificada.");
      if (!ok) { Relayout(); return; }

      gauge.Title = Ui.L("Salud de la batería", "Battery health", "Saúde da bateria");
      gauge.Bat = bat;
      chart.Title = Ui.L("Capacidad en el tiempo", "Capacity over time", "Capacidade ao longo do tempo");
      chart.Subtitle = Ui.L("Historial que guarda Windows", "History kept by Windows", "Histórico salvo pelo Windows");
      chart.Bat = bat;

      PowerStatus ps = SystemInformation.PowerStatus;
      details.Title = Ui.L("Detalles", "Details", "Detalhes");
      // Rows are cleared and rebuilt on every call, so repeated ticks do not pile them up.
      details.Rows.Clear();
      // Maker and Chemistry rows appear only when non-empty, so Chem never gets an empty code.
      if (bat.Maker != "") details.Rows.Add(new Kv(Ui.L("Fabricante", "Manufacturer", "Fabricante"), bat.Maker));
      if (bat.Chemistry != "") details.Rows.Add(new Kv(Ui.L("Química", "Chemistry", "Química"), Chem(bat.Chemistry)));
      details.Rows.Add(new Kv(Ui.L("Capacidad de diseño", "Design capacity", "Capacidade de projeto"),
        bat.Design > 0 ? Ui.Num(bat.Design, 0) + " mWh" : "—"));
      details.Rows.Add(new Kv(Ui.L("Capacidad real (carga completa)", "Full charge capacity", "Capacidade real (carga completa)"),
        bat.Full > 0 ? Ui.Num(bat.Full, 0) + " mWh" : "—", Ui.Accent));
      // A negative health leaves out the wear row. Otherwise wear is 100 minus health, floored at
      // zero, and coloured by health: 85.3 gives 14.7 % in green, 70 gives 30 % in amber, and
      // below 60 it is red.
      double health = Eval.BatteryHealth(bat);
      if (health >= 0)
        details.Rows.Add(new Kv(Ui.L("Desgaste", "Wear", "Desgaste"),
          Ui.Num(Math.Max(0, 100 - health), 1) + " %", health >= 80 ? Ui.Green : health >= 60 ? Ui.Amber : Ui.Red));
      details.Rows.Add(new Kv(Ui.L("Ciclos de carga", "Charge cycles", "Ciclos de carga"),
        bat.Cycles > 0 ? Ui.Num(bat.Cycles, 0) : Ui.L("No informado", "Not reported", "Não informado")));
      // BatteryLifePercent is a 0–1 fraction, so 0.876 becomes 88.
      int pct = (int)Math.Round(ps.BatteryLifePercent * 100);
      // Charging counts only on mains with the charging flag set; on mains without it the text
      // reads plugged in.
      string src = ps.PowerLineStatus == PowerLineStatus.Online
        ? ((ps.BatteryChargeStatus & BatteryChargeStatus.Charging) != 0
            ? Ui.L("cargando", "charging", "carregando") : Ui.L("enchufado", "plugged in", "na tomada"))
        : Ui.L("usando batería", "on battery", "na bateria");
      details.Rows.Add(new Kv(Ui.L("Carga actual", "Current charge", "Carga atual"), pct + " %  ·  " + src));
      // The sign of rate picks the label, and its magnitude goes from mW to W: -12500 shows Power
      // draw now 12.5 W, while zero adds no row.
      if (rate != 0)
        details.Rows.Add(new Kv(rate < 0 ? Ui.L("Consumo ahora", "Power draw now", "Consumo agora")
                                         : Ui.L("Carga a", "Charging at", "Carregando a"),
          Ui.Num(Math.Abs(rate) / 1000.0, 1) + " W"));
      // Time left appears only off mains and only when the reported seconds are positive.
      if (ps.PowerLineStatus != PowerLineStatus.Online && ps.BatteryLifeRemaining > 0)
        details.Rows.Add(new Kv(Ui.L("Tiempo restante", "Time left", "Tempo restante"),
          Ui.Time(ps.BatteryLifeRemaining)));
      if (bat.RuntimeSec > 0)
        details.Rows.Add(new Kv(Ui.L("Autonomía con carga completa", "Runtime on a full charge", "Autonomia com carga completa"),
          Ui.Time(bat.RuntimeSec)));
      details.Note = Ui.L("La autonomía la estima Windows según el uso reciente; con brillo alto o juegos dura menos.",
        "Windows estimates runtime from recent use; high brightness or gaming shortens it.",
        "A autonomia é estimada pelo Windows conforme o uso recente; com brilho alto ou jogos dura menos.");
      Relayout();
    }

    /// <summary>
    /// Maps chemistry codes to readable names regardless of case; an unknown code is returned as
    /// given.
    /// </summary>
    static String Chem(String c) {
      switch (c.ToUpperInvariant()) {
        case "LION": case "LI-I": return Ui.L("Ion de litio", "Lithium-ion", "Íon de lítio");
        case "LIP": case "LIPO": return Ui.L("Polímero de litio", "Lithium polymer", "Polímero de lítio");
        case "NIMH": return "NiMH";
        default: return c;
      }
    }

    /// <summary>
    /// Loading or no-battery fills the page as a single row. Otherwise gauge and details go to
    /// RowOrStack with .9 and 1.1, and the chart follows only when visible; the result is the y
    /// after the last row.
    /// </summary>
    protected override int Arrange(int w, int y) {
      if (loading.Visible) return Row(y, w, loading);
      if (none.Visible) return Row(y, w, none);
      y = RowOrStack(y, w, new Card[] { gauge, details }, .9f, 1.1f);
      if (chart.Visible) y = Row(y, w, chart);
      return y;
    }
  }
}
