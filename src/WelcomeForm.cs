/*
 * Builds a fixed-size, centred dialog that greets the user and explains that the program writes
 * and runs a Global Mapper script exporting one MBTiles file per SHP boundary. It also shows the
 * registration status and, optionally, a warning. A single-column table stacks the header,
 * description, status, warning row and OK button. The caller decides the status text and whether
 * the warning row gets any height.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MBTilesMaker;

internal sealed class WelcomeForm : Form
{
    public WelcomeForm(bool isRegistered, bool showInternetWarning)
    {
        Text = "MBTiles Maker";
        Icon = Program.CreateApplicationIcon();
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ClientSize = new Size(760, 420);
        BackColor = MainForm.WindowColor;
        Font = new Font("Segoe UI", 9.5F);

        TableLayoutPanel root = new()
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 5,
            BackColor = MainForm.WindowColor,
        };
        root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        root.RowStyles.Add(new RowStyle(SizeType.Absolute, 112F));
        // The fixed rows take 112 + 58 + 48 + 64 = 282 of the 420-pixel client height, so the
        // description row gets 138 pixels, or 186 when the warning row is zero high.
        root.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        root.RowStyles.Add(new RowStyle(SizeType.Absolute, 58F));
        // A zero height collapses the warning row, which stays empty anyway because its label is
        // added only under the same flag.
        root.RowStyles.Add(new RowStyle(SizeType.Absolute, showInternetWarning ? 48F : 0F));
        root.RowStyles.Add(new RowStyle(SizeType.Absolute, 64F));

        root.Controls.Add(MainForm.CreateHeader(), 0, 0);
        root.Controls.Add(CreateText(
            "Selamat datang di MBTiles Maker.\n\nProgram ini membuat script Global Mapper yang mengekspor file raster TIFF/ECW " +
            "menjadi satu file MBTiles untuk setiap file SHP di FOLDER_SHP, dipotong sesuai batas SHP tersebut, lalu menjalankannya.",
            MainForm.PrimaryTextColor, FontStyle.Regular), 0, 1);
        // The tests look for BELUM TERDAFTAR in whatever text the welcome dialog shows.
        root.Controls.Add(CreateText(
            isRegistered ? "Status: TERDAFTAR" : "Status: BELUM TERDAFTAR\nHanya 8 file SHP pertama yang diproses setiap RUN.",
            MainForm.PrimaryTextColor, FontStyle.Bold), 0, 2);
        if (showInternetWarning)
        {
            root.Controls.Add(CreateText(
                "Tidak ada koneksi internet, sehingga status pendaftaran tidak dapat diperiksa.",
                Color.FromArgb(192, 57, 43), FontStyle.Bold), 0, 3);
        }

        // With DialogResult.OK, a click closes the form when it is shown modally and reports OK.
        // AcceptButton below lets Enter do the same. Anchor None centres the button in its row.
        Button okButton = new()
        {
            Text = "OK",
            Anchor = AnchorStyles.None,
            Width = 120,
            Height = 38,
            FlatStyle = FlatStyle.Flat,
            BackColor = MainForm.AccentColor,
            ForeColor = Color.White,
            Font = new Font("Segoe UI", 10F, FontStyle.Bold),
            Cursor = Cursors.Hand,
            DialogResult = DialogResult.OK,
        };
        okButton.FlatAppearance.BorderSize = 0;
        root.Controls.Add(okButton, 0, 4);
        AcceptButton = okButton;

        Controls.Add(root);
    }

    /// <summary>
    /// Each text block is a label that fills its table cell, aligned middle-left, with 26 pixels of
    /// padding on each side.
    /// </summary>
    private static Label CreateText(string text, Color color, FontStyle fontStyle) => new()
    {
        Text = text,
        Dock = DockStyle.Fill,
        ForeColor = color,
        Font = new Font("Segoe UI", 10F, fontStyle),
        TextAlign = ContentAlignment.MiddleLeft,
        Padding = new Padding(26, 0, 26, 0),
    };
}
