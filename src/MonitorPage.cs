using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MiveZa
{
    // One sensor: current value, peak and the last 90 seconds as a chart.
    internal class SensorCard : Card
    {
        public Sensor Sensor;

        protected override int BodyHeight(int w) { return Ui.ToPixels(210); }

        protected override void PaintBody(Graphics g, Rectangle b)
        {
            Sensor s = Sensor;
            if (s == null) return;
            Ui.Draw(g, float.IsNaN(s.Value) ? "—" : Ui.Num(s.Value) + " " + s.Unit, Ui.SemiboldFont(30), Ui.Text,
                new Rectangle(b.X, b.Y, b.Width / 2, Ui.ToPixels(40)));
            Ui.Draw(g, Ui.L("Máximo: ", "Peak: ", "Máximo: ") + Ui.Num(s.Max) + " " + s.Unit, Ui.RegularFont(14.5f), Ui.Muted,
                new Rectangle(b.X + b.Width / 2, b.Y, b.Width / 2, Ui.ToPixels(40)),
                TextFormatFlags.Right | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
            // Slots that hold no reading yet are gaps, so the line starts at the right edge.
            float[] vals = new float[s.Hist.Length];
            for (int i = 0; i < vals.Length; i++) vals[i] = i < vals.Length - s.Count ? float.NaN : s.Hist[i];
            Draw.Lines(g, new Rectangle(b.X, b.Y + Ui.ToPixels(50), b.Width, b.Height - Ui.ToPixels(50)), new List<float[]> { vals },
                new List<Color> { Ui.Kind(s.Kind)[3] }, 0, 100, 4, s.IsTemp ? "°" : "%");
        }
    }

    /// <summary>
    /// "Monitor": live sensor charts, redrawn every second while the page is shown.
    /// </summary>
    class MonitorPage : Page
    {
        TextCard waiting = new TextCard();
        List<SensorCard> cards = new List<SensorCard>();
        bool listening;

        public MonitorPage() { Add(waiting); waiting.Icon = "\uE9D9"; }

        public override string Glyph { get { return "\uE9D9"; } }
        public override string Caption { get { return Ui.L("Monitor en vivo", "Live monitor", "Monitor ao vivo"); } }

        public override void OnShown() { Rebuild(); }

        public override void Rebuild()
        {
            if (Main == null) return;
            if (!listening) { listening = true; Main.Sensors.Updated += delegate { if (Main.IsVisiblePage(this)) Rebuild(); }; }
            // A sensor that never gave a reading (no thermal zone, a disk without one) is left out.
            List<Sensor> shown = Main.Sensors.All.Where(s => !float.IsNaN(s.Max)).ToList();
            while (cards.Count < shown.Count) cards.Add(Add(new SensorCard()));
            for (int n = 0; n < cards.Count; n++)
            {
                cards[n].Visible = n < shown.Count;
                if (n >= shown.Count) continue;
                cards[n].Sensor = shown[n];
                cards[n].Title = shown[n].Name;
                cards[n].Icon = shown[n].IsTemp ? "\uE9CA" : "\uE9D9";
            }
            waiting.Visible = shown.Count == 0;
            waiting.Title = Ui.L("Esperando los sensores…", "Waiting for the sensors…", "Aguardando os sensores…");
            waiting.Paragraph = Ui.L("Las lecturas llegan una vez por segundo.", "Readings arrive once a second.", "As leituras chegam uma vez por segundo.");
            Relayout();
        }

        protected override int Arrange(int w, int y)
        {
            if (waiting.Visible) return Row(y, w, waiting);
            List<SensorCard> on = cards.Where(c => c.Visible).ToList();
            // Two charts per row; an odd last one takes the full width.
            for (int i = 0; i < on.Count; i += 2)
                y = i + 1 < on.Count ? RowOrStack(y, w, new Card[] { on[i], on[i + 1] }, new float[] { 1f, 1f }) : Row(y, w, on[i]);
            return y;
        }
    }
}
