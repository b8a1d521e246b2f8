using System.Drawing;
using System.Windows.Forms;

namespace MiveZa
{
    // Title band: the program's name, the language switch and, without admin rights, a
    // button that starts the program again as administrator.
    internal class Header : Control
    {
        readonly MainForm main;
        readonly RoundButton admin = new RoundButton { Glyph = "\uEA18" };

        public Header(MainForm m)
        {
            main = m;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Ui.Accent;
            admin.BackColor = Ui.Accent;
            admin.Visible = false;
            admin.Click += delegate { main.RestartAsAdmin(); };
            Controls.Add(admin);
            main.DataChanged += UpdateAdmin;
        }

        void UpdateAdmin()
        {
            admin.Text = Ui.L("Ejecutar como administrador", "Run as administrator", "Executar como administrador");
            // Without admin rights Windows hides the disks' SMART data.
            admin.Visible = main.Info != null && !main.Info.Admin;
            PlaceAdmin();
        }

        Rectangle LangRect(int i)
        {
            int w = Ui.ToPixels(46), h = Ui.ToPixels(36);
            return new Rectangle(Width - Ui.ToPixels(24) - (Ui.LangCodes.Length - i) * (w + Ui.ToPixels(6)), (Height - h) / 2, w, h);
        }

        protected override void OnResize(System.EventArgs e) { base.OnResize(e); PlaceAdmin(); }

        // Left of the language switch; its width follows the text.
        void PlaceAdmin()
        {
            int w = admin.PreferredWidth();
            admin.SetBounds(LangRect(0).X - Ui.ToPixels(20) - w, (Height - Ui.ToPixels(44)) / 2, w, Ui.ToPixels(44));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            Ui.Draw(g, "MiveZa " + MainForm.AppName, Ui.SemiboldFont(28), Color.White,
                new Rectangle(Ui.ToPixels(28), 0, Width / 2, Height));
            for (int i = 0; i < Ui.LangCodes.Length; i++)
            {
                Rectangle r = LangRect(i);
                bool on = i == Ui.Lang;
                Ui.FillRound(g, r, Ui.ToPixels(10), on ? Color.White : Ui.AccentDark, Color.Empty);
                Ui.Draw(g, Ui.LangCodes[i].ToUpperInvariant(), Ui.SemiboldFont(15), on ? Ui.Accent : Color.White, r,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            for (int i = 0; i < Ui.LangCodes.Length; i++)
                if (LangRect(i).Contains(e.Location)) main.SetLang(i);
            base.OnMouseClick(e);
        }
    }
}
