/*
 * Collects a raster file, a folder of shapefiles, an output folder and three numeric export
 * settings, then writes a .gms batch script and hands it to the executable named by the
 * GlobalMapperPath setting. Main checks registration once over HTTP, shows WelcomeForm, and then
 * passes the same two flags to MainForm. MainForm reuses those flags for the About dialog and to
 * limit how many shapefiles go into the script. On RUN, the inputs are validated in a fixed order
 * and the script is built with one EXPORT_WEB line per shapefile. The script is saved to the
 * Documents folder, the executable is launched with the script path as its argument, and the
 * application exits.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace MBTilesMaker;

/// <summary>
/// Holds the startup sequence and two helpers that the forms also use.
/// </summary>
internal static class Program
{
    [STAThread]
    private static void Main()
    {
        // Both calls must run before the first window is created, which is why they come before
        // the registration check and WelcomeForm.
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        string globalMapperPath = ConfigurationManager.AppSettings["GlobalMapperPath"];
        // The request runs synchronously on the UI thread before any window appears, so startup
        // waits for a response or a failure.
        bool isRegistered = CheckRegistration(ConfigurationManager.AppSettings["RegistrationUrl"], out bool showInternetWarning);
        using (WelcomeForm welcome = new(isRegistered, showInternetWarning))
        {
            // The dialog is modal, so MainForm is not created until the welcome dialog closes.
            welcome.ShowDialog();
        }

        Application.Run(new MainForm(globalMapperPath, isRegistered, showInternetWarning));
    }

    /// <summary>
    /// Registration is a single GET to registrationUrl + "?id=" + the escaped machine name, so a
    /// machine named "PC 01" sends "?id=PC%2001". The body must equal "REGISTERED" exactly,
    /// including case and whitespace; any other body means unregistered with no warning.
    /// </summary>
    internal static bool CheckRegistration(string registrationUrl, out bool showInternetWarning)
    {
        // An out parameter must be assigned on every path, so it starts false and is set to true
        // only when the request itself throws.
        showInternetWarning = false;
        try
        {
            using WebClient client = new();
            return client.DownloadString(registrationUrl + "?id=" + Uri.EscapeDataString(Environment.MachineName)) == "REGISTERED";
        }
        catch (WebException)
        {
            // A WebException covers connection and HTTP status failures; the caller then shows the
            // internet warning and treats the machine as unregistered.
            showInternetWarning = true;
            return false;
        }
    }

    /// <summary>
    /// Draws the icon at runtime: a 32x32 brand-coloured disc inset by 1 px, a white 14 px ring
    /// centred at (16,16), and a white diagonal rising from lower left to upper right.
    /// </summary>
    internal static Icon CreateApplicationIcon()
    {
        Bitmap bitmap = new(32, 32);
        using (Graphics g = Graphics.FromImage(bitmap))
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using SolidBrush brand = new(MainForm.BrandColor);
            g.FillEllipse(brand, 1, 1, 30, 30);
            using Pen line = new(Color.White, 2F);
            g.DrawEllipse(line, 9, 9, 14, 14);
            g.DrawLine(line, 5, 23, 27, 9);
        }

        // GetHicon turns the bitmap into a native icon handle, which Icon.FromHandle wraps.
        return Icon.FromHandle(bitmap.GetHicon());
    }
}

internal sealed class MainForm : Form
{
    /// <summary>
    /// Field initializers create the text boxes and the RUN button before this body runs, so the
    /// defaults and layout helpers below can use them.
    /// </summary>
    public MainForm(string globalMapperPath, bool isRegistered, bool showInternetWarning)
    {
        _globalMapperPath = globalMapperPath;
        _isRegistered = isRegistered;
        _showInternetWarning = showInternetWarning;
        Text = "MBTiles Maker";
        Icon = Program.CreateApplicationIcon();
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.Sizable;
        MaximizeBox = true;
        MinimizeBox = true;
        ClientSize = new Size(760, 650);
        MinimumSize = new Size(700, 620);
        BackColor = WindowColor;
        Font = new Font("Segoe UI", 9.5F);

        // These are only the initial texts; RUN parses and checks them again in TryReadInputs.
        _maxZoom.Text = "21";
        _quality.Text = "85";
        _level.Text = "7";

        // Three stacked rows: a fixed 112 px header, a card that fills the remaining height, and a
        // fixed 78 px footer. At the 650 px client height this leaves 460 px for the card.
        TableLayoutPanel root = new()
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 3,
            BackColor = WindowColor,
        };
        root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        root.RowStyles.Add(new RowStyle(SizeType.Absolute, 112F));
        root.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        root.RowStyles.Add(new RowStyle(SizeType.Absolute, 78F));

        root.Controls.Add(CreateHeader(), 0, 0);
        root.Controls.Add(CreateInputCard(), 0, 1);
        root.Controls.Add(CreateFooter(), 0, 2);

        Controls.Add(root);
    }

    /// <summary>
    /// The panel background is repainted by DrawHeaderPattern, and both labels use a transparent
    /// back colour so the painting shows behind the text.
    /// </summary>
    internal static Control CreateHeader()
    {
        Panel header = new()
        {
            Dock = DockStyle.Fill,
            BackColor = BrandColor,
            Padding = new Padding(34, 10, 24, 8),
        };

        header.Paint += DrawHeaderPattern;

        header.Controls.Add(new Label
        {
            Text = "Cakrawala Geodata Nusantara",
            Dock = DockStyle.Top,
            Height = 42,
            ForeColor = Color.White,
            Font = new Font("Segoe UI", 22F, FontStyle.Bold),
            TextAlign = ContentAlignment.MiddleCenter,
            BackColor = Color.Transparent,
        });
        header.Controls.Add(new Label
        {
            Text = "MBTiles Maker",
            Dock = DockStyle.Top,
            Height = 28,
            ForeColor = Color.FromArgb(192, 211, 235),
            Font = new Font("Segoe UI", 11F),
            TextAlign = ContentAlignment.MiddleCenter,
            BackColor = Color.Transparent,
        });

        return header;
    }

    /// <summary>
    /// Fills the whole client area with a horizontal gradient, then draws faint overlays measured
    /// from the right edge, so the pattern follows the panel as the window is resized.
    /// </summary>
    private static void DrawHeaderPattern(object? sender, PaintEventArgs e)
    {
        // Makes the handler do nothing if it is attached to a control that is not a Panel.
        if (sender is not Panel header) return;
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        using (LinearGradientBrush sky = new(header.ClientRectangle, Color.FromArgb(25, 74, 132), Color.FromArgb(48, 119, 188), 0F))
        {
            g.FillRectangle(sky, header.ClientRectangle);
        }

        using Pen softLine = new(Color.FromArgb(35, 225, 241, 255), 1.2F);

        // The rings share a centre 105 px left of the right edge at mid-height, with diameters 54,
        // 92, 130, 168 and 206 px (54 + i*38).
        int cx = header.ClientSize.Width - 105;
        int cy = header.ClientSize.Height / 2;
        for (int i = 0; i < 5; i++)
        {
            int d = 54 + i * 38;
            g.DrawEllipse(softLine, cx - d / 2, cy - d / 2, d, d);
        }

        for (int i = -2; i <= 2; i++)
        {
            Point start = new(header.ClientSize.Width - 270, cy + i * 27);
            Point end = new(header.ClientSize.Width + 20, cy + i * 27 - 80);
            g.DrawLine(softLine, start, end);
        }
    }

    private Control CreateInputCard()
    {
        Panel card = new()
        {
            Dock = DockStyle.Fill,
            BackColor = CardColor,
            Margin = new Padding(26, 22, 26, 8),
            Padding = new Padding(24, 17, 24, 15),
        };

        // Columns are 165 px for labels, a stretching column for inputs and 104 px for browse
        // buttons. Rows are a 39 px title, six rows sharing the rest, and 68 px for RUN; the row
        // indices 1 to 6 passed below must match those six rows.
        TableLayoutPanel layout = new()
        {
            Dock = DockStyle.Fill,
            ColumnCount = 3,
            RowCount = 8,
            BackColor = CardColor,
        };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 165F));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 104F));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 39F));
        // Each of the six rows gets 100/6 ≈ 16.67 % of the leftover height, so the input rows grow
        // and shrink together.
        for (int i = 1; i <= 6; i++) layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F / 6F));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 68F));

        Label instruction = new()
        {
            Text = "Pilih data dan tentukan parameter ekspor",
            Dock = DockStyle.Fill,
            ForeColor = PrimaryTextColor,
            Font = new Font("Segoe UI Semibold", 11F),
            TextAlign = ContentAlignment.MiddleLeft,
        };
        layout.Controls.Add(instruction, 0, 0);
        layout.SetColumnSpan(instruction, 3);

        // Each call places its controls at the given row index. The raster row receives
        // BrowseRaster as a delegate, while each folder row binds its browse button to the text
        // box passed in.
        AddFileRow(layout, 1, "File TIFF/ECW", _rasterPath, BrowseRaster);
        AddFolderRow(layout, 2, "FOLDER_SHP", _shpFolder);
        AddFolderRow(layout, 3, "FOLDER_MBTILES", _mbtilesFolder);
        AddTextRow(layout, 4, "MAX ZOOM LEVEL", _maxZoom);
        AddTextRow(layout, 5, "JPG QUALITY", _quality);
        AddTextRow(layout, 6, "No OF ZOOM LEVELS", _level);

        _runButton.Text = "RUN";
        // Anchor None centres the button in its cell, and the 3-column span makes that cell the
        // full card width.
        _runButton.Anchor = AnchorStyles.None;
        _runButton.AutoSize = true;
        _runButton.Width = 177;
        _runButton.Height = 60;
        _runButton.FlatStyle = FlatStyle.Flat;
        _runButton.FlatAppearance.BorderSize = 0;
        _runButton.BackColor = AccentColor;
        _runButton.ForeColor = Color.White;
        _runButton.Font = new Font("Segoe UI", 15F, FontStyle.Bold);
        _runButton.Cursor = Cursors.Hand;
        _runButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(24, 91, 181);
        _runButton.Click += RunButton_Click;
        layout.Controls.Add(_runButton, 0, 7);
        layout.SetColumnSpan(_runButton, 3);

        card.Controls.Add(layout);
        return card;
    }

    /// <summary>
    /// Two columns hold the stretching credit block and a fixed 120 px column for ABOUT, inside 26
    /// px side padding that matches the card's margins.
    /// </summary>
    private Control CreateFooter()
    {
        TableLayoutPanel footer = new()
        {
            Dock = DockStyle.Fill,
            BackColor = WindowColor,
            ColumnCount = 2,
            RowCount = 1,
            Padding = new Padding(26, 4, 26, 4),
        };
        footer.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        footer.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120F));
        footer.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));

        TableLayoutPanel credit = new()
        {
            Dock = DockStyle.Fill,
            BackColor = WindowColor,
            ColumnCount = 1,
            RowCount = 3,
        };
        credit.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        // The rows split 28/44/28 %, giving the middle line, which uses the larger font, the most
        // height.
        credit.RowStyles.Add(new RowStyle(SizeType.Percent, 28F));
        credit.RowStyles.Add(new RowStyle(SizeType.Percent, 44F));
        credit.RowStyles.Add(new RowStyle(SizeType.Percent, 28F));

        credit.Controls.Add(CreateFooterLabel("Created 2026 by", 8.5F, FontStyle.Regular), 0, 0);
        credit.Controls.Add(CreateFooterLabel("Raka Wiratama", 11F, FontStyle.Bold), 0, 1);
        credit.Controls.Add(CreateFooterLabel("+620000000000", 8.5F, FontStyle.Regular), 0, 2);

        footer.Controls.Add(credit, 0, 0);

        Button aboutButton = new()
        {
            Text = "ABOUT",
            Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
            Width = 100,
            Height = 30,
            Margin = new Padding(3, 3, 3, 18),
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(64, 64, 64),
            ForeColor = Color.White,
            Font = new Font("Segoe UI", 9.5F, FontStyle.Bold),
            Cursor = Cursors.Hand,
        };
        aboutButton.FlatAppearance.BorderSize = 0;
        // Reopens the welcome dialog with the startup flags, so About shows the same registration
        // state without a new network check. The dialog is modal to the main form.
        aboutButton.Click += (_, _) =>
        {
            using WelcomeForm welcome = new(_isRegistered, _showInternetWarning);
            welcome.ShowDialog(this);
        };
        footer.Controls.Add(aboutButton, 1, 0);

        return footer;
    }

    private static Label CreateFooterLabel(string text, float fontSize, FontStyle fontStyle) => new()
    {
        Text = text,
        Dock = DockStyle.Fill,
        ForeColor = SecondaryTextColor,
        Font = new Font("Segoe UI", fontSize, fontStyle),
        TextAlign = ContentAlignment.MiddleLeft,
        BackColor = WindowColor,
    };

    /// <summary>
    /// Fills one layout row with a label in column 0, a styled text box in column 1 and a browse
    /// button in column 2; the button invokes the given delegate on click.
    /// </summary>
    private static void AddFileRow(TableLayoutPanel layout, int row, string label, TextBox textBox, Action browse)
    {
        AddLabel(layout, row, label);
        StyleTextBox(textBox);
        layout.Controls.Add(textBox, 1, row);
        Button button = CreateBrowseButton();
        button.Click += (_, _) => browse();
        layout.Controls.Add(button, 2, row);
    }

    /// <summary>
    /// Uses the same layout as AddFileRow, but the button opens a folder dialog that writes into
    /// the text box captured by the lambda.
    /// </summary>
    private void AddFolderRow(TableLayoutPanel layout, int row, string label, TextBox textBox)
    {
        AddLabel(layout, row, label);
        StyleTextBox(textBox);
        layout.Controls.Add(textBox, 1, row);
        Button button = CreateBrowseButton();
        button.Click += (_, _) => BrowseFolder(textBox);
        layout.Controls.Add(button, 2, row);
    }

    /// <summary>
    /// There is no browse button here, so column 2 of the row stays empty.
    /// </summary>
    private static void AddTextRow(TableLayoutPanel layout, int row, string label, TextBox textBox)
    {
        AddLabel(layout, row, label);
        StyleTextBox(textBox);
        textBox.Width = 190;
        layout.Controls.Add(textBox, 1, row);
    }

    /// <summary>
    /// Gives all six input boxes a shared look, and each box gets its own Font instance.
    /// </summary>
    private static void StyleTextBox(TextBox textBox)
    {
        textBox.Dock = DockStyle.Fill;
        textBox.Margin = new Padding(0, 13, 12, 5);
        textBox.BorderStyle = BorderStyle.FixedSingle;
        textBox.BackColor = InputColor;
        textBox.ForeColor = PrimaryTextColor;
        textBox.Font = new Font("Segoe UI", 9.5F);
    }

    private static void AddLabel(TableLayoutPanel layout, int row, string text)
    {
        Label label = new()
        {
            Text = text,
            Dock = DockStyle.Fill,
            TextAlign = ContentAlignment.MiddleLeft,
            AutoSize = false,
            ForeColor = PrimaryTextColor,
            Font = new Font("Segoe UI", 9F, FontStyle.Bold),
            Margin = new Padding(0, 4, 8, 4),
        };
        layout.Controls.Add(label, 0, row);
    }

    /// <summary>
    /// Each call returns a new button, and the caller attaches the click handler.
    /// </summary>
    private static Button CreateBrowseButton()
    {
        Button button = new()
        {
            Text = "Pilih...",
            Dock = DockStyle.Fill,
            Margin = new Padding(0, 5, 0, 5),
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(239, 246, 255),
            ForeColor = AccentColor,
            Font = new Font("Segoe UI", 9F, FontStyle.Bold),
            Cursor = Cursors.Hand,
        };
        button.FlatAppearance.BorderColor = Color.FromArgb(202, 219, 241);
        button.FlatAppearance.BorderSize = 1;
        return button;
    }

    /// <summary>
    /// The filter has four entries; the first, which combines all three raster extensions, is
    /// selected by default. The text box changes only when the user confirms with OK.
    /// </summary>
    private void BrowseRaster()
    {
        using OpenFileDialog dialog = new()
        {
            Title = "Pilih file TIFF atau ECW",
            Filter = "File raster (*.tif;*.tiff;*.ecw)|*.tif;*.tiff;*.ecw|File TIFF (*.tif;*.tiff)|*.tif;*.tiff|File ECW (*.ecw)|*.ecw|Semua file (*.*)|*.*",
            CheckFileExists = true,
        };
        if (dialog.ShowDialog(this) == DialogResult.OK) _rasterPath.Text = dialog.FileName;
    }

    /// <summary>
    /// The dialog opens at the current text when that folder exists and with an empty SelectedPath
    /// otherwise. Cancelling leaves the text box unchanged.
    /// </summary>
    private void BrowseFolder(TextBox textBox)
    {
        using FolderBrowserDialog dialog = new()
        {
            SelectedPath = Directory.Exists(textBox.Text) ? textBox.Text : string.Empty,
            ShowNewFolderButton = true,
        };
        if (dialog.ShowDialog(this) == DialogResult.OK) textBox.Text = dialog.SelectedPath;
    }

    /// <summary>
    /// Steps run in order: validate, create the output folder, write the script to Documents,
    /// confirm, launch, exit. Any exception from these steps, including file I/O and process start,
    /// goes to the single catch, and the window stays open for another try.
    /// </summary>
    private void RunButton_Click(object? sender, EventArgs e)
    {
        try
        {
            // TryReadInputs has already shown a warning on failure, so this returns without
            // another message.
            if (!TryReadInputs(out string rasterPath, out string shpFolder, out string mbtilesFolder, out int maxZoom, out int quality, out int level, out string[] shpFiles))
                return;

            // CreateDirectory does nothing if the folder exists and otherwise creates it together
            // with any missing parents.
            Directory.CreateDirectory(mbtilesFolder);
            string scriptFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            if (string.IsNullOrWhiteSpace(scriptFolder))
                throw new InvalidOperationException("Folder Documents tidak dapat ditemukan.");
            Directory.CreateDirectory(scriptFolder);

            // Names follow MBTilesMaker_yyyyMMdd_HHmmss.gms. Two runs within the same second
            // produce the same name, and WriteAllText overwrites the earlier file.
            string scriptPath = Path.Combine(scriptFolder, $"MBTilesMaker_{DateTime.Now:yyyyMMdd_HHmmss}.gms");
            // Unregistered runs keep the first 8 shapefiles in the sorted order from
            // TryReadInputs. For example, 12 files give 8 script lines, and the message below
            // reports 8 of 12.
            string[] filesForScript = _isRegistered ? shpFiles : shpFiles.Take(8).ToArray();
            string script = BuildScript(rasterPath, shpFolder, mbtilesFolder, filesForScript, maxZoom, quality, level);
            // Writes UTF-8 without a byte order mark, so the file begins directly with the script
            // header line.
            File.WriteAllText(scriptPath, script, new UTF8Encoding(false));

            // The limit notice appears only when files were actually dropped; an unregistered run
            // with 8 or fewer files gets the same message as a registered one.
            string message = _isRegistered || shpFiles.Length <= filesForScript.Length
                ? "PROSES AKAN DIJALANKAN"
                : $"SCRIPT BERHASIL DIBUAT\n\nKarena program belum terdaftar, hanya {filesForScript.Length} dari {shpFiles.Length} file SHP yang akan diproses.";
            DialogResult result = MessageBox.Show(message, "MBTiles Maker", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Launch and exit happen only when the dialog returns OK; the script file stays on
            // disk either way.
            if (result == DialogResult.OK)
            {
                StartGlobalMapper(scriptPath);
                // Exits as soon as Process.Start returns; the started program keeps running on its
                // own.
                Application.Exit();
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Gagal membuat atau menjalankan script:\n" + ex.Message, "Terjadi kesalahan", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Every out value gets a default first, so each early return is legal. The checks run in a
    /// fixed order and stop at the first failure, showing a single warning.
    /// </summary>
    private bool TryReadInputs(out string rasterPath, out string shpFolder, out string mbtilesFolder, out int maxZoom, out int quality, out int level, out string[] shpFiles)
    {
        rasterPath = _rasterPath.Text.Trim();
        shpFolder = _shpFolder.Text.Trim();
        mbtilesFolder = _mbtilesFolder.Text.Trim();
        maxZoom = 0;
        quality = 0;
        level = 0;
        shpFiles = [];

        // The raster must exist and end in .tif, .tiff or .ecw, compared case-insensitively, so
        // "MAP.TIF" passes.
        if (!File.Exists(rasterPath) || !new[] { ".tif", ".tiff", ".ecw" }.Contains(Path.GetExtension(rasterPath), StringComparer.OrdinalIgnoreCase))
            return ShowValidationError("Pilih file TIFF atau ECW yang valid.");
        if (!Directory.Exists(shpFolder))
            return ShowValidationError("Pilih folder FOLDER_SHP yang valid.");
        if (string.IsNullOrWhiteSpace(mbtilesFolder))
            return ShowValidationError("Pilih lokasi FOLDER_MBTILES.");
        // NumberStyles.None accepts plain digits only, after Trim removes surrounding spaces: "21"
        // parses, while "-1", "+3" and "2,1" fail.
        if (!int.TryParse(_maxZoom.Text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out maxZoom) || maxZoom < 0)
            return ShowValidationError("MAX_ZOOM harus berupa bilangan bulat nol atau lebih.");
        // Quality must lie in 1 to 100: "85" passes, while "0" and "101" are rejected.
        if (!int.TryParse(_quality.Text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out quality) || quality is < 1 or > 100)
            return ShowValidationError("QUALITYNO harus berupa bilangan bulat antara 1 dan 100.");
        if (!int.TryParse(_level.Text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out level) || level < 1)
            return ShowValidationError("LEVEL harus berupa bilangan bulat lebih dari nol.");

        // Lists .shp files directly in the folder, not in subfolders, sorted by name without
        // extension and ignoring case. This order fixes the order of the script lines and decides
        // which files the unregistered limit keeps.
        shpFiles = Directory.GetFiles(shpFolder, "*.shp", SearchOption.TopDirectoryOnly)
            .OrderBy(path => Path.GetFileNameWithoutExtension(path), StringComparer.OrdinalIgnoreCase)
            .ToArray();
        if (shpFiles.Length == 0)
            return ShowValidationError("Tidak ada file SHP di FOLDER_SHP.");
        return true;
    }

    /// <summary>
    /// Returns false so callers can write return ShowValidationError(...) in one step.
    /// </summary>
    private bool ShowValidationError(string message)
    {
        MessageBox.Show(message, "Input tidak valid", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return false;
    }

    /// <summary>
    /// Emits a header line and one IMPORT of the raster, then one EXPORT_WEB line per shapefile.
    /// Every export line reuses the same zoom, level and quality values and crops to its own
    /// shapefile's polygon.
    /// </summary>
    private static string BuildScript(string rasterPath, string shpFolder, string mbtilesFolder, IEnumerable<string> shpFiles, int maxZoom, int quality, int level)
    {
        // Full paths are normalised to end in exactly one separator. For example, "C:\" trims to
        // "C:" and becomes "C:\" again, and "D:\out" becomes "D:\out\".
        string shapePathWithSeparator = Path.GetFullPath(shpFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string outputPathWithSeparator = Path.GetFullPath(mbtilesFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        StringBuilder script = new();
        script.AppendLine("GLOBAL_MAPPER_SCRIPT VERSION=1.00 ENABLE_PROGRESS=YES");
        script.Append("IMPORT FILENAME=").Append(QuoteScriptValue(rasterPath)).AppendLine();

        foreach (string shapeFile in shpFiles)
        {
            string mapName = Path.GetFileNameWithoutExtension(shapeFile);
            // Output names keep at most the last 11 characters: "AREA_0001_0002" (14 characters)
            // becomes "A_0001_0002", while "BLOK_7" is unchanged. Names that share their last 11
            // characters map to the same .MBTILES path.
            string outputName = mapName.Length > 11 ? mapName.Substring(mapName.Length - 11) : mapName;
            // MAP_NAME carries the full base name, while the file name uses the shortened one.
            script.Append("EXPORT_WEB FILENAME=").Append(QuoteScriptValue(Path.Combine(outputPathWithSeparator, outputName + ".MBTILES")))
                .Append(" TILE_PATH=\"C:\\DRAFT\\\" TYPE=\"MBTILES\"")
                .Append(" MAX_ZOOM_LEVEL=").Append(maxZoom.ToString(CultureInfo.InvariantCulture))
                .Append(" NUM_ZOOM_LEVELS=").Append(level.ToString(CultureInfo.InvariantCulture))
                .Append(" MAP_NAME=").Append(QuoteScriptValue(mapName))
                .Append(" IMAGE_FORMAT=\"JPG\" QUALITY=").Append(quality.ToString(CultureInfo.InvariantCulture))
                .Append(" POLYGON_CROP_FILE=").Append(QuoteScriptValue(Path.Combine(shapePathWithSeparator, mapName + ".SHP")))
                .AppendLine();
        }

        return script.ToString();
    }

    /// <summary>
    /// Wraps the value in double quotes and doubles any embedded quote, so a"b becomes "a""b".
    /// </summary>
    private static string QuoteScriptValue(string value) => "\"" + value.Replace("\"", "\"\"") + "\"";

    /// <summary>
    /// Starts the configured executable directly, with UseShellExecute false, from its own
    /// directory, passing the quoted script path as the sole argument. A null Process raises an
    /// exception that RunButton_Click reports. Disposing the Process object releases the handle
    /// without stopping the child process.
    /// </summary>
    private void StartGlobalMapper(string scriptPath)
    {
        ProcessStartInfo info = new()
        {
            FileName = _globalMapperPath,
            WorkingDirectory = Path.GetDirectoryName(_globalMapperPath),
            Arguments = "\"" + scriptPath + "\"",
            UseShellExecute = false,
        };
        using Process? process = Process.Start(info);
        if (process is null) throw new InvalidOperationException("Global Mapper tidak berhasil dijalankan.");
    }

    /// <summary>
    /// These values come from Main and stay fixed for the form's lifetime.
    /// </summary>
    private readonly string _globalMapperPath;
    private readonly bool _isRegistered;
    private readonly bool _showInternetWarning;
    /// <summary>
    /// TryReadInputs reads these input boxes, which the initializers create before the constructor
    /// body runs.
    /// </summary>
    private readonly TextBox _rasterPath = new();
    private readonly TextBox _shpFolder = new();
    private readonly TextBox _mbtilesFolder = new();
    private readonly TextBox _maxZoom = new();
    private readonly TextBox _quality = new();
    private readonly TextBox _level = new();
    private readonly Button _runButton = new();

    /// <summary>
    /// Shared palette for the form. The internal colours are visible to other types in the
    /// assembly, and Program uses BrandColor for the icon.
    /// </summary>
    internal static readonly Color WindowColor = Color.FromArgb(242, 246, 252);
    internal static readonly Color BrandColor = Color.FromArgb(31, 82, 143);
    private static readonly Color CardColor = Color.White;
    private static readonly Color InputColor = Color.FromArgb(249, 251, 255);
    internal static readonly Color AccentColor = Color.FromArgb(35, 112, 214);
    internal static readonly Color PrimaryTextColor = Color.FromArgb(35, 48, 67);
    private static readonly Color SecondaryTextColor = Color.FromArgb(103, 120, 143);
}
