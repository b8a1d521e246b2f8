/*
 * Shows the USB port map as one card per hub, with a row per port giving its device and speed or
 * marking it empty, and a single text card when no ports exist. Rebuild reads the shared port list
 * on Main, scanning first if it is absent, and Arrange stacks the visible cards.
 */
using System.Collections.Generic;
using System.Linq;

namespace MiveZa
{
    /// <summary>
    /// "USB": every hub with its ports, what is plugged into each and at what speed.
    /// </summary>
    class UsbPage : Page
    {
        TextCard none = new TextCard();
        /// <summary>
        /// Hub cards are reused by position across rebuilds. The list only grows, and any card past
        /// the current hub count is hidden rather than removed.
        /// </summary>
        List<KvCard> hubs = new List<KvCard>();

        public UsbPage() { Add(none); none.Icon = "\uE88E"; }

        public override string Glyph { get { return "\uE88E"; } }
        public override string Caption { get { return Ui.L("Puertos USB", "USB ports", "Portas USB"); } }

        // Reads the port map again; the report carries the same list.
        void Scan()
        {
            Main.UsbPorts = Usb.Ports();
            Rebuild();
        }

        public override void Rebuild()
        {
            if (Main == null) return;
            // With no list yet, Scan is hooked to device changes and run at once. Scan stores the
            // ports and calls Rebuild again, which then draws them.
            if (Main.UsbPorts == null) { Main.DevicesChanged += Scan; Scan(); return; }
            var groups = Main.UsbPorts.GroupBy(p => p.Hub).ToList();
            while (hubs.Count < groups.Count) { KvCard c = Add(new KvCard()); c.Icon = "\uE88E"; hubs.Add(c); }
            for (int n = 0; n < hubs.Count; n++)
            {
                hubs[n].Visible = n < groups.Count;
                if (n >= groups.Count) continue;
                hubs[n].Title = Ui.L("Concentrador ", "Hub ", "Hub ") + groups[n].Key;
                hubs[n].Rows.Clear();
                foreach (UsbPort p in groups[n])
                {
                    string label = Ui.L("Puerto ", "Port ", "Porta ") + p.Port + (p.UserConnectable ? "" : Ui.L(" · interno", " · internal", " · interno"));
                    hubs[n].Rows.Add(p.Connected
                        ? new Kv(label, p.Device + "  ·  " + Usb.SpeedName(p), Ui.Accent)
                        : new Kv(label, Ui.L("Libre", "Empty", "Livre")));
                }
            }
            none.Visible = groups.Count == 0;
            none.Title = Ui.L("No se encontraron puertos USB", "No USB ports found", "Nenhuma porta USB encontrada");
            Relayout();
        }

        protected override int Arrange(int w, int y)
        {
            // When the empty-state card shows, it is the only card placed. The returned y is where
            // the next row would start.
            if (none.Visible) return Row(y, w, none);
            foreach (KvCard c in hubs) if (c.Visible) y = Row(y, w, c);
            return y;
        }
    }
}
