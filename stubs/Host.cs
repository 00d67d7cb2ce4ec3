// Stand-in for the game that hosts the script hook: `mono HookStandIn.exe GAMEFOLDER` loads each
// GAMEFOLDER/scripts/*.net.dll, creates its Script classes, then runs typed commands (README.md).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GTA.Native;

namespace GTA
{
    public static class Host
    {
        private const string Usage = "usage: ped TYPE WEAPON AMMO X Y | kill N | shoot N TICKS | give WEAPON AMMO | select WEAPON"
            + " | move X Y | health H | press KEY | release KEY | anim SET NAME TIME | wait MS | state | quit";

        private class Clock
        {
            public double Due;
            public int Interval;
            public Action Fire;
        }

        private static readonly List<Clock> clocks = new List<Clock>();
        private static double now;

        internal static TextWriter Out = Console.Out;

        /// <summary>The scripts created at the start, for code that calls their public members.</summary>
        public static readonly List<Script> Scripts = new List<Script>();

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: HookStandIn.exe GAMEFOLDER");
                return 2;
            }
            Load(args[0], Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                Run(line);
            return 0;
        }

        /// <summary>Lays a new world with the player at (0, 0), then creates every script in the folder.</summary>
        public static void Load(string gameFolder, TextWriter output)
        {
            Out = output;
            World.Clear();
            clocks.Clear();
            Scripts.Clear();
            Game.Pressed.Clear();
            now = 0;
            Game.InstallFolder = Path.GetFullPath(gameFolder);
            Game.LocalPlayer = new Player(World.AddPed(PedType.PLAYER, new Vector3(0, 0, 0)));
            foreach (string dll in Directory.GetFiles(Path.Combine(Game.InstallFolder, "scripts"), "*.net.dll").OrderBy(f => f))
            {
                Script.LoadingIni = dll.Substring(0, dll.Length - ".net.dll".Length) + ".ini";
                foreach (Type type in Assembly.LoadFrom(dll).GetTypes().Where(t => t.IsPublic && t.IsSubclassOf(typeof(Script))))
                {
                    var script = (Script)Activator.CreateInstance(type);
                    Scripts.Add(script);
                    Schedule(script.Interval, () =>
                    {
                        script.RaiseTick();
                        // A ped set shooting by the shoot command stays shooting for that many
                        // ticks, counted down once per loaded script's tick. In the game,
                        // isShooting reports actual firing.
                        foreach (Ped ped in World.Peds.Where(p => p.ShootTicks > 0)) ped.ShootTicks--;
                    });
                    Out.WriteLine("loaded " + type.Name);
                }
            }
        }

        /// <summary>Fires every interval ms from now; the returned action cancels it.</summary>
        internal static Action Schedule(int interval, Action fire)
        {
            var clock = new Clock { Due = now + interval, Interval = Math.Max(1, interval), Fire = fire };
            clocks.Add(clock);
            return () => clocks.Remove(clock);
        }

        /// <summary>Runs the game for ms real milliseconds, firing each tick and timer when it is due.</summary>
        private static void Wait(int ms)
        {
            var watch = Stopwatch.StartNew();
            double start = now, end = now + ms;
            while (true)
            {
                Clock next = null;
                foreach (Clock clock in clocks)
                    if (next == null || clock.Due < next.Due) next = clock;
                if (next == null || next.Due > end) break;
                now = next.Due;
                next.Due += next.Interval;
                int ahead = (int)(now - start - watch.ElapsedMilliseconds);
                if (ahead > 0) Thread.Sleep(ahead);
                next.Fire();
            }
            now = end;
            int rest = (int)(end - start - watch.ElapsedMilliseconds);
            if (rest > 0) Thread.Sleep(rest);
        }

        public static void Run(string line)
        {
            string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            Ped player = Game.LocalPlayer.Character;
            Ped ped = null;
            Weapon weapon;
            PedType type;
            int n, m;
            float x, y;
            switch (w[0] + " " + (w.Length - 1))
            {
                case "ped 5":
                    if (!Enum.TryParse(w[1], out type) || !Enum.TryParse(w[2], out weapon) || !Number(w[3], out n) || !Float(w[4], out x) || !Float(w[5], out y)) break;
                    ped = World.AddPed(type, new Vector3(x, y, 0));
                    ped.Give(weapon, n);
                    ped.CurrentType = weapon;
                    Out.WriteLine("ped " + ped.Number);
                    return;
                case "kill 1":
                    if (!Number(w[1], out n) || (ped = World.Peds.FirstOrDefault(p => p.Number == n)) == null) break;
                    ped.Health = 0;
                    return;
                case "shoot 2":
                    if (!Number(w[1], out n) || !Number(w[2], out m) || (ped = World.Peds.FirstOrDefault(p => p.Number == n)) == null) break;
                    ped.ShootTicks = m;
                    return;
                case "give 2":
                    if (!Enum.TryParse(w[1], out weapon) || !Number(w[2], out n)) break;
                    player.Give(weapon, n);
                    player.CurrentType = weapon;
                    return;
                case "select 1":
                    if (!Enum.TryParse(w[1], out weapon) || (weapon != Weapon.Unarmed && !player.Held.ContainsKey(weapon))) break;
                    player.CurrentType = weapon;
                    return;
                case "move 2":
                    if (!Float(w[1], out x) || !Float(w[2], out y)) break;
                    player.Position = new Vector3(x, y, 0);
                    return;
                case "health 1":
                    if (!Number(w[1], out n)) break;
                    player.Health = n;
                    return;
                case "press 1":
                case "release 1":
                    GameKey gameKey;
                    Keys key;
                    string name = Enum.TryParse(w[1], out gameKey) ? gameKey.ToString() : Enum.TryParse(w[1], out key) ? key.ToString() : null;
                    if (name == null) break;
                    if (w[0] == "press") Game.Pressed.Add(name); else Game.Pressed.Remove(name);
                    return;
                case "anim 3":
                    if (!Float(w[3], out x)) break;
                    player.AnimSet = w[1];
                    player.AnimName = w[2];
                    player.AnimTime = x;
                    return;
                case "wait 1":
                    if (!Number(w[1], out n)) break;
                    Wait(n);
                    return;
                case "state 0":
                    State();
                    return;
            }
            Out.WriteLine(Usage);
        }

        private static bool Number(string s, out int value)
        {
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) && value >= 0;
        }

        private static bool Float(string s, out float value)
        {
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        private static string Values(SortedDictionary<string, string> values)
        {
            return string.Concat(values.Select(v => " " + v.Key + "=" + v.Value));
        }

        private static void State()
        {
            foreach (Ped ped in World.Peds)
            {
                Out.WriteLine("{0} {1} at {2} health {3} holding {4}{5}{6}", ped.Number == 0 ? "player" : "ped " + ped.Number,
                    ped.PedType, ped.Position, ped.Health, ped.CurrentType,
                    string.Concat(ped.Held.Select(h => string.Format("; {0} ammo {1} clip {2}", h.Key, h.Value[0], h.Value[1]))),
                    Values(ped.Values));
                if (ped.AnimSet != null)
                    Out.WriteLine("  anim {0} {1} {2}", ped.AnimSet, ped.AnimName, Function.Text(ped.AnimTime));
            }
            foreach (Object obj in World.Objects)
            {
                string attached = obj.AttachedTo is Ped ? " attached to ped " + ((Ped)obj.AttachedTo).Number
                    : obj.AttachedTo is Object ? " attached to object " + ((Object)obj.AttachedTo).Number : "";
                string force = obj.Force.Equals(new Vector3()) ? "" : " force " + obj.Force;
                Out.WriteLine("object {0} {1} at {2} {3}{4}{5}", obj.Number, obj.Model, obj.Position,
                    obj.Visible ? "visible" : "hidden", attached, force);
            }
            foreach (Light light in World.Lights.Where(l => l.Enabled))
                Out.WriteLine("light {0} at {1}", light.Color.Name, light.Position);
            Out.WriteLine("world" + Values(World.Values));
        }
    }
}
