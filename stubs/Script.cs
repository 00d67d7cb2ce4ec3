// Stand-in for the game's .NET script hook: the Script base class, its settings file, the Game
// calls and the Timer that src/ uses. The host (Host.cs) creates the scripts and runs their ticks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace GTA
{
    public class Script
    {
        /// <summary>The ini of the script the host is creating now.</summary>
        internal static string LoadingIni;

        public Script()
        {
            Settings = new SettingsFile(LoadingIni);
            Interval = 100;
        }

        public event EventHandler Tick;
        public int Interval { get; set; }
        public SettingsFile Settings { get; private set; }
        public Player Player { get { return Game.LocalPlayer; } }

        public bool Exists(object x) { return Game.Exists(x); }

        internal void RaiseTick()
        {
            if (Tick != null) Tick(this, EventArgs.Empty);
        }
    }

    /// <summary>An ini of [section] and name=value lines; anything missing or unreadable gives the default.</summary>
    public class SettingsFile
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal SettingsFile(string path)
        {
            if (path == null || !File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (eq > 0)
                    values[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        private string Get(string name, string section)
        {
            string value;
            return values.TryGetValue(section + "\n" + name, out value) ? value : null;
        }

        public float GetValueFloat(string name, string section, float defaultValue)
        {
            float value;
            return float.TryParse(Get(name, section), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public bool GetValueBool(string name, string section, bool defaultValue)
        {
            bool value;
            return bool.TryParse(Get(name, section), out value) ? value : defaultValue;
        }

        public Keys GetValueKey(string name, string section, Keys defaultValue)
        {
            Keys value;
            return Enum.TryParse(Get(name, section), true, out value) ? value : defaultValue;
        }
    }

    public static class Game
    {
        internal static readonly HashSet<string> Pressed = new HashSet<string>();

        public static string InstallFolder { get; internal set; }
        public static Player LocalPlayer { get; internal set; }

        public static bool Exists(object x)
        {
            if (x is Ped) return ((Ped)x).Exists();
            if (x is Object) return ((Object)x).Exists();
            if (x is HeldWeapon) return ((HeldWeapon)x).Ped.Exists();
            return x != null;
        }

        /// <summary>
        /// This stub's wait blocks the whole host thread, so no script tick or Timer fires during
        /// it, unlike the game, where the game keeps running while the script waits.
        /// </summary>
        public static void WaitInCurrentScript(int ms) { System.Threading.Thread.Sleep(ms); }

        public static bool isGameKeyPressed(GameKey key) { return Pressed.Contains(key.ToString()); }

        public static bool isKeyPressed(Keys key) { return Pressed.Contains(key.ToString()); }
    }

    /// <summary>Ticks every Interval ms of the host's run from its start.</summary>
    public class Timer
    {
        private readonly Action cancel;

        public Timer(int interval, bool start)
        {
            // A Timer created with start false is never scheduled and has no Start here, so it
            // never ticks.
            if (start) cancel = Host.Schedule(interval, () => { if (Tick != null) Tick(this, EventArgs.Empty); });
        }

        public void Stop() { if (cancel != null) cancel(); }

        public event EventHandler Tick;
    }
}
