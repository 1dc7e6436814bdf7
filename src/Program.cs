/*
 * Runs a console shooter: the saved point total is loaded, a menu repeats via the start label
 * until P picks a difficulty, and the game loop then redraws and advances the player, red and gray
 * monsters and shots on schedules keyed to the count tick. Local functions share this state
 * through closures. At zero health the score becomes saved points, the state is reset and control
 * returns to the menu.
 */
using ConsoleWar;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

internal class Program // WHAT THE HELL! im soooo sorry, but my code's so messy....
{
    static async Task Main(string[] args)
    {
        // Upgrade carries user settings over from an earlier install and Save writes them, so
        // Points survives between runs.
        ConsoleWar.Settings1.Default.Upgrade();
        ConsoleWar.Settings1.Default.Save();
        double points = ConsoleWar.Settings1.Default.Points;
        // version.txt must hold a plain number, because double.Parse throws otherwise and this
        // runs outside the menu's try block.
        double version = 1.0; // keep 1.0 if theres no version.txt file.
        Assembly assembly = Assembly.GetExecutingAssembly();
        Stream mp3 = assembly.GetManifestResourceStream("ConsoleWar.exp.mp3");
        Stream bgm = assembly.GetManifestResourceStream("ConsoleWar.bgm.wav");
        DirectSoundOut speaker = new DirectSoundOut();
        DirectSoundOut BGMSpeaker = new DirectSoundOut();

        // Each call rewinds the shared MP3 stream and re-Inits the effect output with a fresh
        // reader, so every hit restarts the sound.
        void Sound(Stream mp3)
        {
            mp3.Position = 0;
            speaker.Init(new WaveChannel32(new Mp3FileReader(mp3)));
            speaker.Play();
        }

        void BGMplay()
        {
            bgm.Position = 0;
            // LoopStream keeps the music playing until the output is stopped.
            BGMSpeaker.Init(new WaveChannel32(new LoopStream(new WaveFileReader(bgm))));
            BGMSpeaker.Play();
        }

        void BGMstop()
        {
            speaker.Stop();
        }

        if (File.Exists("version.txt"))
        {
            version = double.Parse(File.ReadAllText("version.txt"));
        }

        Console.ResetColor();
        Console.Clear();
        Console.Title = "ConsoleWar";

        if (OperatingSystem.IsWindows())
        {
            SetConsoleBufferSize();
        }

        Console.WriteLine($"ConsoleWar (Version {version}) - Press any key to play.");
        Console.ReadKey();

        // aModify is held true while the shot list is rebuilt, and KeyPress adds no shot while it
        // is set.
        bool monsterModify = false;
        bool aModify = false; // ammo is modifing?
        bool strongMonsterModify = false;
        Console.Clear();
        // count is the tick clock, raised by 5 each pass, and every spawn and movement schedule is
        // a modulus of it.
        int plrX = 0;
        int score = 0; // score
        int playerHealth = 3;
        double count = 0;
        int diffculty = 1;
        int mDif = 15;

        // monster stuff
        List<Point> monsters = new List<Point>();
        // The new* and *Copies lists are filled during a step and then swapped in, so no list is
        // changed while it is being iterated.
        List<Point> newMonsters = new List<Point>();
        List<Point> Ammos = new List<Point>();
        List<Point> AmmoCopies = new List<Point>();
        // The AmmoTouch lists hold monsters a shot reached, and the next movement tick removes and
        // scores them.
        List<Point> AmmoTouch = new List<Point>();
        List<Point> AmmoTouchStrong = new List<Point>();
        List<Point> strongMonsters = new List<Point>(); // strong monsters
        List<Point> newStrongMonsters = new List<Point>();

        if (OperatingSystem.IsWindows()) 
        {
            SetConsoleBufferSize();
        }

        // Matching the buffer to the window keeps BufferWidth and BufferHeight equal to the
        // visible area, which all drawing rows are based on.
        [System.Runtime.Versioning.SupportedOSPlatform("windows")]
        void SetConsoleBufferSize()
        {
            Console.SetBufferSize(Console.WindowWidth, Console.WindowHeight);
        }

        // Re-prompts recursively until the number is 1 to mDif; non-numeric text or a null line
        // throws, and the menu's catch prints Error and returns to the menu.
        void SetDiffculty()
        {
            Console.WriteLine($"Select Diffculty (1 : Easy. Maxmium is {mDif}.)");
            string? text = Console.ReadLine();
            if (text != null)
            {
                int dif = int.Parse(text);
                if (dif >= 1 && dif <= mDif)
                {
                    diffculty = dif;
                }
                else
                {
                    Console.WriteLine($"Maxmium of diffculty is {mDif}!");
                    SetDiffculty();
                }
            }
            else { throw new NullReferenceException(); }
        }

        // A and D move within columns 0 to BufferWidth - 1, and S fires from the player's row.
        void KeyPress(ConsoleKeyInfo key)
        {
                if (key.Key == ConsoleKey.A && plrX >= 1)
                {
                    plrX--;
                }
                else if (key.Key == ConsoleKey.D && plrX < Console.BufferWidth - 1)
                {
                    plrX++;
                }
                else if (key.Key == ConsoleKey.S && !aModify)
                {
                    aModify = true;
                    Ammos.Add(new Point(plrX, Console.BufferHeight - 2));
                    aModify = false;
                }
            }

        // Only P falls through to the game; X exits and every other key jumps back here.
        start:
        try // oh god. whyyy did i make the code like this? LMAOOOO
        {
        Console.Clear();
        Console.WriteLine($"ConsoleWar\nPoints : {points}\nP: Play\nH: How to play\nC: Credits\nR: Reset Stats\nX: Exit");
        ConsoleKeyInfo inp = Console.ReadKey();
        if (inp.Key == ConsoleKey.P)
           {
                SetDiffculty();
            } 
        else if (inp.Key == ConsoleKey.H)
        {
            Console.Clear();
            Console.WriteLine("A - Left\nD - Right\nS - Shoot\n");
            Console.WriteLine("ConsoleWar - Monsters\nRed - just shoot to kill.\nGray - touch it with your character or shoot to kill.\nPress any key to leave...");
                Console.ReadKey();
                goto start;
            }
        else if (inp.Key == ConsoleKey.X)
        {
            Environment.Exit(0);
        }
        else if (inp.Key == ConsoleKey.C)
        {
            Console.Clear();
            Console.WriteLine("ConsoleWar by GalleLix\n\nAudios:\n'Small Explosion' Sound Effect by Jordan Vale from pixabay\nBGM : 'Hello, game world' by GalleLix\n\nPress Any key to leave...");
            Console.ReadKey();
        goto start;
        }
        else if (inp.Key == ConsoleKey.R)
        {
        Console.Clear();
        Console.WriteLine("Are you sure? (y to reset)");
            ConsoleKeyInfo cinp = Console.ReadKey();
            if (cinp.Key == ConsoleKey.Y)
            {
                ConsoleWar.Settings1.Default.Points = 0;
                points = 0;
                ConsoleWar.Settings1.Default.Save();
            }
        goto start;
        }
        else
        {
            goto start;
        }
        }
        catch
        {
            Console.WriteLine("Error.");
            goto start;
        }

        plrX = Console.WindowWidth / 2;


        BGMplay();
        while (true) 
        {
            // Everything is redrawn from scratch each pass, so draw order decides what ends up on
            // top.
            Console.Clear();

            // Keys are polled several times per pass, one key each time, so presses are handled
            // between drawing and delays.
            if (Console.KeyAvailable)
            {
                KeyPress(Console.ReadKey());
            }

            if (playerHealth <= 0)
            {
                break; // nooo! you fail to zave the wowld.TwT
            }

            if (OperatingSystem.IsWindows())
            {
                SetConsoleBufferSize();
            }

            if (Console.KeyAvailable)
            {
                KeyPress(Console.ReadKey());
            }

            //player

            Console.BackgroundColor = ConsoleColor.Green; // se - green
            // The player is a green cell on row BufferHeight - 2, where shots start and where gray
            // monsters touch it.
            Console.SetCursorPosition(plrX, Console.BufferHeight - 2);
            Console.Write(' ');

            Console.BackgroundColor = ConsoleColor.DarkBlue;
            Console.SetCursorPosition(plrX, Console.BufferHeight - 3);
            Console.Write('↑');

            Console.SetCursorPosition(plrX, Console.BufferHeight - 4);
            Console.Write('↑');

            // monsters

            Console.BackgroundColor = ConsoleColor.Red;
            foreach (Point m in monsters)
            {
                Console.SetCursorPosition(m.X, m.Y);
                Console.Write('-');
            }

            Console.BackgroundColor = ConsoleColor.Blue;
            foreach (var m in Ammos)
            {
                Console.SetCursorPosition(m.X, m.Y);
                Console.Write('↑');
            }

            Console.BackgroundColor = ConsoleColor.Gray;
            foreach (var m in strongMonsters)
            {
                Console.SetCursorPosition(m.X, m.Y);
                Console.Write('-');
            }

            Console.ResetColor();

            Console.SetCursorPosition(0, 0);



            Console.WriteLine($"Health : {playerHealth}\r\nScore : {score}\r\nDiffculty : {diffculty}");

            // The else-if chain allows at most one of red spawn, gray spawn or shot advance per
            // pass. With integer division at diffculty 15 the gray interval is 126, and since
            // count moves in steps of 5 it matches only every 630.
            if (count % (1500 / diffculty) == 0)
            {
                // Random.Next excludes its upper bound, so the rightmost column never spawns.
                monsters.Add(new Point(new Random().Next(0, Console.BufferWidth - 1), 0));
            }

            else if (count % (1900 / diffculty) == 0) 
            {
                strongMonsters.Add(new Point(new Random().Next(0, Console.BufferWidth - 1), 0));
            }

            else if (count % 100 == 0 && !aModify)
            {
                aModify = true;

                // Every 100 count, a shot in a monster's column and within one row of it records
                // that monster as hit and is dropped; other shots move up a row, and those on row
                // 0 vanish.
                var normalMonsters = new List<Point>(monsters);
                var strongMonstersCopy = new List<Point>(strongMonsters);

                foreach (Point m in Ammos)
                {
                    var goingAmmo = true;

                    foreach (var n in normalMonsters)
                    {
                        if (n.Y == m.Y - 1 || n.Y == m.Y || n.Y == m.Y + 1)
                        {
                            if (n.X == m.X)
                            {
                                goingAmmo = false;
                                AmmoTouch.Add(n);
                            }
                        }
                    }

                    foreach (var n in strongMonstersCopy)
                    {
                        if (n.Y == m.Y - 1 || n.Y == m.Y || n.Y == m.Y + 1)
                        {
                            if (n.X == m.X)
                            {
                                goingAmmo = false;
                                AmmoTouchStrong.Add(n);
                            }
                        }
                    }


                    if (goingAmmo && m.Y != 0)
                        AmmoCopies.Add(new(m.X, m.Y - 1));
                }

                Ammos.Clear();
                Ammos = AmmoCopies;
                AmmoCopies = new List<Point>();
                aModify = false;
            }

            // At diffculty 1 monsters move every 150 count, or 30 passes; at 15 they move every
            // 10, or 2 passes.
            if (count % (150 / diffculty) == 0)
            {
                if (!strongMonsterModify)
                {

                    // Exists keeps a monster recorded by two shots from being removed and scored
                    // twice.
                    foreach (var p in AmmoTouchStrong)
                    {
                        if (strongMonsters.Exists(t => t == p))
                        {
                            strongMonsters.Remove(p);
                            score++;
                        }
                    }

                    AmmoTouchStrong.Clear();
                    strongMonsterModify = true;
                    // A gray monster on the player's cell is dropped unscored, which is the touch
                    // kill; one on the bottom row costs health instead of moving, and the break
                    // leaves later ones uncopied.
                    foreach (var m in strongMonsters)
                    {
                        bool empty = true;
                        Point plrPos = new Point(plrX, Console.BufferHeight - 2);
                        if (plrPos.Y == m.Y && plrPos.X == m.X)
                        {
                            empty = false;
                        }
                        if (empty)
                        {
                            if (m.Y != Console.BufferHeight - 1)
                                newStrongMonsters.Add(new(m.X, m.Y + 1));
                            else
                            {
                                playerHealth--;
                                if (playerHealth <= 0) break;
                            }
                        }
                    }

                    strongMonsters.Clear();
                    strongMonsters = newStrongMonsters;
                    newStrongMonsters = new List<Point>();

                    strongMonsterModify = false;
                }

                if (Console.KeyAvailable)
                {
                    KeyPress(Console.ReadKey());
                }

                // This 25 ms pause only happens on movement ticks.
                await Task.Delay(25);

                if (Console.KeyAvailable)
                {
                    KeyPress(Console.ReadKey());
                }

                if (!monsterModify)

                {

                    // Only red hits play the explosion sound.
                    foreach (var p in AmmoTouch)
                    {
                        if (monsters.Exists(t => t == p))
                        {
                            monsters.Remove(p);
                            score++;
                            Sound(mp3);
                        }
                    }

                    AmmoTouch.Clear();
                    monsterModify = true;
                    foreach (var m in monsters)
                    {
                        // Red monsters ignore the player; one whose next row would equal
                        // WindowHeight, which matches BufferHeight once resized, is removed with a
                        // health loss.
                        if (m.Y + 1 != Console.WindowHeight)
                            newMonsters.Add(new(m.X, m.Y + 1));
                        else
                            playerHealth--;
                    }

                    monsters.Clear();
                    monsters = newMonsters;
                    newMonsters = new List<Point>();
                    monsterModify = false;

                }

            }

                    if (Console.KeyAvailable)
                    {
                        KeyPress(Console.ReadKey());
                    }

                // With a 5 ms pause and count raised by 5, count roughly follows elapsed
                // milliseconds, not counting drawing or the movement pause.
                await Task.Delay(5);

            count = count + 5;

        }

        BGMstop();
        BGMSpeaker.Stop();

        // after play
        Console.Clear();

        Console.WriteLine("-- Result --");
        Console.WriteLine($"Score : {score}\nDiffculty : {diffculty}.");
        Console.WriteLine("game over\npress enter to go to menu");

        // The cast avoids integer division, and harder games weigh more: score 10 gives 10 / 15 ≈
        // 0.67 points at diffculty 1 and 10 at diffculty 15.
        double extra = (double)score / (mDif + 1 - diffculty);
        points += extra;

        // Points are saved right away, so the total survives even if the menu later exits with X.
        ConsoleWar.Settings1.Default.Points = points;
        ConsoleWar.Settings1.Default.Save();

        // before goto
            ConsoleKeyInfo inpt;
            do
            {
                inpt = Console.ReadKey();

            }
            while (inpt.Key != ConsoleKey.Enter);

        // State is reset for the next game; count is not, so spawn timing continues from where it
        // stopped.
        playerHealth = 3;
        score = 0;
        diffculty = 1;
        monsters.Clear();
        newMonsters.Clear();
        strongMonsters.Clear();
        newStrongMonsters.Clear();
        Ammos.Clear();
        AmmoCopies.Clear();
        AmmoTouchStrong.Clear();
        AmmoTouch.Clear();

        goto start;
    }
}
