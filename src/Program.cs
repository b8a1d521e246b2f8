/*
 * Starts the app: sets DPI awareness and the UI scale, loads the language and runs MainForm.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MiveZa {
  static class Program {
    [STAThread]
    static void Main() {
      // proceso DPI-aware
      try { Native.SetProcessDPIAware(); } catch { }
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      // escala real del escritorio
      using (Graphics probe = Graphics.FromHwnd(IntPtr.Zero)) Ui.Scale = probe.DpiX / 96f;
      Ui.LoadLang();
      // UI-thread exceptions show only their message, and the app keeps running.
      Application.ThreadException += delegate(Object s, System.Threading.ThreadExceptionEventArgs e) {
        MessageBox.Show(e.Exception.Message, "MiveZa", MessageBoxButtons.OK, MessageBoxIcon.Error);
      };
      Application.Run(new MainForm());
    }
  }
}
