/*
 * Describes a full-size keyboard as key definitions placed on a grid measured in key units. It
 * also turns low-level hook events into the same integer ids, so a press can be matched to its
 * drawn key. Ids are scan codes plus 0xE000 for extended keys, or synthetic values built from the
 * virtual-key code for Pause, NumLock and media keys. Build fixes positions, sizes and groups,
 * while IdFrom, LayoutLabel and ExtraName map ids to matches and display text.
 */
using System.Collections.Generic;

namespace MiveZa {
  class KeyboardResult {
    public int Tested, Total, MaxRollover, Extra;
    public List<string> Missing = new List<string>();
  }

  class KeyDef {
    public int Id;
    public float X, Y, W, H;
    public string Label, Glyph, Group;
    /// <summary>
    /// Each "opt" key gets its own group key, so enabling one optional key leaves the others faded;
    /// "nav", "num" and "media" keys share one key per group, so enabling any member enables the
    /// whole group.
    /// </summary>
    public string GroupKey { get { return Group == "opt" ? "opt:" + Id : Group; } }
  }

  static class KeyLayout {
    // Synthetic ids for keys mapped by their virtual-key code.
    public const int Pause = 0x20000, NumLock = 0x20001;
    /// <summary>
    /// Bit 16 keeps media ids above every scan-code id, including extended ones up to 0xE0FF, so
    /// the two ranges never collide.
    /// </summary>
    public static int Media(int vk) { return 0x10000 | vk; }

    public static List<KeyDef> Build() {
      var keys = new List<KeyDef>();
      string grp = null;
      // grp is read at each call, so a key joins whichever group is current when it is added;
      // setting Group on the returned key afterwards overrides it.
      System.Func<int, float, float, float, string, KeyDef> add = (id, x, y, w, label) => {
        var k = new KeyDef { Id = id, X = x, Y = y, W = w, H = 1, Label = label, Group = grp };
        keys.Add(k);
        return k;
      };

      // Row tops in key units; rows after the function row are one unit apart, so a key of height
      // 2 such as Enter spans two rows.
      float r0 = 0, r1 = 1.4f, r2 = 2.4f, r3 = 3.4f, r4 = 4.4f, r5 = 5.4f;

      add(0x01, 0, r0, 1, "Esc");
      float fx = 2f;
      for (int i = 0; i < 12; i++) {
        int id = i < 10 ? 0x3B + i : i == 10 ? 0x57 : 0x58;
        add(id, fx, r0, 1, "F" + (i + 1));
        // An extra half unit after F4 and F8 makes blocks of four: F5 starts at 6.5, F9 at 11, and
        // F12 ends at 15.
        fx += 1f + (i == 3 || i == 7 ? .5f : 0);
      }

      float cx = 15.25f;
      add(0xE037, cx, r0, 1, "PrtSc").Group = "opt";
      add(0x46, cx + 1, r0, 1, "ScrLk").Group = "opt";
      add(Pause, cx + 2, r0, 1, "Pause").Group = "opt";

      add(0x29, 0, r1, 1, null);
      for (int i = 0; i < 12; i++) add(0x02 + i, 1 + i, r1, 1, null);
      add(0x0E, 13, r1, 2, "⟵");
      grp = "nav";
      add(0xE052, cx, r1, 1, "Ins");
      add(0xE047, cx + 1, r1, 1, "Home");
      add(0xE049, cx + 2, r1, 1, "PgUp");
      grp = null;

      add(0x0F, 0, r2, 1.5f, "Tab ⇥");
      for (int i = 0; i < 12; i++) add(0x10 + i, 1.5f + i, r2, 1, null);
      add(0x1C, 13.75f, r2, 1.25f, "Enter ↵").H = 2;
      add(0xE053, cx, r2, 1, "Del");
      grp = "nav";
      add(0xE04F, cx + 1, r2, 1, "End");
      add(0xE051, cx + 2, r2, 1, "PgDn");
      grp = null;

      add(0x3A, 0, r3, 1.75f, "Caps");
      for (int i = 0; i < 11; i++) add(0x1E + i, 1.75f + i, r3, 1, null);
      add(0x2B, 12.75f, r3, 1, null);

      add(0x2A, 0, r4, 1.25f, "Shift ⇧");
      add(0x56, 1.25f, r4, 1, null).Group = "opt";
      for (int i = 0; i < 10; i++) add(0x2C + i, 2.25f + i, r4, 1, null);
      add(0x36, 12.25f, r4, 2.75f, "Shift ⇧");
      add(0xE048, cx + 1, r4, 1, "↑");

      add(0x1D, 0, r5, 1.25f, "Ctrl");
      add(0xE05B, 1.25f, r5, 1.25f, "Win");
      add(0x38, 2.5f, r5, 1.25f, "Alt");
      add(0x39, 3.75f, r5, 6.25f, "");
      add(0xE038, 10f, r5, 1.25f, "AltGr");
      add(0xE05C, 11.25f, r5, 1.25f, "Win").Group = "opt";
      add(0xE05D, 12.5f, r5, 1.25f, "☰").Group = "opt";
      add(0xE01D, 13.75f, r5, 1.25f, "Ctrl");
      add(0xE04B, cx, r5, 1, "←");
      add(0xE050, cx + 1, r5, 1, "↓");
      add(0xE04D, cx + 2, r5, 1, "→");

      // Numpad.
      float nx = 18.5f;
      // The numpad runs from 18.5 to 22.5, which is the total layout width KeyboardView scales to
      // fit.
      grp = "num";
      add(NumLock, nx, r1, 1, "Num");
      add(0xE035, nx + 1, r1, 1, "/");
      add(0x37, nx + 2, r1, 1, "*");
      add(0x4A, nx + 3, r1, 1, "−");
      add(0x47, nx, r2, 1, "7");
      add(0x48, nx + 1, r2, 1, "8");
      add(0x49, nx + 2, r2, 1, "9");
      add(0x4E, nx + 3, r2, 1, "+").H = 2;
      add(0x4B, nx, r3, 1, "4");
      add(0x4C, nx + 1, r3, 1, "5");
      add(0x4D, nx + 2, r3, 1, "6");
      add(0x4F, nx, r4, 1, "1");
      add(0x50, nx + 1, r4, 1, "2");
      add(0x51, nx + 2, r4, 1, "3");
      add(0xE01C, nx + 3, r4, 1, "↵").H = 2;
      add(0x52, nx, r5, 2, "0");
      add(0x53, nx + 2, r5, 1, ".");
      grp = "media";
      int[] med = { 0xAD, 0xAE, 0xAF, 0xB1, 0xB3, 0xB0 };
      string[] gly = { "\uE74F", "\uE993", "\uE995", "\uE892", "\uE768", "\uE893" };
      for (int i = 0; i < med.Length; i++)
        add(Media(med[i]), nx + i * .6666667f, r0, .6666667f, null).Glyph = gly[i];

      return keys;
    }

    /// <summary>
    /// Bit 0 of flags marks an extended key and adds 0xE000, so right Ctrl (scan 0x1D) becomes
    /// 0xE01D while left Ctrl stays 0x1D, as in Build; a key reporting scan code 0 falls back to a
    /// media-style id from its virtual key.
    /// </summary>
    public static int IdFrom(Native.KBDLLHOOKSTRUCT s) {
      uint vk = s.vkCode;
      if (vk == 0x13) return Pause;
      if (vk == 0x90) return NumLock;
      if (vk >= 0xA6 && vk <= 0xB7) return Media((int)vk);
      uint scan = s.scanCode & 0xFF;
      if (scan == 0) return Media((int)vk);
      return (int)scan | ((s.flags & 1) != 0 ? 0xE000 : 0);
    }

    /// <summary>
    /// Ids above 0xFF get "?", which keys drawn from Build never reach because each unlabelled key
    /// there has a smaller id. Bit 31 is masked off the character result, and a zero result gives
    /// "·".
    /// </summary>
    public static string LayoutLabel(int id) {
      if (id > 0xFF) return "?";
      uint ch = Native.MapVirtualKey(Native.MapVirtualKey((uint)id, 3u), 2u) & 0x7FFFFFFF;
      return ch == 0 ? "·" : char.ToUpper((char)ch).ToString();
    }

    /// <summary>
    /// The switch covers exactly the twelve codes from 0xA6 to 0xB7 that Build does not draw; F13
    /// to F24 are named from the virtual key, 0x7C minus 0x6F giving 13.
    /// </summary>
    public static string ExtraName(int id, uint vk) {
      if ((id & 0x10000) != 0) {
        switch (id & 0xFF) {
          case 0xA6: return Ui.L("Atrás", "Back", "Voltar");
          case 0xA7: return Ui.L("Adelante", "Forward", "Avançar");
          case 0xA8: return Ui.L("Actualizar", "Refresh", "Atualizar");
          case 0xA9: return Ui.L("Detener", "Stop", "Parar");
          case 0xAA: return Ui.L("Buscar", "Search", "Pesquisar");
          case 0xAB: return Ui.L("Favoritos", "Favorites", "Favoritos");
          case 0xAC: return Ui.L("Navegador", "Browser", "Navegador");
          case 0xB2: return Ui.L("Detener música", "Media stop", "Parar mídia");
          case 0xB4: return Ui.L("Correo", "Mail", "E-mail");
          case 0xB5: return Ui.L("Reproductor", "Media player", "Player");
          case 0xB6: return Ui.L("Mi PC", "My PC", "Meu PC");
          case 0xB7: return Ui.L("Calculadora", "Calculator", "Calculadora");
          default: return "VK 0x" + (id & 0xFF).ToString("X2");
        }
      }
      if (vk >= 0x7C && vk <= 0x87) return "F" + (vk - 0x6F);
      var sb = new System.Text.StringBuilder(64);
      // The scan code goes in bits 16 to 23 and the extended flag in bit 24, so id 0xE01D gives
      // 0x011D0000.
      int lParam = (id & 0xFF) << 16 | ((id & 0xE000) != 0 ? 1 << 24 : 0);
      return Native.GetKeyNameText(lParam, sb, sb.Capacity) > 0 ? sb.ToString() : "scan 0x" + (id & 0xFF).ToString("X2");
    }
  }
}
