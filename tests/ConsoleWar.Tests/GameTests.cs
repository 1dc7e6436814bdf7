using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using NAudio.Wave;
using Xunit;

// What a player does with the game, each through the built program in a terminal.
public class GameTests
{
    /// <summary>
    /// Lines joined by \n as capture-pane prints them; tests put "Points : N\n" in front because
    /// that line sits right above the menu.
    /// </summary>
    private const string Menu = "P: Play\nH: How to play\nC: Credits\nR: Reset Stats\nX: Exit";

    [Fact]
    public void StartSetsTheTitleAndShowsTheVersionFromVersionTxt()
    {
        // The version goes into version.txt in the game's working folder, which the title line
        // then shows.
        using var terminal = new Terminal(80, 25, version: "2.5");

        terminal.WaitFor("ConsoleWar (Version 2.5) - Press any key to play.");
        Assert.Equal("ConsoleWar", terminal.Title);
    }

    [Fact]
    public void MenuShowsHowToPlayAndCreditsKeepsTheMenuOnOtherKeysAndExits()
    {
        using var terminal = new Terminal(80, 25);
        // Any key leaves the title screen for the menu.
        terminal.Keys("Enter");
        terminal.WaitFor("Points : 0\n" + Menu);

        terminal.Keys("h");
        terminal.WaitFor("A - Left\nD - Right\nS - Shoot", "Gray - touch it with your character or shoot to kill.");
        terminal.Keys("Enter");
        terminal.WaitFor(Menu);
        terminal.Keys("c");
        terminal.WaitFor("ConsoleWar by GalleLix");
        terminal.Keys("Enter");
        terminal.WaitFor(Menu);
        // Q is no menu key, so the menu stays and the H after it still opens How to play.
        terminal.Keys("q", "h");
        terminal.WaitFor("A - Left");
        terminal.Keys("Enter");
        terminal.WaitFor(Menu);
        terminal.Keys("x");

        // Up to 600 polls of 100 ms, a minute, for the pane to die; remain-on-exit keeps the dead
        // pane around to ask.
        for (int i = 0; i < 600 && !terminal.Ended; i++) Thread.Sleep(100);
        Assert.True(terminal.Ended);
    }

    [Fact]
    public void DiffcultyAbove15AsksAgainAndTextGoesBackToTheMenu()
    {
        using var terminal = new Terminal(80, 25);
        terminal.Keys("Enter");
        terminal.WaitFor(Menu);
        terminal.Keys("p");
        terminal.WaitFor("Select Diffculty");

        // 16 is one above the maximum of 15; the text that follows is not a number and leads back
        // to the menu.
        terminal.Keys("16", "Enter");
        terminal.WaitFor("Maxmium of diffculty is 15!\nSelect Diffculty (1 : Easy. Maxmium is 15.)");
        terminal.Keys("abc", "Enter");
        terminal.WaitFor(Menu);
    }

    [Fact]
    public void AGameShowsItsHudAndEndsAtTheResultWhenMonstersGetThrough()
    {
        using var terminal = new Terminal(40, 20);
        terminal.Keys("Enter");
        terminal.WaitFor(Menu);

        // No keys are sent while playing, so monsters get through and the score stays 0.
        terminal.Play(7);
        terminal.WaitFor("-- Result --\nScore : 0\nDiffculty : 7.");
        terminal.Keys("Enter");
        terminal.WaitFor(Menu);
    }

    [Fact]
    public void AShotKillsAMonsterScoresAndPlaysTheExplosionWhileTheMusicRuns()
    {
        using var terminal = new Terminal(2, 50);
        terminal.Keys("Enter");
        terminal.WaitFor("X: Exit");
        terminal.Play(1);
        terminal.Keys("a");

        terminal.ShootUntil(1);
        // The music speaker's data length is taken now, so the second of sleep must show it still
        // growing.
        long music = DataLength("ConsoleWar-speaker2.wav");
        Thread.Sleep(1000);

        terminal.WaitFor("Health :");
        Assert.False(terminal.Ended);
        Assert.True(DataLength("ConsoleWar-speaker1.wav") > 0);
        Assert.True(DataLength("ConsoleWar-speaker2.wav") > music);

        long DataLength(string speaker)
        {
            using var file = File.Open(Path.Combine(terminal.Temp, speaker), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var wave = new WaveFileReader(file);
            return wave.Length;
        }
    }

    [Fact]
    public void PointsAreEarnedAtEveryDiffcultyWithoutRoundingSavedAcrossRunsAndReset()
    {
        using var first = new Terminal(2, 50);
        first.Keys("Enter");
        first.WaitFor("X: Exit");
        first.Play(13);
        first.Keys("a");
        // The HUD may pass 5, so the real score is read from the result screen.
        first.ShootUntil(5);
        int score = ResultScore(13);
        first.Keys("Enter");
        // Points are the score over 3 at difficulty 13, unrounded: a score of 5 shows as 5 / 3.0.
        first.WaitFor($"Points : {score / 3.0}\n" + Menu);

        first.Play(10);
        first.Keys("a");
        first.ShootUntil(1);
        int fewer = ResultScore(10);
        first.Keys("Enter");
        // A difficulty 10 game adds its score over 6 to the saved points.
        string points = $"Points : {score / 3.0 + fewer / 6.0}\n";
        first.WaitFor(points + Menu);
        first.Keys("x");

        // The same HOME makes the new run read the saved points.
        using var again = new Terminal(2, 50, first.Home);
        again.Keys("Enter");
        again.WaitFor(points + Menu);
        again.Keys("r");
        again.WaitFor("Are you sure? (y to reset)");
        again.Keys("n");
        again.WaitFor(points + Menu);
        again.Keys("r");
        again.WaitFor("Are you sure? (y to reset)");
        again.Keys("y");
        again.WaitFor("Points : 0\n" + Menu);

        using var last = new Terminal(2, 50, first.Home);
        last.Keys("Enter");
        last.WaitFor("Points : 0\n" + Menu);

        // Takes the score from the result screen whose difficulty line matches.
        int ResultScore(int diffculty) =>
            int.Parse(Regex.Match(first.WaitFor("-- Result --"), $@"Score : (\d+)\nDiffculty : {diffculty}\.").Groups[1].Value);
    }
}
