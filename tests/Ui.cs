using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MBTilesMaker.Tests;

/// <summary>Drives the program's windows the way a user does, answering its modal dialogs from a timer.</summary>
internal static class Ui
{
    /// <summary>
    /// The stubs folder sits four levels above the test output folder.
    /// </summary>
    internal static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));

    /// <summary>Runs a user action; each window that it opens is handed, in turn, to the next answer.</summary>
    internal static void WithDialogs(Action action, params Action<Form>[] answers)
    {
        // Windows already open are never answered, only those the action opens.
        HashSet<Form> seen = [.. Application.OpenForms.Cast<Form>()];
        int next = 0;
        using System.Windows.Forms.Timer timer = new() { Interval = 300 };
        timer.Tick += (_, _) =>
        {
            // The last visible unseen form is the one opened most recently.
            Form? top = Application.OpenForms.Cast<Form>().LastOrDefault(form => form.Visible && !seen.Contains(form));
            // Once all answers are used, further windows are left alone. The Assert below fails if
            // fewer windows appeared than answers.
            if (top is null || next == answers.Length) return;
            seen.Add(top);
            answers[next++](top);
        };
        timer.Start();
        action();
        Assert.Equal(answers.Length, next);
    }

    /// <summary>The text a window shows: a message box's message, else the text of all its controls.</summary>
    internal static string Shown(Form form) =>
        form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(form) as string
        ?? string.Join("\n", All<Control>(form).Select(control => control.Text));

    internal static Action<Form> Accept(List<string> shown) => form =>
    {
        shown.Add(Shown(form));
        ((Button)form.AcceptButton!).PerformClick();
    };

    internal static IEnumerable<T> All<T>(Control parent) where T : Control =>
        parent.Controls.Cast<Control>().SelectMany(child => All<T>(child).Prepend(child)).OfType<T>();

    internal static void Click(Control parent, string text, int index = 0) =>
        All<Button>(parent).Where(button => button.Text == text).ElementAt(index).PerformClick();

    /// <summary>Waits for a line to be added to a file after its first <paramref name="skip"/> lines.</summary>
    internal static string? WaitForLine(string path, int skip)
    {
        // Up to 100 reads 100 ms apart, about 10 seconds, then null.
        for (int i = 0; i < 100; i++, Thread.Sleep(100))
        {
            string? line = File.Exists(path) ? File.ReadLines(path).Skip(skip).FirstOrDefault() : null;
            if (line is not null) return line;
        }
        return null;
    }
}

/// <summary>The registration server stand-in from stubs/, running while the test uses it.</summary>
internal sealed class RegistrationServer : IDisposable
{
    private readonly Process _process = Process.Start("python3", "\"" + Path.Combine(Ui.Stubs, "registration_server") + "\"");

    public RegistrationServer()
    {
        // Waits up to about 10 seconds for port 8765 to accept. If it never does, it returns
        // anyway.
        for (int i = 0; i < 100; i++, Thread.Sleep(100))
        {
            try
            {
                using TcpClient client = new("localhost", 8765);
                return;
            }
            catch (SocketException)
            {
            }
        }
    }

    public void Dispose()
    {
        // Waiting for exit frees port 8765 before the next server starts.
        _process.Kill();
        _process.WaitForExit();
        _process.Dispose();
    }
}
