/*
 * Runs the program from its entry point against the registration server on port 8765, then checks
 * the welcome dialog, the main window and CheckRegistration.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace MBTilesMaker.Tests;

public class StartTests
{
    [Fact]
    public void Start_ChecksRegistration_ShowsWelcome_ThenMainWindowWithIcon()
    {
        using RegistrationServer server = new();
        List<string> shown = [];
        Form? main = null;

        // The second window is the main form. Its icon pixel at (16, 3) must equal BrandColor, and
        // closing it ends the program.
        Ui.WithDialogs(() => typeof(Program).Assembly.EntryPoint.Invoke(null, null),
            Ui.Accept(shown),
            form =>
            {
                main = form;
                Assert.Equal(MainForm.BrandColor.ToArgb(), form.Icon.ToBitmap().GetPixel(16, 3).ToArgb());
                form.Close();
            });

        Assert.Contains("BELUM TERDAFTAR", shown[0]);
        Assert.DoesNotContain("koneksi internet", shown[0]);
        Assert.IsType<MainForm>(main);
    }

    [Fact]
    public void RegistrationCheck_RefusedByServer_OrWarnsWithoutConnection()
    {
        using (new RegistrationServer())
        {
            Assert.False(Program.CheckRegistration("http://localhost:8765/", out bool warning));
            Assert.False(warning);
        }

        // With no server on port 1, the check fails and sets the warning.
        Assert.False(Program.CheckRegistration("http://localhost:1/", out bool noServerWarning));
        Assert.True(noServerWarning);
    }
}
