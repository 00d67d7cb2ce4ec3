// Stand-in for the game's natives as its .NET script hook calls them: each native that src/ names
// acts on the stand-in world (World.cs); any other name throws, so a misspelt one shows at once.
using System;
using System.Globalization;
using System.Linq;

namespace GTA.Native
{
    /// <summary>A value that a native writes into.</summary>
    public class Pointer
    {
        internal object Value;

        public Pointer(Type type) { Value = type == typeof(float) ? (object)0f : 0; }

        public static explicit operator int(Pointer p) { return Convert.ToInt32(p.Value); }

        public static explicit operator float(Pointer p) { return Convert.ToSingle(p.Value); }
    }

    public static class Function
    {
        public static void Call(string name, params object[] args) { Run(name, args); }

        public static T Call<T>(string name, params object[] args) { return (T)Run(name, args); }

        private static object Run(string name, object[] a)
        {
            Ped ped = a.Length > 0 ? a[0] as Ped : null;
            Weapon weapon = a.Length > 1 && a[1] is int ? (Weapon)(int)a[1] : Weapon.None;
            int[] held = null;
            if (ped != null) ped.Held.TryGetValue(weapon, out held);
            switch (name)
            {
                case "HAS_CHAR_GOT_WEAPON":
                    return weapon == Weapon.Misc_AnyWeapon ? ped.Held.Count > 0 : held != null;
                case "GIVE_WEAPON_TO_CHAR":
                    ped.Give(weapon, (int)a[2]);
                    return null;
                case "REMOVE_WEAPON_FROM_CHAR":
                    ped.Held.Remove(weapon);
                    if (ped.CurrentType == weapon) ped.CurrentType = Weapon.Unarmed;
                    return null;
                case "SET_CURRENT_CHAR_WEAPON":
                    if (held != null || weapon == Weapon.Unarmed) ped.CurrentType = weapon;
                    return null;
                case "GET_AMMO_IN_CHAR_WEAPON":
                    return Write(a[2], held == null ? 0 : held[0]);
                case "GET_AMMO_IN_CLIP":
                    return Write(a[2], held == null ? 0 : held[1]);
                case "GET_MAX_AMMO":
                    return Write(a[2], held == null ? 0 : WeaponTable.Max(weapon));
                case "GET_MAX_AMMO_IN_CLIP":
                    return Write(a[2], held == null ? 0 : WeaponTable.Clip(weapon));
                case "SET_CHAR_AMMO":
                    if (held != null)
                    {
                        held[0] = (int)a[2];
                        held[1] = Math.Min(held[1], held[0]);
                    }
                    return null;
                case "SET_AMMO_IN_CLIP":
                    if (held != null) held[1] = Math.Min((int)a[2], Math.Min(WeaponTable.Clip(weapon), held[0]));
                    return null;
                case "ATTACH_OBJECT_TO_PED":
                case "ATTACH_OBJECT_TO_OBJECT":
                    ((Object)a[0]).AttachedTo = a[1];
                    return null;
                case "DETACH_OBJECT":
                    ((Object)a[0]).Detach();
                    return null;
                case "IS_CHAR_PLAYING_ANIM":
                    return ped.AnimSet == (string)a[1] && ped.AnimName == (string)a[2];
                case "GET_CHAR_ANIM_CURRENT_TIME":
                    return Write(a[3], ped.AnimSet == (string)a[1] && ped.AnimName == (string)a[2] ? ped.AnimTime : 0f);
                case "SET_CHAR_ANIM_CURRENT_TIME":
                    if (ped.AnimSet == (string)a[1] && ped.AnimName == (string)a[2]) ped.AnimTime = Convert.ToSingle(a[3]);
                    return null;
                case "PLAY_SOUND_FRONTEND":
                case "PLAY_SOUND_FROM_PED":
                    // The sound natives here only print "sound" and the sound's name to the host
                    // output, whereas in the game they play the sound.
                    Host.Out.WriteLine("sound " + a[1]);
                    return null;
                case "PLAY_AUDIO_EVENT_FROM_PED":
                    Host.Out.WriteLine("sound " + a[0]);
                    return null;
                case "REMOVE_ALL_PICKUPS_OF_TYPE":
                    string key = name + " " + a[0];
                    string count;
                    World.Values[key] = (World.Values.TryGetValue(key, out count) ? int.Parse(count) + 1 : 1).ToString();
                    return null;
                case "SET_TIME_SCALE":
                case "SET_DEAD_PEDS_DROP_WEAPONS":
                    World.Values[name] = Text(a[0]);
                    return null;
                case "SET_CHAR_ALL_ANIMS_SPEED":
                case "SET_CHAR_WILL_ONLY_FIRE_WITH_CLEAR_LOS":
                    ped.Values[name] = Text(a[1]);
                    return null;
                case "SET_PLAYER_NEVER_GETS_TIRED":
                    ((Player)a[0]).Character.Values[name] = Text(a[1]);
                    return null;
                case "FREEZE_OBJECT_POSITION":
                case "SET_OBJECT_COLLISION":
                case "SET_OBJECT_DYNAMIC":
                case "SET_OBJECT_INVINCIBLE":
                    ((Object)a[0]).Values[name] = Text(a[1]);
                    return null;
                default:
                    throw new ArgumentException("unknown native " + name + "(" + string.Join(", ", a.Select(Text)) + ")");
            }
        }

        private static object Write(object pointer, object value)
        {
            ((Pointer)pointer).Value = value;
            return null;
        }

        internal static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
