using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit.Sdk;

// ConsoleWar started as its users start it, in a terminal: a tmux server of its own, a window of a fixed size,
// and a new HOME (with the .local/share a user's has) and TMPDIR, unless a HOME is handed on to start it again.
sealed class Terminal : IDisposable
{
    /// <summary>
    /// A tmux server per terminal, so tests running at once share no session named game, and
    /// kill-server ends only this one.
    /// </summary>
    private readonly string socket = "consolewar-" + Guid.NewGuid().ToString("N");
    private readonly bool ownHome;
    public string Home { get; }
    public string Temp { get; } = Directory.CreateTempSubdirectory().FullName;

    public Terminal(int width, int height, string? home = null, string? version = null)
    {
        ownHome = home == null;
        Home = home ?? Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(Home, ".local", "share"));
        if (version != null) File.WriteAllText(Path.Combine(Temp, "version.txt"), version);
        // Temp is both the working directory, where version.txt is read, and TMPDIR. The lone ";"
        // separates tmux commands; remain-on-exit keeps the dead pane, so Screen and Ended still
        // work after the game quits.
        Tmux("new-session", "-d", "-s", "game", "-x", $"{width}", "-y", $"{height}", "-c", Temp,
            "env", $"HOME={Home}", $"TMPDIR={Temp}", "dotnet", typeof(LoopStream).Assembly.Location,
            ";", "set-option", "remain-on-exit", "on");
    }

    public void Keys(params string[] keys) => Tmux(new[] { "send-keys", "-t", "game" }.Concat(keys).ToArray());

    /// <summary>
    /// -J joins wrapped lines, so texts longer than a narrow window still match as one line.
    /// </summary>
    public string Screen() => Tmux("capture-pane", "-p", "-J", "-t", "game");

    public bool Ended => Tmux("display-message", "-p", "-t", "game", "#{pane_dead}").Trim() == "1";

    public string Title => Tmux("display-message", "-p", "-t", "game", "#{pane_title}").Trim();

    // Polls until the screen holds every text at once; the machines are shared, so the time-out is generous.
    public string WaitFor(params string[] texts)
    {
        var clock = Stopwatch.StartNew();
        string screen;
        while (!texts.All((screen = Screen()).Contains))
        {
            if (clock.Elapsed > TimeSpan.FromSeconds(120))
                throw new XunitException($"Waited for {string.Join(" | ", texts)}; the screen:\n{screen}");
            Thread.Sleep(100);
        }
        return screen;
    }

    public void Play(int diffculty)
    {
        Keys("p");
        WaitFor("Select Diffculty");
        Keys($"{diffculty}", "Enter");
        WaitFor("Health : 3", "Score : 0", $"Diffculty : {diffculty}");
    }

    // Shoots (S) until the HUD's score reaches the given one.
    public void ShootUntil(int score)
    {
        var clock = Stopwatch.StartNew();
        while (true)
        {
            string screen = Screen();
            var hud = Regex.Match(screen, @"Score : (\d+)");
            // At least the score, since one shot can push it past the target.
            if (hud.Success && int.Parse(hud.Groups[1].Value) >= score) return;
            // A result screen means the game ended before the score was reached.
            if (clock.Elapsed > TimeSpan.FromSeconds(120) || screen.Contains("-- Result --"))
                throw new XunitException($"The score did not reach {score}; the screen:\n{screen}");
            Keys("s");
            Thread.Sleep(100);
        }
    }

    private string Tmux(params string[] args)
    {
        var start = new ProcessStartInfo("tmux") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add("-L");
        start.ArgumentList.Add(socket);
        foreach (var arg in args) start.ArgumentList.Add(arg);
        using var tmux = Process.Start(start)!;
        // Output is read to its end before waiting, so a full pipe cannot hold tmux up.
        string output = tmux.StandardOutput.ReadToEnd();
        tmux.WaitForExit();
        return output;
    }

    public void Dispose()
    {
        Tmux("kill-server");
        // The server goes first, so the game no longer writes into Temp while it is deleted.
        Directory.Delete(Temp, true);
        // A handed-on HOME is left to the terminal that made it.
        if (ownHome) Directory.Delete(Home, true);
    }
}
