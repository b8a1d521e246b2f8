/*
 * Opens the main window, switches pages by number and by type, changes the language, and checks
 * that the new choice is read back by Ui.LoadLang. The test changes the Lang value in the current
 * user's registry, so it saves that value first and restores or deletes it afterwards.
 */
using Microsoft.Win32;
using Xunit;

namespace MiveZa.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowSwitchesPagesAndTheLanguagePersists()
        {
            const string key = @"HKEY_CURRENT_USER\Software\MiveZa";
            // GetValue returns null when the value is absent, which the finally block uses to
            // decide between restoring and deleting.
            object saved = Registry.GetValue(key, "Lang", null);
            try
            {
                Ui.Lang = 1;
                using (var f = new MainForm())
                {
                    f.Show();
                    // Show(7) brings up the keyboard page and hides the overview page.
                    f.Show(7);
                    Assert.True(f.GetPage<KeyboardPage>().Visible);
                    Assert.False(f.GetPage<OverviewPage>().Visible);
                    f.ShowPage<UsbPage>();
                    Assert.True(f.GetPage<UsbPage>().Visible);
                    // SetLang retitles the window and page captions at once, and it also stores
                    // the choice.
                    f.SetLang(2);
                    Assert.Equal("MiveZa · Inspetor de PC", f.Text);
                    Assert.Equal("Portas USB", f.GetPage<UsbPage>().Caption);
                }
                // Lang is forced back to 1 so that LoadLang reading 2 proves the value came from
                // storage rather than memory.
                Ui.Lang = 1;
                Ui.LoadLang();
                Assert.Equal(2, Ui.Lang);
            }
            finally
            {
                // Puts back the choice of whoever runs the tests.
                if (saved != null) Registry.SetValue(key, "Lang", saved);
                else using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\MiveZa", true)) if (k != null) k.DeleteValue("Lang", false);
                // Other tests assume language 1.
                Ui.Lang = 1;
            }
        }
    }
}
