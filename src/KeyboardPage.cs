using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MiveZa {
    // Keyboard page: a full QWERTY the person presses to see which keys Windows receives.
    // Pressed keys turn green, count toward the figure and are appended to the log.
    class KeyboardPage : Page {
        static readonly string[] Zones = { "num", "nav", "media" };

        KeyboardView kb = new KeyboardView();
        KeyLog log = new KeyLog();
        KeyStats stats = new KeyStats();
        TextCard help = new TextCard();

        IntPtr hook = IntPtr.Zero;
        /// <summary>
        /// Kept in a field so the delegate handed to SetWindowsHookEx stays alive; a delegate that
        /// existed only as a call argument could be collected while Windows still calls it.
        /// </summary>
        Native.HookProc proc;
        int maxDown;

        public KeyboardPage() {
            Add(help); Add(kb); Add(stats); Add(log);
            kb.Icon = "\uE765"; log.Icon = "\uE946"; stats.Icon = "\uE73E"; help.Icon = "\uE765";
            proc = HookCallback;
            kb.Changed += delegate { UpdateStats(); };
            stats.Reset.Click += delegate {
                kb.Tested.Clear(); kb.Down.Clear(); kb.Ignored.Clear(); kb.Active.Clear();
                kb.Extras.Clear(); log.Lines.Clear(); maxDown = 0;
                Rebuild(); kb.Invalidate(); log.Invalidate();
            };
            // Turns every zone on at once, or back off.
            stats.Full.Click += delegate {
                // The zones are on only when all three are; any zone still off makes the click
                // turn every zone on.
                bool full = Array.TrueForAll(Zones, n => kb.Active.Contains(n));
                foreach (string z in Zones) {
                    if (!full) { kb.Active.Add(z); continue; }
                    // A zone with keys already pressed in it stays on.
                    if (!kb.Keys.Exists(k => k.Group == z && kb.Tested.Contains(k.Id))) kb.Active.Remove(z);
                }
                Rebuild(); kb.Invalidate();
            };
        }

        public override string Glyph { get { return "\uE765"; } }
        public override string Caption { get { return Ui.L("Test de teclado", "Keyboard test", "Teste de teclado"); } }

        // Listens to every key at keyboard level: keys reserved by the shell or the driver
        // never reach the window as messages.
        public override void OnShown() {
            // Installing twice would leave the first hook with no handle to release it.
            if (hook != IntPtr.Zero) return;
            hook = Native.SetWindowsHookEx(Native.WH_KEYBOARD_LL, proc, Native.GetModuleHandle(null), 0);
        }

        public override void OnHidden() {
            // While listening, keys don't act in Windows: that's what lets you press Win,
            // Alt+Tab or Alt+F4 and see them arrive instead of triggering them. They're
            // released as soon as you leave the page.
            if (hook != IntPtr.Zero) { Native.UnhookWindowsHookEx(hook); hook = IntPtr.Zero; }
            // Key-ups that happen after the hook is gone are never seen, so any key still held
            // would otherwise stay marked as down.
            kb.Down.Clear();
        }

        IntPtr HookCallback(int code, IntPtr w, IntPtr l) {
            // Only counts while the inspector is the foreground window; everywhere else
            // the keyboard goes back to normal.
            if (code >= 0 && Main != null && Native.GetForegroundWindow() == Main.Handle) {
                Native.KBDLLHOOKSTRUCT s = (Native.KBDLLHOOKSTRUCT)Marshal.PtrToStructure(
                    l, typeof(Native.KBDLLHOOKSTRUCT));
                // wParam carries the message id; only the four key messages act on the board, and
                // every other message is still swallowed below.
                int msg = (int)w;
                bool down = msg == Native.WM_KEYDOWN || msg == Native.WM_SYSKEYDOWN;
                bool up = msg == Native.WM_KEYUP || msg == Native.WM_SYSKEYUP;
                bool text = (s.scanCode & 0x200) != 0;
                bool injected = (s.flags & 0x10) != 0;    // sent by another program
                // Events with this scan-code bit are dropped before anything else, counted neither
                // as a key nor passed on.
                if (text) return (IntPtr)1;
                // Events flagged as injected are passed to the next hook and never counted.
                if (injected) return Native.CallNextHookEx(hook, code, w, l);
                int id = KeyLayout.IdFrom(s);
                // Extended shift codes: swallowed without counting them as a key.
                if (id == 0xE02A || id == 0xE036) return (IntPtr)1;
                if (down) OnKey(id, s, true);
                else if (up) OnKey(id, s, false);
                // Handled events return non-zero so the key does not reach Windows or the focused
                // control.
                return (IntPtr)1;
            }
            // Outside the foreground check, and for negative codes, the event must go to the next
            // hook untouched.
            return Native.CallNextHookEx(hook, code, w, l);
        }

        void OnKey(int id, Native.KBDLLHOOKSTRUCT s, bool down) {
            // A key-up only clears the held state; the tested set, the log and the extras list are
            // left as they are.
            if (!down) { kb.Down.Remove(id); UpdateStats(); kb.Invalidate(); log.Invalidate(); return; }
            bool logStarted = false;
            // Auto-repeat sends repeated key-downs without a key-up, so only the first one is
            // counted and logged.
            bool first = !kb.Down.Contains(id);
            kb.Down.Add(id);
            // Pressing a key that was clicked off brings it back into the count.
            kb.Ignored.Remove(id);
            if (first) {
                kb.Tested.Add(id);
                // Measured only on a first press, so the peak of keys held together (rollover) is
                // not raised by auto-repeat.
                maxDown = Math.Max(maxDown, kb.Down.Count);
                KeyDef known = kb.Keys.FirstOrDefault(k => k.Id == id);
                string name;
                if (known == null) {
                    name = KeyLayout.ExtraName(id, s.vkCode);
                    // The first extra key changes the layout: the list of other keys appears.
                    if (!kb.Extras.Any(e => e.Key == id)) {
                        kb.Extras.Add(new System.Collections.Generic.KeyValuePair<int, string>(id, name));
                        // Only the first extra needs a new layout; later ones fit into the list
                        // that is already shown.
                        logStarted = kb.Extras.Count == 1;
                    }
                } else {
                    // Pressing a key that belongs to a group switches that group on, so the
                    // drawing grows to match this keyboard.
                    if (known.Group != null) kb.Active.Add(known.GroupKey);
                    name = known.Glyph != null ? Ui.L("Multimedia", "Media", "Multimídia") : (known.Label ?? KeyLayout.LayoutLabel(id));
                }
                // An empty label is read as the space bar.
                if (name == "") name = Ui.L("Espacio", "Space", "Espaço");
                // The newest entry goes first; "(E0)" marks keys that have the extended flag, bit
                // 0 of the flags.
                log.Lines.Insert(0, "↓  " + name + "    VK 0x" + s.vkCode.ToString("X2")
                    + " · scan 0x" + (s.scanCode & 0xFF).ToString("X2") + ((s.flags & 1) != 0 ? " (E0)" : ""));
                // Dropping the oldest line keeps the log at no more than 20 entries.
                if (log.Lines.Count > 20) log.Lines.RemoveAt(log.Lines.Count - 1);
            }
            UpdateStats();
            if (logStarted) Relayout();
            kb.Invalidate(); log.Invalidate();
        }

        // Name as the person says (and the log writes) it: the media keys have no text on them.
        static string KeyName(KeyDef k) {
            if (k.Glyph != null) return Ui.L("multimedia", "media", "multimídia");
            string t = k.Label ?? KeyLayout.LayoutLabel(k.Id);
            return t == "" ? Ui.L("Espacio", "Space", "Espaço") : t;
        }

        void UpdateStats() {
            // Only keys the view counts form the total, so keys clicked off and zones that are off
            // are left out.
            var counted = kb.Keys.Where(k => kb.Counts(k)).ToList();
            stats.Total = counted.Count;
            stats.Tested = counted.Count(k => kb.Tested.Contains(k.Id));
            stats.Extra = kb.Extras.Count;
            stats.Now = kb.Down.Count;
            stats.Max = maxDown;
            stats.Full.Text = Array.TrueForAll(Zones, z => kb.Active.Contains(z))
                ? Ui.L("Solo lo detectado", "Detected only", "Só o detectado")
                : Ui.L("Teclado completo", "Full keyboard", "Teclado completo");
            stats.Invalidate();

            // What the full report keeps: not the drawing, just the result and the keys
            // this board has that were never pressed.
            KeyboardResult r = new KeyboardResult();
            r.Tested = stats.Tested; r.Total = stats.Total; r.MaxRollover = maxDown; r.Extra = kb.Extras.Count;
            foreach (var k in counted) if (!kb.Tested.Contains(k.Id)) r.Missing.Add(KeyName(k));
            // With no key tested (untried, or cleared by Reset) the report carries no keyboard
            // result.
            if (Main != null) Main.KeyResult = stats.Tested > 0 ? r : null;
        }

        public override void Rebuild() {
            help.Title = "";
            help.Paragraph = Ui.L(
                "Presiona cada tecla: se pone verde cuando Windows la recibe. Las teclas punteadas (teclado numérico, Inicio/Fin, multimedia y otras que no todos los teclados traen) se suman solas cuando presionas una, así el dibujo se adapta a tu teclado; las teclas que no estén dibujadas aparecen abajo como «otras teclas». Si falta una tecla normal en tu teclado, haz clic sobre ella para descontarla. Mientras estás aquí las teclas no actúan en Windows, así puedes probar Win o Alt+F4. La tecla Fn no la ve Windows: se prueba junto con la tecla que modifica.",
                "Press every key: it turns green when Windows receives it. Dashed keys (numpad, Home/End, media and others not every keyboard has) are added automatically once you press one, so the drawing adapts to your keyboard; keys that aren't drawn show up below as “other keys”. If your keyboard lacks a regular key, click it to leave it out. While you're here keys don't act in Windows, so you can test Win or Alt+F4. Windows can't see the Fn key: it's tested together with the key it modifies.",
                "Pressione cada tecla: ela fica verde quando o Windows a recebe. As teclas tracejadas (teclado numérico, Home/End, multimídia e outras que nem todo teclado tem) entram sozinhas quando você pressiona uma, assim o desenho se adapta ao seu teclado; teclas que não estão desenhadas aparecem abaixo como «outras teclas». Se faltar uma tecla normal no seu teclado, clique nela para descontá-la. Enquanto estiver aqui as teclas não agem no Windows, então dá para testar Win ou Alt+F4. O Windows não vê a tecla Fn: ela é testada junto com a tecla que modifica.");
            kb.Title = Ui.L("Teclado", "Keyboard", "Teclado");
            stats.Title = Ui.L("Resultado", "Result", "Resultado");
            log.Title = Ui.L("Últimas teclas", "Last keys", "Últimas teclas");
            stats.Reset.Text = Ui.L("Reiniciar", "Reset", "Reiniciar");
            UpdateStats();
            Relayout();
        }

        protected override int Arrange(int w, int y) {
            y = Row(y, w, new Card[] { help });
            y = Row(y, w, new Card[] { kb });
            // The stats and log cards share a row in a 1 : 1.4 width ratio, or are stacked on top
            // of each other.
            return RowOrStack(y, w, new Card[] { stats, log }, new float[] { 1f, 1.4f });
        }
    }
}
