/*
 * Creates fresh temporary game folders and runs Host.Main with redirected console streams, so
 * tests can script a session and read what it printed. Folder copies the scripts tree and writes
 * PickupScript.ini, KilledInARow builds commands, and Run calls Host.Main on a new folder. Console
 * streams are process-wide, hence parallelization is disabled.
 */
using System;
using System.IO;
using System.Linq;
using GTA;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PickupTests
{
    /// <summary>Starts the stand-in host as the README does, on a copy of the built game folder.</summary>
    public static class Play
    {
        public static string Folder(params string[] ini)
        {
            // Climbs parent directories from the test output folder until the first one containing
            // game/scripts.
            string game = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(game, "game", "scripts"))) game = Path.GetDirectoryName(game);
            game = Path.Combine(game, "game");
            // A GUID name gives each call its own folder.
            string dir = Path.Combine(Path.GetTempPath(), "pickups-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(Path.Combine(game, "scripts"), "*", SearchOption.AllDirectories))
            {
                // Cutting the game prefix keeps the relative path, so files land under
                // dir/scripts.
                string copy = dir + file.Substring(game.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // Settings follow a [variables] header, replacing any copied ini.
            File.WriteAllLines(Path.Combine(dir, "scripts", "PickupScript.ini"), new[] { "[variables]" }.Concat(ini));
            return dir;
        }

        /// <summary>Count peds ("TYPE WEAPON AMMO") in a row from x = 10, 2 apart, killed one a tick.</summary>
        public static string[] KilledInARow(string ped, int count)
        {
            // For count 3, peds stand at x = 10, 12, 14.
            var commands = Enumerable.Range(0, count).Select(i => "ped " + ped + " " + (10 + 2 * i) + " 0").ToList();
            commands.Add("wait 20");
            commands.AddRange(Enumerable.Range(1, count).SelectMany(i => new[] { "kill " + i, "wait 10" }));
            commands.AddRange(new[] { "wait 100", "state" });
            return commands.ToArray();
        }

        /// <summary>Feeds the commands to the host's standard input and returns what it printed.</summary>
        public static string Run(string[] ini, params string[] commands)
        {
            var output = new StringWriter();
            TextReader stdin = Console.In;
            TextWriter stdout = Console.Out;
            // The appended quit ends the session after the last command.
            Console.SetIn(new StringReader(string.Join("\n", commands) + "\nquit\n"));
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, Host.Main(new[] { Folder(ini) }));
            }
            finally
            {
                // Restoring in finally keeps a failed assertion from leaving later tests on
                // redirected streams.
                Console.SetIn(stdin);
                Console.SetOut(stdout);
            }
            return output.ToString();
        }
    }
}
