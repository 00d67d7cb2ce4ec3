/*
 * Wraps a game Ped with weapon and clip-ammo values that callers set; a new wrapper starts with no
 * weapon and a MaxAmmoInClip of -4.
 */
using GTA;
using GTA.Native;

namespace GrabbinPills
{
    public class MyPed
    {
        private Ped _ped;
        public Ped Character { get { return _ped; } }

        public Weapon weapon { get; set; }
        public int MaxAmmoInClip { get; set; }
        public int AmmoInClip { get; set; }

        public MyPed(Ped ped)
        {
            _ped = ped;

            MaxAmmoInClip = -4;
            weapon = Weapon.None;
        }
    }
}
