// Stand-in for the game's world as its .NET script hook shows it: peds, objects, lights and the
// enums that src/ names. It keeps a small flat world (the ground is z = 0); peds are on foot.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace GTA
{
    public enum Weapon
    {
        None = -1, Unarmed = 0, Melee_BaseballBat, Melee_PoolCue, Melee_Knife, Thrown_Grenade, Thrown_Molotov,
        Handgun_Glock, Handgun_DesertEagle, Shotgun_Basic, Shotgun_Baretta, SMG_Uzi, SMG_MP5, Rifle_AK47, Rifle_M4,
        SniperRifle_Basic, SniperRifle_M40A1, Heavy_RocketLauncher, Misc_AnyWeapon = 99
    }

    public enum PedType { PLAYER, COP, ARMY, MEDIC, GUARD, SECURITY, GANG1, GANG8, FIREMAN, DRIVER, CABUSER }

    public enum GameKey { Action, SelectVehicle }

    public enum Bone { RightHand }

    public struct Room { }

    public class Vehicle { }

    public class GraphicsEventArgs : EventArgs { }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Add(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }

        public static Vector3 Subtract(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }

        /// <summary>
        /// This stub sets Z to 0 to match its flat world, while the game's ToGround looks up the
        /// real ground height under the point.
        /// </summary>
        public Vector3 ToGround() { return new Vector3(X, Y, 0); }

        public float DistanceTo(Vector3 b)
        {
            return (float)Math.Sqrt((X - b.X) * (X - b.X) + (Y - b.Y) * (Y - b.Y) + (Z - b.Z) * (Z - b.Z));
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", X, Y, Z);
        }
    }

    public struct Model
    {
        private readonly string name;

        public Model(string name) { this.name = name; }

        public static implicit operator Model(string name) { return new Model(name); }

        public static bool operator ==(Model a, Model b) { return string.Equals(a.name, b.name, StringComparison.OrdinalIgnoreCase); }

        public static bool operator !=(Model a, Model b) { return !(a == b); }

        public override bool Equals(object o) { return o is Model && this == (Model)o; }

        public override int GetHashCode() { return (name ?? "").ToUpperInvariant().GetHashCode(); }

        public override string ToString() { return name; }
    }

    /// <summary>Each weapon's clip size and max ammo: the stand-in's one table.</summary>
    internal static class WeaponTable
    {
        private static readonly Dictionary<Weapon, int[]> table = new Dictionary<Weapon, int[]>
        {
            { Weapon.Unarmed, new[] { 0, 0 } }, { Weapon.Melee_BaseballBat, new[] { 1, 1 } },
            { Weapon.Melee_PoolCue, new[] { 1, 1 } }, { Weapon.Melee_Knife, new[] { 1, 1 } },
            { Weapon.Thrown_Grenade, new[] { 1, 25 } }, { Weapon.Thrown_Molotov, new[] { 1, 25 } },
            { Weapon.Handgun_Glock, new[] { 17, 500 } }, { Weapon.Handgun_DesertEagle, new[] { 9, 500 } },
            { Weapon.Shotgun_Basic, new[] { 8, 250 } }, { Weapon.Shotgun_Baretta, new[] { 10, 250 } },
            { Weapon.SMG_Uzi, new[] { 30, 500 } }, { Weapon.SMG_MP5, new[] { 30, 500 } },
            { Weapon.Rifle_AK47, new[] { 30, 1000 } }, { Weapon.Rifle_M4, new[] { 30, 1000 } },
            { Weapon.SniperRifle_Basic, new[] { 10, 100 } }, { Weapon.SniperRifle_M40A1, new[] { 5, 100 } },
            { Weapon.Heavy_RocketLauncher, new[] { 1, 10 } },
        };

        public static int Clip(Weapon w) { return table[w][0]; }

        public static int Max(Weapon w) { return table[w][1]; }
    }

    public class Player
    {
        public Player(Ped character) { Character = character; }

        public Ped Character { get; private set; }
    }

    public class Ped
    {
        internal readonly int Number;
        internal readonly Dictionary<Weapon, int[]> Held = new Dictionary<Weapon, int[]>();
        internal readonly SortedDictionary<string, string> Values = new SortedDictionary<string, string>();
        internal Weapon CurrentType = Weapon.Unarmed;
        internal int ShootTicks;
        internal string AnimSet, AnimName;
        internal float AnimTime;

        internal Ped(int number, PedType type, Vector3 position)
        {
            Number = number;
            PedType = type;
            Position = position;
            Health = 100;
            Weapons = new WeaponCollection(this);
        }

        public Vector3 Position { get; internal set; }
        public int Health { get; set; }
        public bool isAlive { get { return Health > 0; } }
        public bool isShooting { get { return ShootTicks > 0; } }
        public PedType PedType { get; private set; }
        public bool AlwaysDiesOnLowHealth { get; set; }
        /// <summary>
        /// The stub's room is always the default Room, and its ped is never in a vehicle:
        /// CurrentVehicle is null and isInVehicle is false.
        /// </summary>
        public Room CurrentRoom { get { return new Room(); } }
        public Vehicle CurrentVehicle { get { return null; } }
        public WeaponCollection Weapons { get; private set; }

        public bool isInVehicle() { return false; }

        public bool Exists() { return World.Peds.Contains(this); }

        /// <summary>Adds the weapon if missing and the ammo to its pool (up to max), refilling the clip.</summary>
        internal void Give(Weapon w, int ammo)
        {
            int[] held;
            if (w == Weapon.Unarmed) return;
            if (!Held.TryGetValue(w, out held))
                Held[w] = held = new int[2];
            held[0] = Math.Min(WeaponTable.Max(w), held[0] + ammo);
            held[1] = Math.Min(WeaponTable.Clip(w), held[0]);
        }
    }

    public class WeaponCollection
    {
        private readonly Ped ped;

        internal WeaponCollection(Ped ped) { this.ped = ped; }

        public HeldWeapon Current { get { return new HeldWeapon(ped, ped.CurrentType); } }
    }

    /// <summary>A weapon in a ped's hands: its pool (Ammo) and clip.</summary>
    public class HeldWeapon
    {
        internal readonly Ped Ped;

        internal HeldWeapon(Ped ped, Weapon type) { Ped = ped; Type = type; }

        public Weapon Type { get; private set; }
        public int Ammo { get { int[] h; return Ped.Held.TryGetValue(Type, out h) ? h[0] : 0; } }
        public int AmmoInClip { get { int[] h; return Ped.Held.TryGetValue(Type, out h) ? h[1] : 0; } }
        public int MaxAmmoInClip { get { return WeaponTable.Clip(Type); } }

        public static implicit operator Weapon(HeldWeapon w) { return w.Type; }
    }

    public class Object
    {
        internal readonly int Number;
        internal readonly SortedDictionary<string, string> Values = new SortedDictionary<string, string>();
        internal object AttachedTo;
        internal Vector3 Force;
        private Vector3 position;

        internal Object(int number, Model model, Vector3 position)
        {
            Number = number;
            Model = model;
            this.position = position;
            Visible = true;
        }

        public Model Model { get; private set; }
        public bool Visible { get; set; }
        public bool Collision { get; set; }
        public Room CurrentRoom { get; set; }

        /// <summary>An attached object is where the ped or object it follows is.</summary>
        public Vector3 Position
        {
            get
            {
                if (AttachedTo is Ped) return ((Ped)AttachedTo).Position;
                if (AttachedTo is Object) return ((Object)AttachedTo).Position;
                return position;
            }
        }

        public void Detach()
        {
            position = Position;
            AttachedTo = null;
        }

        public void Delete() { World.Objects.Remove(this); }

        /// <summary>
        /// The force is only added up for the state dump; the object never moves because of it.
        /// </summary>
        public void ApplyForce(Vector3 force) { Force = Vector3.Add(Force, force); }

        public bool Exists() { return World.Objects.Contains(this); }
    }

    public class Light
    {
        /// <summary>
        /// The range and intensity arguments are ignored, so only the color is kept. A new light is
        /// also not Enabled until code sets it, which leaves it out of the state dump.
        /// </summary>
        public Light(Color color, float range, float intensity)
        {
            Color = color;
            World.Lights.Add(this);
        }

        public Color Color { get; set; }
        public Vector3 Position { get; set; }
        public bool Enabled { get; set; }

        public void Disable() { Enabled = false; }
    }

    public static class World
    {
        internal static readonly List<Ped> Peds = new List<Ped>();
        internal static readonly List<Object> Objects = new List<Object>();
        internal static readonly List<Light> Lights = new List<Light>();
        internal static readonly SortedDictionary<string, string> Values = new SortedDictionary<string, string>();
        internal static int PedCount, ObjectCount;

        public static Object CreateObject(Model model, Vector3 position)
        {
            var obj = new Object(++ObjectCount, model, position);
            Objects.Add(obj);
            return obj;
        }

        public static Object[] GetAllObjects() { return Objects.ToArray(); }

        public static Ped[] GetAllPeds() { return Peds.ToArray(); }

        internal static Ped AddPed(PedType type, Vector3 position)
        {
            var ped = new Ped(PedCount++, type, position);
            Peds.Add(ped);
            return ped;
        }

        internal static void Clear()
        {
            Peds.Clear();
            Objects.Clear();
            Lights.Clear();
            Values.Clear();
            PedCount = ObjectCount = 0;
        }
    }
}
