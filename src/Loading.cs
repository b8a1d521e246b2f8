namespace MiveZa
{
    // The "reading the hardware" card a page shows until the data arrives.
    internal static class Loading
    {
        public static TextCard Card() { return new TextCard { Icon = "\uE895" }; }

        public static void Set(TextCard c)
        {
            c.Title = Ui.L("Leyendo el hardware…", "Reading the hardware…", "Lendo o hardware…");
            c.Paragraph = Ui.L("Windows tarda unos segundos en informar los datos del equipo.",
                "Windows takes a few seconds to report this PC's data.",
                "O Windows leva alguns segundos para informar os dados do computador.");
        }
    }
}
