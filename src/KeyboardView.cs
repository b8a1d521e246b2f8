/*
 * Draws the keyboard test screen as three cards: the key grid with its legend and extra-key pills,
 * a log of lines, and a stats panel with a progress bar and two buttons. KeyboardView keeps test
 * state in id sets (Down, Tested, Ignored), in active group keys and in found extra keys. Faded
 * and Counts derive each key's status from that state. A click that hits a key updates Active or
 * Ignored where allowed and raises Changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MiveZa {
  class KeyboardView : Card {
    const float Units = 22.5f;
    public List<KeyDef> Keys = KeyLayout.Build();
    public HashSet<int> Down = new HashSet<int>(), Tested = new HashSet<int>(), Ignored = new HashSet<int>();
    public HashSet<string> Active = new HashSet<string>();
    public List<KeyValuePair<int, string>> Extras = new List<KeyValuePair<int, string>>();
    public event Action Changed;

    /// <summary>
    /// A unit is capped at ToPixels(52) and otherwise sized so the 22.5-unit-wide layout fits the width.
    /// </summary>
    int Unit(int w) { return (int)Math.Min(Ui.ToPixels(52), w / Units); }
    int ExtraH { get { return Extras.Count > 0 ? Ui.ToPixels(64) : 0; } }
    // Keys of an optional group the user has not activated are drawn faded and are not counted.
    public bool Faded(KeyDef k) { return k.Group != null && !Active.Contains(k.GroupKey) && !Tested.Contains(k.Id); }
    /// <summary>
    /// A key counts toward the total unless it is faded or ignored; since a tested key is never
    /// faded, pressing an optional key both reveals and counts it.
    /// </summary>
    public bool Counts(KeyDef k) { return !Faded(k) && !Ignored.Contains(k.Id); }

    /// <summary>
    /// 6.4 units covers the rows from 0 down to the last row's top at 5.4, plus one key height.
    /// PaintBody repeats the 6.4 and ToPixels(14) offsets to place the extras and the legend, so
    /// both places must change together.
    /// </summary>
    protected override int BodyHeight(int w) { return (int)(Unit(w) * 6.4f) + Ui.ToPixels(14) + ExtraH + Ui.ToPixels(26); }

    RectangleF Rect(KeyDef k, Rectangle b) {
      int u = Unit(b.Width);
      // Centres the 22.5-unit layout horizontally. The gap is 8% of a unit but at least 2 pixels
      // and is cut from the right and bottom, so with u = 40 a one-unit key is 36.8 by 36.8.
      float x0 = b.X + (b.Width - u * Units) / 2;
      float gap = Math.Max(2, u * 0.08f);
      return new RectangleF(x0 + k.X * u, b.Y + k.Y * u, k.W * u - gap, k.H * u - gap);
    }

    protected override void PaintBody(Graphics g, Rectangle b) {
      foreach (var k in Keys) {
        var r = Rect(k, b);
        var rr = Rectangle.Round(r);
        bool down = Down.Contains(k.Id), ok = Tested.Contains(k.Id), off = Ignored.Contains(k.Id), faded = Faded(k);
        Color ink;
        // The faded style is checked first, so a key in Down that is still faded is drawn faded,
        // with a dashed outline on the background colour.
        if (faded) {
          g.SmoothingMode = SmoothingMode.AntiAlias;
          using (var path = Ui.Round(new RectangleF(rr.X + .5f, rr.Y + .5f, rr.Width - 1, rr.Height - 1), Ui.ToPixels(6)))
          using (var p = new Pen(Ui.Faint, Math.Max(1, Ui.Scale))) { p.DashStyle = DashStyle.Dash; using (var f = new SolidBrush(Ui.Bg)) g.FillPath(f, path); g.DrawPath(p, path); }
          g.SmoothingMode = SmoothingMode.None;
          ink = Ui.Faint;
        } else {
          // Pressed wins over tested and tested over ignored; only a key that is neither gets the
          // darker bottom line below.
          var fill = down ? Ui.Accent : ok ? Ui.Green : off ? Ui.Bg : Color.White;
          var edge = down ? Ui.AccentDark : ok ? Color.FromArgb(5, 150, 105) : Ui.Border;
          ink = down || ok ? Color.White : off ? Ui.Border : Ui.Text;
          Ui.FillRound(g, rr, Ui.ToPixels(6), fill, edge);
          if (!down && !ok && !off) using (var toneEdge = new Pen(Ui.Border, Ui.ToPixels(2))) g.DrawLine(toneEdge, rr.X + Ui.ToPixels(4), rr.Bottom - 1, rr.Right - Ui.ToPixels(4), rr.Bottom - 1);
        }
        if (k.Glyph != null) {
          Ui.Glyph(g, k.Glyph, 13, ink, rr);
        } else {
          var label = k.Label ?? KeyLayout.LayoutLabel(k.Id);
          // Labels over four characters get 11.5, three or four characters get 12.5, and shorter
          // ones 15: "Enter ↵" gets 11.5, "Esc" 12.5, "F1" 15.
          float f = label.Length > 4 ? 11.5f : label.Length > 2 ? 12.5f : 15;
          // Font shrinks in proportion once a key is shorter than ToPixels(48), and is never enlarged.
          Ui.Draw(g, label, Ui.RegularFont(f * Math.Min(1, r.Height / Ui.ToPixels(48))), ink, rr, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
        }
      }

      // Starts below the grid at the same offset BodyHeight uses; the extras heading sits here,
      // with its pills ToPixels(26) below it.
      int y = b.Y + (int)(Unit(b.Width) * 6.4f) + Ui.ToPixels(14);
      if (Extras.Count > 0) {
        Ui.Draw(g, Ui.L("Otras teclas detectadas", "Other keys detected", "Outras teclas detectadas"), Ui.RegularFont(13.5f), Ui.Muted,
          new Rectangle(b.X, y, b.Width, Ui.ToPixels(22)), TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
        int x = b.X;
        // Pills go left to right on one line. The first pill that would pass the right edge stops
        // the loop, so it and every later extra are left undrawn; a held extra uses the accent
        // colour.
        foreach (var e in Extras) {
          bool down = Down.Contains(e.Key);
          int w = Ui.TextW(e.Value, Ui.SemiboldFont(12.5f)) + Ui.ToPixels(18);
          if (x + w > b.Right) break;
          x += Ui.Pill(g, e.Value, x, y + Ui.ToPixels(26), Color.White, down ? Ui.Accent : Ui.Green) + Ui.ToPixels(8);
        }
        y += ExtraH;
      }
      int lx = b.X;
      // Each Legend call returns its width and moves the next entry right; all four entries stay
      // on one line.
      lx += Legend(g, lx, y, Ui.Green, Color.FromArgb(5, 150, 105), false, Ui.L("Funciona", "Works", "Funciona"));
      lx += Legend(g, lx, y, Ui.Accent, Ui.AccentDark, false, Ui.L("Presionada", "Pressed", "Pressionada"));
      lx += Legend(g, lx, y, Color.White, Ui.Border, false, Ui.L("Falta probar", "Not tested yet", "Falta testar"));
      Legend(g, lx, y, Ui.Bg, Ui.Faint, true, Ui.L("Opcional: se suma si tu teclado la tiene", "Optional: counted if your keyboard has it", "Opcional: conta se o seu teclado tiver"));
    }

    static int Legend(Graphics g, int x, int y, Color fill, Color border, bool dashed, string text) {
      var r = new Rectangle(x, y + Ui.ToPixels(5), Ui.ToPixels(16), Ui.ToPixels(16));
      // The dashed square mirrors how faded keys are drawn.
      if (dashed)
        using (var p = new Pen(border)) { p.DashStyle = DashStyle.Dash; using (var b = new SolidBrush(fill)) g.FillRectangle(b, r); g.DrawRectangle(p, r); }
      else
        Ui.FillRound(g, r, Ui.ToPixels(4), fill, border);
      int tw = Ui.TextW(text, Ui.RegularFont(13.5f));
      Ui.Draw(g, text, Ui.RegularFont(13.5f), Ui.Muted,
        new Rectangle(x + Ui.ToPixels(22), y, tw + Ui.ToPixels(4), Ui.ToPixels(26)), TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
      // Width used includes the swatch, the text and a trailing ToPixels(22) gap before the next entry.
      return Ui.ToPixels(22) + tw + Ui.ToPixels(22);
    }

    /// <summary>
    /// Only the first key whose rectangle holds the point is used. A faded key activates its group
    /// key, which for an "opt" key is that key alone and for other groups the whole group.
    /// Otherwise the click toggles Ignored, except that a tested key is never added to it. Changed
    /// is raised after any hit, even one that changed no set.
    /// </summary>
    protected override void OnMouseClick(MouseEventArgs e) {
      foreach (var k in Keys) {
        if (Rect(k, Body).Contains(e.Location)) {
          if (Faded(k)) Active.Add(k.GroupKey);
          else if (Ignored.Contains(k.Id)) Ignored.Remove(k.Id);
          else if (!Tested.Contains(k.Id)) Ignored.Add(k.Id);
          Invalidate();
          if (Changed != null) Changed();
          break;
        }
      }
      base.OnMouseClick(e);
    }
  }

  /// <summary>
  /// Shows at most eight rows of Lines, matching its eight-row BodyHeight; Lines[0] is drawn
  /// semibold in the text colour and the rest muted, and an empty list shows a prompt instead.
  /// </summary>
  class KeyLog : Card {
    public List<string> Lines = new List<string>();
    protected override int BodyHeight(int w) { return Ui.ToPixels(28) * 8; }
    protected override void PaintBody(Graphics g, Rectangle b) {
      int y = b.Y;
      if (Lines.Count == 0) Ui.Draw(g, Ui.L("Presiona cualquier tecla…", "Press any key…", "Pressione qualquer tecla…"), Ui.RegularFont(15), Ui.Faint,
        new Rectangle(b.X, y, b.Width, Ui.ToPixels(28)), TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
      for (int i = 0; i < Lines.Count && i < 8; i++) {
        Ui.Draw(g, Lines[i], i == 0 ? Ui.SemiboldFont(14.5f) : Ui.RegularFont(14.5f), i == 0 ? Ui.Text : Ui.Muted,
          new Rectangle(b.X, y, b.Width, Ui.ToPixels(28)), TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
        y += Ui.ToPixels(28);
      }
    }
  }

  class KeyStats : Card {
    public int Tested, Total, Now, Max, Extra;
    public RoundButton Reset = new RoundButton(), Full = new RoundButton();
    public KeyStats() { Controls.Add(Reset); Controls.Add(Full); }
    protected override int BodyHeight(int w) { return Ui.ToPixels(28) * 8; }
    protected override void OnResize(EventArgs e) {
      base.OnResize(e);
      // The two buttons split the width inside Pad with a ToPixels(10) gap and sit ToPixels(22)
      // above the bottom; with Width 400, Pad 20 and a 10-pixel gap, each is (400 - 40 - 10) / 2 =
      // 175 wide.
      int bw = (Width - Pad * 2 - Ui.ToPixels(10)) / 2;
      Reset.SetBounds(Pad, Height - Ui.ToPixels(22) - Ui.ToPixels(44), bw, Ui.ToPixels(44));
      Full.SetBounds(Pad + bw + Ui.ToPixels(10), Height - Ui.ToPixels(22) - Ui.ToPixels(44), bw, Ui.ToPixels(44));
    }
    protected override void PaintBody(Graphics g, Rectangle b) {
      // Green only when Tested reaches Total and Total is above zero, so 0 / 0 stays in the accent
      // colour.
      Ui.Draw(g, Tested + " / " + Total, Ui.SemiboldFont(36), Tested >= Total && Total > 0 ? Ui.Green : Ui.Accent, new Rectangle(b.X, b.Y, b.Width, Ui.ToPixels(50)), TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
      string sub = Ui.L("teclas probadas", "keys tested", "teclas testadas") + (Extra > 0 ? "  ·  +" + Extra + Ui.L(" extra", " extra", " extra") : "");
      Ui.Draw(g, sub, Ui.RegularFont(15), Ui.Muted, new Rectangle(b.X, b.Y + Ui.ToPixels(50), b.Width, Ui.ToPixels(24)), TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
      var bar = new Rectangle(b.X, b.Y + Ui.ToPixels(86), b.Width, Ui.ToPixels(10));
      Ui.FillRound(g, bar, Ui.ToPixels(5), Ui.Empty, Color.Empty);
      // Integer math truncates: 45 of 104 on a 300-wide bar fills 300 * 45 / 104 = 129. The fill
      // is at least bar.Height wide so the rounded ends fit, and Tested is capped at Total so the
      // fill never overruns the bar.
      if (Total > 0 && Tested > 0)
        Ui.FillRound(g, new Rectangle(bar.X, bar.Y, Math.Max(bar.Height, bar.Width * Math.Min(Tested, Total) / Total), bar.Height), Ui.ToPixels(5), Tested >= Total ? Ui.Green : Ui.Accent, Color.Empty);
      int y = b.Y + Ui.ToPixels(110);
      using (var pen = new Pen(Ui.Border)) {
        // Label and value share one rectangle, with the value right-aligned.
        Ui.Draw(g, Ui.L("Presionadas ahora", "Held now", "Pressionadas agora"), Ui.RegularFont(15), Ui.Muted, new Rectangle(b.X, y, b.Width, Ui.ToPixels(34)), TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
        Ui.Draw(g, Now.ToString(), Ui.SemiboldFont(15), Ui.Text, new Rectangle(b.X, y, b.Width, Ui.ToPixels(34)), TextFormatFlags.VerticalCenter | TextFormatFlags.Right | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
        g.DrawLine(pen, b.X, y + Ui.ToPixels(34), b.Right, y + Ui.ToPixels(34));
        // The second row starts ToPixels(35) down, just past the separator drawn at ToPixels(34).
        y += Ui.ToPixels(35);
        Ui.Draw(g, Ui.L("Máximo a la vez", "Max at once", "Máximo de uma vez"), Ui.RegularFont(15), Ui.Muted, new Rectangle(b.X, y, b.Width, Ui.ToPixels(34)), TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
        Ui.Draw(g, Max.ToString(), Ui.SemiboldFont(15), Ui.Text, new Rectangle(b.X, y, b.Width, Ui.ToPixels(34)), TextFormatFlags.VerticalCenter | TextFormatFlags.Right | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
      }
    }
  }
}
