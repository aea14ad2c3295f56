/*
 * UI tests that fill MainForm's fields, press its buttons and answer its dialogs through
 * Ui.WithDialogs, then check the fields, the shown messages and the generated script. Each test
 * gets its own temporary folder holding an empty peta.tif and an shp subfolder. Scripts land in
 * the real Documents folder, so existing ones are snapshotted and only new ones are deleted. A run
 * is detected by a new line in the log at Ui.Stubs, which is read as the script path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MBTilesMaker.Tests;

public sealed class MainFormTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "MBTilesMakerTests-" + Guid.NewGuid().ToString("N"));
    private readonly string _documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    private readonly string _globalMapperLog = Path.Combine(Ui.Stubs, "global_mapper.log");
    private readonly string[] _scriptsBefore;
    private readonly List<string> _shown = [];

    public MainFormTests()
    {
        _scriptsBefore = Scripts();
        Directory.CreateDirectory(Path.Combine(_root, "shp"));
        File.WriteAllText(Path.Combine(_root, "peta.tif"), string.Empty);
    }

    public void Dispose()
    {
        foreach (string script in Scripts().Except(_scriptsBefore)) File.Delete(script);
        Directory.Delete(_root, true);
    }

    private string[] Scripts() => Directory.GetFiles(_documents, "MBTilesMaker_*.gms");

    /// <summary>
    /// Text boxes are found in control order. Index 0 is the raster, 1 is FOLDER_SHP and 2 is
    /// FOLDER_MBTILES. Indexes 3 to 5 are MAX_ZOOM, QUALITYNO and LEVEL, which are left as the form
    /// sets them; the script expects 21, 85 and 7. The second constructor argument is false, and
    /// the tests expect the unregistered limit.
    /// </summary>
    private MainForm ShowFilled(string[] shpNames, string? globalMapperPath = null, bool showInternetWarning = false)
    {
        foreach (string name in shpNames) File.WriteAllText(Path.Combine(_root, "shp", name + ".shp"), string.Empty);
        MainForm form = new(globalMapperPath ?? Path.Combine(Ui.Stubs, "global_mapper"), false, showInternetWarning);
        form.Show();
        TextBox[] fields = Ui.All<TextBox>(form).ToArray();
        fields[0].Text = Path.Combine(_root, "peta.tif");
        fields[1].Text = Path.Combine(_root, "shp");
        fields[2].Text = Path.Combine(_root, "mbtiles");
        return form;
    }

    private string RunScript(MainForm form)
    {
        // The number of lines already in the log is taken first, so only a line added by this run
        // is accepted; with no log yet it is 0.
        int logLines = File.Exists(_globalMapperLog) ? File.ReadAllLines(_globalMapperLog).Length : 0;
        Ui.WithDialogs(() => Ui.Click(form, "RUN"), Ui.Accept(_shown));
        Application.DoEvents(); // takes the quit that RUN's Application.Exit posted, so the next dialog is not closed by it
        string? scriptPath = Ui.WaitForLine(_globalMapperLog, logLines);
        Assert.NotNull(scriptPath);
        Assert.Equal(_documents, Path.GetDirectoryName(scriptPath));
        return File.ReadAllText(scriptPath);
    }

    [Fact]
    public void PickRaster_PutsChosenFileInField()
    {
        using MainForm form = ShowFilled([]);
        string raster = Path.Combine(_root, "pilihan.ecw");
        File.WriteAllText(raster, string.Empty);
        // The first Pilih... button opens the file dialog. Its first combo box holds the type
        // filters and the second is the file name box, which is typed into directly.
        Ui.WithDialogs(() => Ui.Click(form, "Pilih...", 0), dialog =>
        {
            ComboBox[] boxes = Ui.All<ComboBox>(dialog).ToArray();
            Assert.Contains("File raster (*.tif;*.tiff;*.ecw)", boxes[0].Items.Cast<object>().Select(item => item.ToString()));
            boxes[1].Text = raster;
            ((Button)dialog.AcceptButton!).PerformClick();
        });
        Assert.Equal(raster, Ui.All<TextBox>(form).First().Text);
    }

    [Fact]
    public void PickFolders_PutChosenFolderInShpAndMbtilesFields()
    {
        // This folder lives under Documents, outside _root, so the finally block must remove it.
        string home = Path.Combine(_documents, Path.GetFileName(_root));
        Directory.CreateDirectory(Path.Combine(home, "pilihan"));
        try
        {
            using MainForm form = ShowFilled([]);
            TextBox[] fields = Ui.All<TextBox>(form).ToArray();
            for (int row = 1; row <= 2; row++)
            {
                // Seeding the field with home is expected to make the folder dialog select home,
                // so its child pilihan can be chosen.
                fields[row].Text = home;
                Ui.WithDialogs(() => Ui.Click(form, "Pilih...", row), dialog =>
                {
                    TreeView tree = Ui.All<TreeView>(dialog).Single();
                    // The tree may start with no selection, so up to 50 message-loop passes are
                    // allowed for one to appear.
                    for (int i = 0; i < 50 && tree.SelectedNode is null; i++) Application.DoEvents();
                    tree.SelectedNode.Expand();
                    tree.SelectedNode = tree.SelectedNode.Nodes.Cast<TreeNode>().Single(node => node.Text == "pilihan");
                    ((Button)dialog.AcceptButton!).PerformClick();
                });
                Assert.Equal(Path.Combine(home, "pilihan"), fields[row].Text);
            }
        }
        finally
        {
            Directory.Delete(home, true);
        }
    }

    [Fact]
    public void Run_WritesScriptSortedByName_StartsGlobalMapper_AndCloses()
    {
        // There is no using here because a successful RUN closes the form. The names differ in
        // case, and the expected script order is KECAMATAN_BANDUNG_BARAT, Zona_a, zona_b.
        MainForm form = ShowFilled(["zona_b", "KECAMATAN_BANDUNG_BARAT", "Zona_a"]);

        string script = RunScript(form);

        Assert.Equal("PROSES AKAN DIJALANKAN", _shown.Single());
        Assert.True(Directory.Exists(Path.Combine(_root, "mbtiles")));
        string[] lines = script.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal("GLOBAL_MAPPER_SCRIPT VERSION=1.00 ENABLE_PROGRESS=YES", lines[0]);
        Assert.Equal($"IMPORT FILENAME=\"{_root}/peta.tif\"", lines[1]);
        // The output name is the last 11 characters of the SHP name plus .MBTILES, here
        // NDUNG_BARAT. MAP_NAME keeps the full name.
        Assert.Equal(
            $"EXPORT_WEB FILENAME=\"{_root}/mbtiles/NDUNG_BARAT.MBTILES\" TILE_PATH=\"C:\\DRAFT\\\" TYPE=\"MBTILES\" MAX_ZOOM_LEVEL=21 NUM_ZOOM_LEVELS=7 " +
            $"MAP_NAME=\"KECAMATAN_BANDUNG_BARAT\" IMAGE_FORMAT=\"JPG\" QUALITY=85 POLYGON_CROP_FILE=\"{_root}/shp/KECAMATAN_BANDUNG_BARAT.SHP\"",
            lines[2]);
        Assert.Contains("MAP_NAME=\"Zona_a\"", lines[3]);
        Assert.Contains("MAP_NAME=\"zona_b\"", lines[4]);
        // The script holds one header line, one IMPORT line and one EXPORT_WEB line per SHP file:
        // 2 + 3 = 5.
        Assert.Equal(5, lines.Length);
        Assert.True(form.IsDisposed || !form.Visible);
    }

    [Fact]
    public void Run_Unregistered_PutsOnlyFirstEightShpFilesInScript()
    {
        // Nine files against the unregistered limit of 8 means desa_09 is dropped.
        MainForm form = ShowFilled(Enumerable.Range(1, 9).Select(i => $"desa_{i:00}").ToArray());

        string script = RunScript(form);

        Assert.Contains("hanya 8 dari 9 file SHP", _shown.Single());
        Assert.Contains("MAP_NAME=\"desa_08\"", script);
        Assert.DoesNotContain("desa_09", script);
    }

    /// <summary>
    /// Each case breaks one field, indexed as in ShowFilled. The last case points FOLDER_SHP at the
    /// root, which holds only peta.tif and peta.png.
    /// </summary>
    [Theory]
    [InlineData(0, "{root}/peta.png", "Pilih file TIFF atau ECW yang valid.")]
    [InlineData(1, "{root}/tidak_ada", "Pilih folder FOLDER_SHP yang valid.")]
    [InlineData(2, " ", "Pilih lokasi FOLDER_MBTILES.")]
    [InlineData(3, "-1", "MAX_ZOOM harus berupa bilangan bulat nol atau lebih.")]
    [InlineData(4, "101", "QUALITYNO harus berupa bilangan bulat antara 1 dan 100.")]
    [InlineData(5, "0", "LEVEL harus berupa bilangan bulat lebih dari nol.")]
    [InlineData(1, "{root}", "Tidak ada file SHP di FOLDER_SHP.")]
    public void Run_BadInput_WarnsAndWritesNoScript(int field, string value, string warning)
    {
        using MainForm form = ShowFilled(["desa_01"]);
        File.WriteAllText(Path.Combine(_root, "peta.png"), string.Empty);
        Ui.All<TextBox>(form).ElementAt(field).Text = value.Replace("{root}", _root);

        Ui.WithDialogs(() => Ui.Click(form, "RUN"), Ui.Accept(_shown));

        Assert.Equal(warning, _shown.Single());
        // Validation must stop before anything is written: no new script and no FOLDER_MBTILES.
        Assert.Empty(Scripts().Except(_scriptsBefore));
        Assert.False(Directory.Exists(Path.Combine(_root, "mbtiles")));
    }

    [Fact]
    public void Run_WhenGlobalMapperCannotStart_ShowsError()
    {
        using MainForm form = ShowFilled(["desa_01"], Path.Combine(_root, "global_mapper.exe"));

        // Two dialogs are answered, the confirmation first and then the error, which is why the
        // error is read from _shown[1].
        Ui.WithDialogs(() => Ui.Click(form, "RUN"), Ui.Accept(_shown), Ui.Accept(_shown));

        Assert.StartsWith("Gagal membuat atau menjalankan script", _shown[1]);
        Assert.True(form.Visible);
    }

    [Fact]
    public void About_ShowsWelcomeWithStatusAndInternetWarning()
    {
        using MainForm form = ShowFilled([], showInternetWarning: true);

        // The welcome dialog's text is joined from all its controls, so one string carries both
        // the status and the warning.
        Ui.WithDialogs(() => Ui.Click(form, "ABOUT"), Ui.Accept(_shown));

        Assert.Contains("BELUM TERDAFTAR", _shown.Single());
        Assert.Contains("Tidak ada koneksi internet", _shown.Single());
    }
}
