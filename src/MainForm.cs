/*
 * Hosts the application window: a header, a navigation bar and a set of pages, only one of which
 * is visible at a time. Hardware data loads on a background thread in three stages, battery first
 * and activation last, and each stage is posted to the UI thread, where every page is rebuilt.
 * Wheel messages are caught for the whole application and scroll the visible page. Device-change
 * messages raise DevicesChanged. With --shot, a timer steps through the pages, saves a screenshot
 * of each, writes the reports and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace MiveZa {
    // Delivers wheel notches to the visible page no matter which control is under the mouse.
    class WheelFilter : IMessageFilter {
        readonly MainForm form;
        public WheelFilter(MainForm f) { form = f; }
        public bool PreFilterMessage(ref Message m) {
            // Returning true swallows the message. Wheel only returns true when the cursor is over
            // the current page, so a wheel notch elsewhere still reaches the control under the
            // mouse.
            return m.Msg == 0x020A && form.Wheel(m); // WM_MOUSEWHEEL
        }
    }

    class MainForm : Form {
        /// <summary>
        /// Info and Battery stay null until LoadData's stages arrive. ExportReport and CopySummary
        /// do nothing while Info is null.
        /// </summary>
        public SysInfo Info;
        public BatteryInfo Battery;
        public RamTestResult RamResult;
        public KeyboardResult KeyResult;
        public Sensors Sensors = new Sensors();
        // The port map: shared so the report carries it too.
        public List<UsbPort> UsbPorts;
        // Anything that changes which drives/USB devices exist (hotplug).
        public event Action DevicesChanged;
        // Data finished loading, the UI language changed: pages redraw.
        public event Action DataChanged;

        Header header;
        NavBar nav;
        List<Page> pages = new List<Page>();
        /// <summary>
        /// This is null only until the constructor's Show(0); Wheel and LayoutAll check for that.
        /// </summary>
        Page current;

        public MainForm() {
            Text = "MiveZa · " + AppName;
            AutoScaleMode = AutoScaleMode.None;
            BackColor = Ui.Bg;
            Font = Ui.RegularFont(14);
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }
            StartPosition = FormStartPosition.CenterScreen;
            DoubleBuffered = true;
            var wa = Screen.PrimaryScreen.WorkingArea;
            // The design size is capped at 96% of the work area. For example, on a work area 1366
            // px wide the width is at most (int)(1366 * 0.96) = 1311.
            Size = new Size(Math.Min(Ui.ToPixels(1380), (int)(wa.Width * 0.96)), Math.Min(Ui.ToPixels(920), (int)(wa.Height * 0.96)));
            MinimumSize = new Size(Math.Min(Ui.ToPixels(980), wa.Width), Math.Min(Ui.ToPixels(640), wa.Height));

            header = new Header(this); Controls.Add(header);
            nav = new NavBar(this); Controls.Add(nav);
            pages.Add(new OverviewPage());
            pages.Add(new UpgradePage());
            pages.Add(new DisksPage());
            pages.Add(new BatteryPage());
            pages.Add(new MonitorPage());
            pages.Add(new RamTestPage());
            pages.Add(new UsbPage());
            pages.Add(new KeyboardPage());
            // Main is assigned before the Rebuild loop below, because pages read Main while
            // rebuilding.
            foreach (var p in pages) { p.Main = this; p.Visible = false; Controls.Add(p); }
            nav.SetPages(pages);
            foreach (var p in pages) p.Rebuild();
            Show(0);
            Application.AddMessageFilter(new WheelFilter(this));
        }

        // Returns true when it took the notch; the message doesn't continue to its control.
        public bool Wheel(Message m) {
            if (current == null) return false;
            long lp = (long)m.LParam;
            // The lParam of WM_MOUSEWHEEL carries screen coordinates. Casting to short keeps x or
            // y negative on monitors left of or above the primary one.
            Point p = new Point((short)(lp & 0xFFFF), (short)((lp >> 16) & 0xFFFF));
            if (!current.RectangleToScreen(current.ClientRectangle).Contains(p)) return false;
            // The signed high word of wParam is the wheel delta: 120 per notch, positive when the
            // wheel turns away from the user.
            int delta = (short)(((long)m.WParam >> 16) & 0xFFFF);
            // One notch = the lines Windows has configured, or ~100 px without asking.
            int lines = SystemInformation.MouseWheelScrollLines;
            int step = lines <= 0 ? Ui.ToPixels(100) : lines * Ui.ToPixels(36);
            int max = Math.Max(0, current.AutoScrollMinSize.Height - current.ClientSize.Height);
            // AutoScrollPosition.Y reads back negative, so -Y is the current offset. Take a 100%
            // scale (ToPixels(n) = n), 3 lines and one notch up: step = 108, and an offset of 500
            // becomes 500 - 120*108/120 = 392, clamped to 0..max.
            int top = Math.Max(0, Math.Min(max, -current.AutoScrollPosition.Y - delta * step / 120));
            current.AutoScrollPosition = new Point(0, top); // setter takes positive Y, returns negative
            return true;
        }

        public static string AppName { get { return Ui.L("Inspector de PC", "PC Inspector", "Inspetor de PC"); } }

        protected override void OnShown(EventArgs e) {
            base.OnShown(e);
            if (current != null) current.Relayout();
            // As a background thread it doesn't keep the process alive if the window closes
            // mid-load.
            new Thread(LoadData) { IsBackground = true }.Start();
            Sensors.Start(this);
            // --shot <folder>: captures every page as it loads, writes the reports and closes.
            string[] a = Environment.GetCommandLineArgs();
            int si = Array.IndexOf(a, "--shot");
            // Index 0 is the executable path, so si > 0 and a following folder argument are both
            // required.
            if (si > 0 && si + 1 < a.Length) Shots(a[si + 1]);
        }

        void Shots(string dir) {
            Directory.CreateDirectory(dir);
            // Trace: the first ready tick shows page 0 without a snapshot. Each later tick saves
            // the page shown before it (1.png for page 0), then shows the next page. When i
            // reaches pages.Count, the reports are written and the window closes.
            int i = -1; bool ramStarted = false;  // -1: just after load; 0..n pages, n+1: report
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 2500 };
            t.Tick += delegate {
                // Waits until the data, the battery and the activation check have loaded.
                if (Battery == null || Info == null || Info.Activation == -2) return;  // -2: still measuring
                // On the memory page the quick test is started first and waited for.
                RamTestPage rp = current as RamTestPage;
                // The memory page gets one extra tick: its quick test starts here, and no snapshot
                // is taken until Busy clears.
                if (rp != null && !ramStarted) { ramStarted = true; rp.StartQuick(); return; }
                if (rp != null && rp.Busy) return;   // the tests still running: keep waiting
                if (i >= 0) Snapshot(Path.Combine(dir, (i + 1) + ".png"));
                i++;
                if (i >= pages.Count) {
                    t.Stop();
                    File.WriteAllText(Path.Combine(dir, "informe.html"), Report.Html(this), Encoding.UTF8);
                    File.WriteAllText(Path.Combine(dir, "resumen.txt"), Report.Text(this), Encoding.UTF8);
                    Close();
                } else Show(i);
            };
            t.Start();
        }

        void Snapshot(string file) {
            // Window rect includes the invisible border; the visible frame is cropped from it.
            Native.RECT wr; Native.GetWindowRect(Handle, out wr);
            Native.RECT vis;
            if (Native.DwmGetWindowAttribute(Handle, Native.DWMWA_EXTENDED_FRAME_BOUNDS, out vis,
                    Marshal.SizeOf(typeof(Native.RECT))) != 0) vis = wr;
            using (var bmp = new Bitmap(wr.Right - wr.Left, wr.Bottom - wr.Top)) {
                using (var g = Graphics.FromImage(bmp)) {
                    IntPtr dc = g.GetHdc();
                    Native.PrintWindow(Handle, dc, 2); // PW_RENDERFULLCONTENT
                    g.ReleaseHdc(dc);
                }
                // The visible frame is expressed relative to the window's top-left corner, because
                // that is the bitmap's origin.
                Rectangle crop = new Rectangle(vis.Left - wr.Left, vis.Top - wr.Top,
                    vis.Right - vis.Left, vis.Bottom - vis.Top);
                using (Bitmap img = bmp.Clone(crop, bmp.PixelFormat)) img.Save(file, ImageFormat.Png);
            }
        }

        void LoadData() {
            SysInfo s = HwInfo.Collect();
            // Each stage is posted separately, so the pages show system info before battery and
            // activation finish.
            RunOnUiThread(() => {
                Info = s;
                Sensors.SetDisks(s.Disks); // temperature per drive: real model, not a generic label
                NotifyData();
            });
            BatteryInfo b = HwInfo.Battery();
            RunOnUiThread(() => { Battery = b; NotifyData(); });
            int act = HwInfo.Activation();
            RunOnUiThread(() => { if (Info != null) Info.Activation = act; NotifyData(); });
        }

        /// <summary>
        /// BeginInvoke throws if the window is being torn down. The exception is swallowed so a
        /// late LoadData stage doesn't crash the background thread.
        /// </summary>
        public void RunOnUiThread(MethodInvoker m) { try { if (!IsDisposed) BeginInvoke(m); } catch { } }
        public void NotifyData() { foreach (var p in pages) p.Rebuild(); if (DataChanged != null) DataChanged(); }

        public void Show(int index) {
            if (index < 0 || index >= pages.Count) return;
            Page p = pages[index];
            // The order matters: the old page's OnHidden runs first (the keyboard page releases
            // its hook there), and the new page gets its bounds before it becomes visible and its
            // OnShown runs.
            if (p == current) return;
            if (current != null) { current.OnHidden(); current.Visible = false; }
            current = p;
            nav.Selected = index;
            LayoutAll();
            p.Visible = true;
            p.ScrollTop();
            p.OnShown();
        }

        public void ShowPage<T>() where T : Page {
            // The loop calls Show for every matching page, so with several matches the last one
            // ends up shown.
            for (int i = 0; i < pages.Count; i++) if (pages[i] is T) Show(i);
        }

        public T GetPage<T>() where T : Page {
            foreach (Page p in pages) if (p is T) return (T)p;
            return null;
        }

        // The visible page, and only while the window has the focus.
        public bool IsCurrent(Page p) { return p == current && ContainsFocus; }
        // Shown on screen, regardless of focus.
        public bool IsVisiblePage(Page p) { return p == current; }

        public void SetLang(int lang) {
            if (lang == Ui.Lang) return;
            Ui.Lang = lang; Ui.SaveLang();
            Text = "MiveZa · " + AppName;
            header.Invalidate(); nav.Rebuild();
            foreach (var p in pages) p.Rebuild();
            // DataChanged also fires here, so subscribers redraw their text in the new language.
            if (DataChanged != null) DataChanged();
        }

        protected override void OnResize(EventArgs e) { base.OnResize(e); LayoutAll(); }

        void LayoutAll() {
            // OnResize already fires while the constructor sets Size, before header exists.
            if (header == null) return;
            int hh = Ui.ToPixels(116), side = Ui.ToPixels(24);
            header.SetBounds(0, 0, ClientSize.Width, hh);
            int nw = Ui.ToPixels(250);
            nav.SetBounds(side, hh + side, nw, ClientSize.Height - hh - side * 2);
            if (current != null)
                current.SetBounds(side + nw + Ui.ToPixels(20), hh + side, ClientSize.Width - (side + nw + Ui.ToPixels(20)) - Ui.ToPixels(4), ClientSize.Height - hh - side);
        }

        public void ExportReport() {
            if (Info == null) return;
            using (SaveFileDialog dlg = new SaveFileDialog()) {
                dlg.Filter = Ui.L("Página web", "Web page", "Página web") + " (*.html)|*.html";
                // Runs of characters other than letters, digits, underscore or hyphen become one
                // hyphen, and the ends are trimmed: "Latitude 5490 (A)" becomes "Latitude-5490-A".
                // An empty result falls back to "PC".
                string model = Regex.Replace(Info.Model, @"[^\w\-]+", "-").Trim('-');
                dlg.FileName = Ui.L("Informe", "Report", "Relatorio") + "-" + (model == "" ? "PC" : model)
                    + "-" + DateTime.Now.ToString("yyyy-MM-dd") + ".html";
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                try {
                    File.WriteAllText(dlg.FileName, Report.Html(this), Encoding.UTF8);
                    // Opens the file with its associated program. Errors from writing or opening
                    // are both shown in the message box.
                    Process.Start(dlg.FileName);
                } catch (Exception ex) {
                    MessageBox.Show(this, ex.Message, AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        // The text report ready to share: what the clipboard button copies.
        public void CopySummary() {
            if (Info == null) return;
            try { Clipboard.SetText(Report.Text(this)); } catch { }
        }

        public void RestartAsAdmin() {
            try {
                // If the elevation prompt is declined, Process.Start throws and Close is skipped,
                // so this instance stays open.
                Process.Start(new ProcessStartInfo(Application.ExecutablePath) { Verb = "runas", UseShellExecute = true });
                Close();
            } catch { }
        }

        // Drives and USB devices appeared/disappeared.
        const int WM_DEVICECHANGE = 0x0219;
        protected override void WndProc(ref Message m) {
            base.WndProc(ref m);
            // The event is raised for every WM_DEVICECHANGE, whatever its wParam.
            if (m.Msg == WM_DEVICECHANGE && DevicesChanged != null) DevicesChanged();
        }

        protected override void OnFormClosing(FormClosingEventArgs e) {
            // OnHidden is called for every page, not only the visible one, so each page releases
            // what it holds (such as the keyboard hook) before Sensors stops.
            foreach (var p in pages) p.OnHidden();
            Sensors.Stop();
            base.OnFormClosing(e);
        }
    }
}
