using Xunit;

namespace MiveZa.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowOpensEveryPageAndTheLanguagePersists()
        {
            Ui.Lang = 1;
            using (var f = new MainForm())
            {
                f.Show();
                f.Show(7);
                Assert.True(f.GetPage<KeyboardPage>().Visible);
                Assert.False(f.GetPage<OverviewPage>().Visible);
                f.ShowPage<UsbPage>();
                Assert.True(f.GetPage<UsbPage>().Visible);
                f.SetLang(2);
                Assert.Equal("MiveZa · Inspetor de PC", f.Text);
                Assert.Equal("Portas USB", f.GetPage<UsbPage>().Caption);
            }
            Ui.Lang = 1;
            Ui.LoadLang();
            Assert.Equal(2, Ui.Lang);
            Ui.Lang = 1;
            Ui.SaveLang();
        }
    }
}
