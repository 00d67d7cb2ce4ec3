/*
 * Runs a tick handler every 10 ms that clears two native pickup types each tick and turns off
 * weapons dropping from dead peds, so weapons on the ground come from the EWeapons list and pills
 * from the Bottles list. Armed peds on foot are tracked in ManagedPeds, which counts their clip
 * ammo so that on death they leave an EWeapon holding the rounds that were left. Dead peds of
 * seven types are rolled once each for a PillBottle. The same tick keeps the player to one weapon
 * per group, drops the held weapon on a key press, and can cut pistol fire animations short when
 * ammo is low. Settings are static fields filled by the constructor, and the sound players are
 * static members that play a clip from the scripts folder on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Native;
using NAudio.Wave;
using Keys = System.Windows.Forms.Keys;

namespace GrabbinPills
{
    /// <summary>
    /// Each instance keeps its own tracked lists and caps, while the settings and sound objects are
    /// static and so shared by every instance.
    /// </summary>
    public class PillController : Script
    {
        /// <summary>
        /// Dead peds that have already had their pill roll, so a corpse that stays in the world is
        /// rolled only once; entries are pruned each tick once the ped no longer exists.
        /// </summary>
        private readonly List<Ped> CheckedCops = new List<Ped>();
        /// <summary>
        /// Armed peds on foot currently being followed for clip ammo; a ped leaves this list when
        /// it dies outside a vehicle or stops existing.
        /// </summary>
        private readonly List<MyPed> ManagedPeds = new List<MyPed>();
        /// <summary>
        /// Holds peds to untrack while ManagedPeds is being enumerated, since removing from a list
        /// inside its own foreach would throw; it is emptied at the end of each pass.
        /// </summary>
        private readonly List<MyPed> DeletePeds = new List<MyPed>();
        /// <summary>
        /// Spawned pill bottles, oldest first; index 0 is the one removed when BottleCounter passes
        /// MaxBottles.
        /// </summary>
        private readonly List<PillBottle> Bottles = new List<PillBottle>();
        /// <summary>
        /// Spawned dropped weapons, oldest first; both DropWeapon and dead managed peds add here
        /// under a lock on the list.
        /// </summary>
        public List<EWeapon> EWeapons = new List<EWeapon>();
        /// <summary>
        /// The three audio objects for a sound are built when the class loads, from a path under
        /// the game install folder, so a missing file fails at load rather than at play time.
        /// </summary>
        private static NAudio.Wave.WaveFileReader WeaponStream = new NAudio.Wave.WaveFileReader(Game.InstallFolder + "\\scripts\\sounds\\Sounds\\WeaponPickup.wav");
        private static NAudio.Wave.WaveChannel32 WeaponChannel = new NAudio.Wave.WaveChannel32(WeaponStream);
        private static NAudio.Wave.DirectSoundOut WeaponPlayer = new NAudio.Wave.DirectSoundOut();
        private static NAudio.Wave.WaveFileReader PillStream = new NAudio.Wave.WaveFileReader(Game.InstallFolder + "\\scripts\\sounds\\Sounds\\PainkillersPickup.wav");
        private static NAudio.Wave.WaveChannel32 PillChannel = new NAudio.Wave.WaveChannel32(PillStream);
        private static NAudio.Wave.DirectSoundOut PillPlayer = new NAudio.Wave.DirectSoundOut();
        /// <summary>
        /// Current adrenaline multiplier used by AdrenalineRush: animation speed is set to high and
        /// time scale to 1 / high, so 1 means normal speed.
        /// </summary>
        public static double high = 1d;
        /// <summary>
        /// While true, AdrenalineRush raises high toward 2 instead of letting it decay; it clears
        /// itself once high reaches 2.
        /// </summary>
        public static bool sett = false;
        public static bool SharedAmmo = true;
        public static bool EnableGlow = true;
        public static bool EnablePainkillers = true;
        public static bool EnableEmptyGun = false;
        public static bool TrashMan = false;
        /// <summary>
        /// Counts bottles added since the last trim; compared with MaxBottles before each add.
        /// </summary>
        private int BottleCounter;
        /// <summary>
        /// Latch for the drop key: it is cleared after a drop and set again only on a tick where
        /// the key is up, so holding the key drops one weapon, not one per tick.
        /// </summary>
        private bool EnableDrop;
        public int MaxWeapons = 20;
        /// <summary>
        /// Counts weapons dropped by dead managed peds since the last trim; DropWeapon adds to
        /// EWeapons without changing it.
        /// </summary>
        public int WeaponCounter;
        private int MaxBottles = 20;
        private readonly Random rand = new Random();
        /// <summary>
        /// Larger values make pill drops rarer, because the roll range is a per-type base times
        /// this value.
        /// </summary>
        private float PillChance = 1f;
        public static Keys DropKey;
        /// <summary>
        /// Last tick's weapon from each group (Blue: knife, pistols and SMGs; Red: bat, shotguns,
        /// rifles, snipers and rocket launcher; Yellow: thrown weapons), used to spot a newly
        /// gained weapon from the same group.
        /// </summary>
        private Weapon BlueWeapon = Weapon.None;
        private Weapon RedWeapon = Weapon.None;
        private Weapon YellowWeapon = Weapon.None;

        /// <summary>
        /// Reads each option from the "variables" section of the script settings, using the given
        /// default when a key is absent, then hooks the tick handler and sets a 10 ms interval.
        /// </summary>
        public PillController()
        {
            this.PillChance = this.Settings.GetValueFloat("Painkiller Rarity", "variables", 1.0f);

            // A zero or negative rarity would give a roll range of 1 or less; 0.01 keeps it
            // positive, and with it every range rounds up to 1, so every roll succeeds.
            if (this.PillChance <= 0)
            {
                this.PillChance = 0.01f;
            }

            SharedAmmo = this.Settings.GetValueBool("Shared Ammunition", "variables", true);
            EnableGlow = this.Settings.GetValueBool("Glowing Pickups", "variables", true);
            EnablePainkillers = this.Settings.GetValueBool("Enable Painkillers", "variables", true);
            EnableEmptyGun = this.Settings.GetValueBool("Keep Empty Gun", "variables", false);
            DropKey = this.Settings.GetValueKey("Drop Weapon Key", "variables", Keys.Z);
            this.Tick += this.PillController_Tick;
            this.Interval = 10;
        }

        /// <summary>
        /// Each tick runs in a fixed order: clear native pickups, handle the empty gun, trash and
        /// drop key, apply the one-weapon-per-group rule, update tracked peds and their deaths,
        /// then scan all peds to track new ones and roll pills for new corpses.
        /// </summary>
        public void PillController_Tick(object sender, EventArgs e)
        {
            // Cleared on every tick, so any native pickup of these two types exists for at most
            // one interval.
            Function.Call("REMOVE_ALL_PICKUPS_OF_TYPE", 15);
            Function.Call("REMOVE_ALL_PICKUPS_OF_TYPE", 3);
            Function.Call("SET_DEAD_PEDS_DROP_WEAPONS", false);
            // Below two rounds, pistol fire animations are cut short by RestrictFire; the &
            // evaluates both sides, so the ammo is read even when the option is off.
            if ((Game.LocalPlayer.Character.Weapons.Current.Ammo < 2) & EnableEmptyGun)
            {
                this.RestrictFire();
            }
            // Only acts while TrashMan is set; the shown code never sets it.
            if (Game.isGameKeyPressed(GameKey.SelectVehicle) && TrashMan)
            {
                foreach (GTA.Object obj in World.GetAllObjects())
                {
                    if (Exists(obj))
                    {
                        if ((obj.Model == "CJ_BIN_1") || ((obj.Model == "CJ_BIN_2") || ((obj.Model == "CJ_BIN_3") || ((obj.Model == "CJ_BIN_4") || ((obj.Model == "CJ_BIN_5") || ((obj.Model == "CJ_BIN_6") || ((obj.Model == "CJ_BIN_7") || ((obj.Model == "CJ_BIN_8") || ((obj.Model == "CJ_BIN_9") 
                           || ((obj.Model == "CJ_BIN_10") || ((obj.Model == "CJ_BIN_11") || ((obj.Model == "CJ_BIN_12") || ((obj.Model == "CJ_BIN_13") || ((obj.Model == "CJ_BIN_14") || ((obj.Model == "CJ_BIN_15") || (obj.Model == "CJ_BIN_16"))))))))))))))))
                        {
                            // The bin is detached, made dynamic and made breakable so it can move
                            // at all; the force is the vector from the bin to the player, so a bin
                            // 10 units away gets ten times the push of one 1 unit away.
                            obj.Detach();
                            Function.Call("SET_OBJECT_DYNAMIC", obj, true);
                            Function.Call("SET_OBJECT_INVINCIBLE", obj, false);
                            obj.ApplyForce(Vector3.Subtract(Game.LocalPlayer.Character.Position, obj.Position));
                        }
                    }
                }
            }
            
            if ((Game.isKeyPressed(DropKey)))
            {
                Ped character = Game.LocalPlayer.Character;
                // A drop needs a living player on foot holding a real weapon and a fresh key
                // press; the false flag is handed to the EWeapon built in DropWeapon.
                if ((Exists(character) && (!character.isInVehicle()) && character.isAlive && character.Weapons.Current != Weapon.None && character.Weapons.Current != Weapon.Unarmed && EnableDrop))
                {
                    DropWeapon(character.Weapons.Current, false);
                    EnableDrop = false;
                }
            }
            else
            {
                EnableDrop = true;
            }
            // Only runs once a Blue weapon was seen on an earlier tick. For each Blue weapon now
            // held, if the player still has the remembered one and it differs, the remembered one
            // is dropped: with Glock remembered and an Uzi gained, the Uzi check drops the Glock
            // and the Glock check skips itself.
            if (BlueWeapon != Weapon.None)
            {
                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Melee_Knife.GetHashCode()))
                {
                    if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, BlueWeapon.GetHashCode()) && (BlueWeapon != Weapon.Melee_Knife))
                    {
                        DropWeapon(BlueWeapon, true);
                    }
                }
                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Handgun_Glock.GetHashCode()))
                {
                    if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, BlueWeapon.GetHashCode()) && (BlueWeapon != Weapon.Handgun_Glock))
                    {
                        DropWeapon(BlueWeapon, true);
                    }
                }
                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Handgun_DesertEagle.GetHashCode()))
                {
                    if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, BlueWeapon.GetHashCode()) && (BlueWeapon != Weapon.Handgun_DesertEagle))
                    {
                        DropWeapon(BlueWeapon, true);
                    }
                }
                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.SMG_Uzi.GetHashCode()))
                {
                    if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, BlueWeapon.GetHashCode()) && (BlueWeapon != Weapon.SMG_Uzi))
                    {
                        DropWeapon(BlueWeapon, true);
                    }
                }
                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.SMG_MP5.GetHashCode()))
                {
                    if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, BlueWeapon.GetHashCode()) && (BlueWeapon != Weapon.SMG_MP5))
                    {
                        DropWeapon(BlueWeapon, true);
                    }
                }
            }
            // Rebuilt from scratch every tick; with several Blue weapons held, the later check
            // wins, so a Glock and an MP5 together leave MP5.
            BlueWeapon = Weapon.None;
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Melee_Knife.GetHashCode()))
            {
                BlueWeapon = Weapon.Melee_Knife;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Handgun_Glock.GetHashCode()))
            {
                BlueWeapon = Weapon.Handgun_Glock;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Handgun_DesertEagle.GetHashCode()))
            {
                BlueWeapon = Weapon.Handgun_DesertEagle;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.SMG_Uzi.GetHashCode()))
            {
                BlueWeapon = Weapon.SMG_Uzi;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.SMG_MP5.GetHashCode()))
            {
                BlueWeapon = Weapon.SMG_MP5;
            }
            // Same rule for the Red group: a newly gained Red weapon pushes out the one remembered
            // from the last tick.
            if (RedWeapon != Weapon.None)
            {
                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Melee_BaseballBat.GetHashCode()))
                {
                    if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, RedWeapon.GetHashCode()) && (RedWeapon != Weapon.Melee_BaseballBat))
                    {
                        DropWeapon(RedWeapon, true);
                    }
                }
                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Shotgun_Basic.GetHashCode()))
                {
                    if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, RedWeapon.GetHashCode()) && (RedWeapon != Weapon.Shotgun_Basic))
                    {
                        DropWeapon(RedWeapon, true);
                    }
                }
                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Shotgun_Baretta.GetHashCode()))
                {
                    if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, RedWeapon.GetHashCode()) && (RedWeapon != Weapon.Shotgun_Baretta))
                    {
                        DropWeapon(RedWeapon, true);
                    }
                }
                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Rifle_AK47.GetHashCode()))
                {
                    if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, RedWeapon.GetHashCode()) && (RedWeapon != Weapon.Rifle_AK47))
                    {
                        DropWeapon(RedWeapon, true);
                    }
                }
                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Rifle_M4.GetHashCode()))
                {
                    if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, RedWeapon.GetHashCode()) && (RedWeapon != Weapon.Rifle_M4))
                    {
                        DropWeapon(RedWeapon, true);
                    }
                }
                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.SniperRifle_Basic.GetHashCode()))
                {
                    if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, RedWeapon.GetHashCode()) && (RedWeapon != Weapon.SniperRifle_Basic))
                    {
                        DropWeapon(RedWeapon, true);
                    }
                }
                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.SniperRifle_M40A1.GetHashCode()))
                {
                    if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, RedWeapon.GetHashCode()) && (RedWeapon != Weapon.SniperRifle_M40A1))
                    {
                        DropWeapon(RedWeapon, true);
                    }
                }
                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Heavy_RocketLauncher.GetHashCode()))
                {
                    if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, RedWeapon.GetHashCode()) && (RedWeapon != Weapon.Heavy_RocketLauncher))
                    {
                        DropWeapon(RedWeapon, true);
                    }
                }
            }
            // As with Blue, the later match wins, so with a shotgun and an M4 held, RedWeapon ends
            // as Rifle_M4.
            RedWeapon = Weapon.None;
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Melee_BaseballBat.GetHashCode()))
            {
                RedWeapon = Weapon.Melee_BaseballBat;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Shotgun_Basic.GetHashCode()))
            {
                RedWeapon = Weapon.Shotgun_Basic;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Shotgun_Baretta.GetHashCode()))
            {
                RedWeapon = Weapon.Shotgun_Baretta;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Rifle_AK47.GetHashCode()))
            {
                RedWeapon = Weapon.Rifle_AK47;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Rifle_M4.GetHashCode()))
            {
                RedWeapon = Weapon.Rifle_M4;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.SniperRifle_Basic.GetHashCode()))
            {
                RedWeapon = Weapon.SniperRifle_Basic;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.SniperRifle_M40A1.GetHashCode()))
            {
                RedWeapon = Weapon.SniperRifle_M40A1;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Heavy_RocketLauncher.GetHashCode()))
            {
                RedWeapon = Weapon.Heavy_RocketLauncher;
            }
            // Same rule for the two thrown weapons, so gaining grenades while holding molotovs
            // drops the molotovs.
            if (YellowWeapon != Weapon.None)
            {
                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Thrown_Molotov.GetHashCode()))
                {
                    if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, YellowWeapon.GetHashCode()) && (YellowWeapon != Weapon.Thrown_Molotov))
                    {
                        this.DropWeapon(this.YellowWeapon, true);
                    }
                }
                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Thrown_Grenade.GetHashCode()))
                {
                    if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, YellowWeapon.GetHashCode()) && (YellowWeapon != Weapon.Thrown_Grenade))
                    {
                        this.DropWeapon(this.YellowWeapon, true);
                    }
                }
            }
            YellowWeapon = Weapon.None;
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Thrown_Molotov.GetHashCode()))
            {
                YellowWeapon = Weapon.Thrown_Molotov;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", base.Player.Character, Weapon.Thrown_Grenade.GetHashCode()))
            {
                YellowWeapon = Weapon.Thrown_Grenade;
            }
            foreach (MyPed managedPed in this.ManagedPeds)
            {
                if (Exists(managedPed.Character))
                {
                    // Set on every tracked ped each tick, including peds already tracked.
                    Function.Call("SET_CHAR_WILL_ONLY_FIRE_WITH_CLEAR_LOS", managedPed.Character, true);
                    // When a living ped switches to a different real weapon, its counted clip is
                    // reset to that weapon's full clip, since the new weapon's clip state isn't
                    // read from the game.
                    if (Exists(managedPed.Character.Weapons.Current) &&
                        (managedPed.Character.isAlive && ((((managedPed.Character.Weapons.Current != Weapon.None)
                                                      && (managedPed.Character.Weapons.Current != Weapon.Unarmed)) &&
                                                     (managedPed.Character.Weapons.Current != managedPed.weapon)))))
                    {
                        managedPed.MaxAmmoInClip = managedPed.Character.Weapons.Current.MaxAmmoInClip;
                        managedPed.AmmoInClip = managedPed.Character.Weapons.Current.MaxAmmoInClip;
                        managedPed.weapon = managedPed.Character.Weapons.Current.Type;
                    }
                    // One decrement per tick in which the ped is shooting. With a clip of 17,
                    // sixteen such ticks take the count from 17 to 1 and the seventeenth refills
                    // it to 17, so the count stays between 1 and the clip size.
                    if (managedPed.Character.isShooting)
                    {
                        if (managedPed.AmmoInClip > 1)
                        {
                            managedPed.AmmoInClip--;
                        }
                        else
                        {
                            managedPed.AmmoInClip = managedPed.MaxAmmoInClip;
                        }
                    }
                    // Only a ped that died on foot leaves a weapon; a ped that died in a vehicle
                    // stays tracked until it stops existing.
                    if (!managedPed.Character.isAlive && !Exists(managedPed.Character.CurrentVehicle))
                    {
                        if (managedPed.weapon != Weapon.None)
                        {
                            lock (this.EWeapons)
                            {
                                // Trims only after the counter passes MaxWeapons: with 20, the
                                // 22nd drop resets the counter and removes the oldest weapon, and
                                // after that one weapon is removed for every 21 added.
                                if (this.WeaponCounter > this.MaxWeapons)
                                {
                                    this.WeaponCounter = 0;
                                    if (this.EWeapons[0] != null)
                                    {
                                        if (Exists(this.EWeapons[0]))
                                        {
                                            this.EWeapons[0].Delete();
                                        }
                                        this.EWeapons.RemoveAt(0);
                                    }
                                }
                                // The dropped weapon carries the ped's counted clip ammo, so a ped
                                // that fired 5 of 17 rounds leaves 12.
                                this.EWeapons.Add(new EWeapon(managedPed.Character, managedPed.weapon, base.Player.Character,
                                    managedPed.AmmoInClip, 5, managedPed.Character.CurrentRoom, true, this));
                                this.WeaponCounter++;
                            }
                        }
                        this.DeletePeds.Add(managedPed);
                    }
                }
                else
                {
                    // A ped that has left the world, on foot or in a vehicle, is untracked too.
                    this.DeletePeds.Add(managedPed);
                }
            }
            // Removal happens here, after enumeration has finished; the Contains check makes a ped
            // queued twice harmless.
            foreach (MyPed removedPed in this.DeletePeds)
            {
                if ((removedPed != null) && this.ManagedPeds.Contains(removedPed))
                {
                    this.ManagedPeds.Remove(removedPed);
                }
            }
            this.DeletePeds.Clear();
            // Drops entries for peds that no longer exist, so the list holds only corpses still in
            // the world.
            this.CheckedCops.RemoveAll(p => !Exists(p));
            foreach (Ped ped in World.GetAllPeds())
            {
                if (ped.Exists())
                {
                    // Applied to every existing ped on every tick, including peds spawned since
                    // the last tick.
                    ped.AlwaysDiesOnLowHealth = true;
                    // Tracks each living, armed ped on foot that isn't the player or already
                    // tracked; Any compares ped references across the whole list, so this scan
                    // grows with ManagedPeds.
                    if ((!this.ManagedPeds.Any(p => p.Character == ped) && ped != Game.LocalPlayer.Character) &&
                        (ped.isAlive && (!Exists(ped.CurrentVehicle)) &&
                         Function.Call<bool>("HAS_CHAR_GOT_WEAPON", ped, Weapon.Misc_AnyWeapon.GetHashCode())))
                    {
                        this.ManagedPeds.Add(new MyPed(ped));
                    }
                    // Only these seven ped types can drop pills; every other type skips the roll
                    // entirely.
                    if (((ped.PedType == PedType.GANG1)) || ((ped.PedType == PedType.GANG8)) || ((ped.PedType == PedType.MEDIC))
                        || ((ped.PedType == PedType.GUARD)) || ((ped.PedType == PedType.SECURITY)) || ((ped.PedType == PedType.COP))
                        || (((ped.PedType == PedType.ARMY))))
                    {
                        // A corpse on foot is rolled the first tick it is seen dead and is then
                        // listed in CheckedCops, so it gets no second roll.
                        if ((!ped.isAlive && (!Exists(ped.CurrentVehicle)) && (!this.CheckedCops.Contains(ped))))
                        {
                            this.CheckedCops.Add(ped);
                            // Each branch sets the upper bound of the roll as a per-type base
                            // times PillChance; a larger base means a rarer drop.
                            var f = 1000f;
                            switch (ped.PedType)
                            {
                                case PedType.GUARD:
                                    f = 7 * this.PillChance;
                                    break;
                                case PedType.GANG1:
                                    f = 14 * this.PillChance;
                                    break;
                                case PedType.SECURITY:
                                    f = 22 * this.PillChance;
                                    break;
                                case PedType.MEDIC:
                                    f = 16 * this.PillChance;
                                    break;
                                case PedType.GANG8:
                                    f = 7 * this.PillChance;
                                    break;
                                case PedType.ARMY:
                                    f = 16 * this.PillChance;
                                    break;
                                case PedType.COP:
                                    f = 16 * this.PillChance;
                                    break;
                                case PedType.FIREMAN:
                                    //No painkillers to give
                                    break;
                                case PedType.DRIVER:
                                    //No painkillers to give
                                    break;
                                case PedType.CABUSER:
                                    //No painkillers to give
                                    break;
                            }
                            // Random.Next(1, n) returns 1 to n-1, so the odds are 1 in n-1: a cop
                            // at rarity 1 gives n = 16 and 1 in 15, a guard gives n = 7 and 1 in
                            // 6, and when n rounds up to 1 Next returns 1 and the bottle always
                            // spawns.
                            if ((this.rand.Next(1, (int) Math.Ceiling(f)) == 1) & EnablePainkillers)
                            {
                                Vector3 v = base.Player.Character.Position;
                                lock (this.Bottles)
                                {
                                    // Same trimming rule as the weapon list: with MaxBottles at
                                    // 20, the 22nd bottle causes the oldest to be deleted and the
                                    // counter to restart.
                                    if (this.BottleCounter > this.MaxBottles)
                                    {
                                        this.BottleCounter = 0;
                                        if (Bottles[0] != null)
                                        {
                                            this.Bottles[0].Delete();
                                            this.Bottles.RemoveAt(0);
                                        }
                                    }
                                    // The bottle is built at the dead ped, with the player, 5 and
                                    // the ped's room passed along with two model names.
                                    this.Bottles.Add(new PillBottle(ped, "AMB_PILL_BOT", "AMB_JUICE_BOT",
                                        base.Player.Character, 5, ped.CurrentRoom));
                                    this.BottleCounter++;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queries whether the player is playing the pistol fire animation and discards the result,
        /// so the call has no effect on script state.
        /// </summary>
        public void gfxDraw(object sender, GraphicsEventArgs e)
        {
            Function.Call<bool>("IS_CHAR_PLAYING_ANIM", Game.LocalPlayer.Character, "gun@deagle", "fire");
        }

        /// <summary>
        /// Reads the ammo before removing the weapon so the count belongs to a weapon the player
        /// still holds, then adds an EWeapon built from the player with that ammo; Enable is passed
        /// through unchanged.
        /// </summary>
        public void DropWeapon(Weapon droppedwpn, bool Enable)
        {
            GTA.Native.Pointer ammo = new GTA.Native.Pointer(typeof (int));
            Function.Call("GET_AMMO_IN_CHAR_WEAPON", base.Player.Character, droppedwpn.GetHashCode(), ammo);
            Function.Call("REMOVE_WEAPON_FROM_CHAR", base.Player.Character, droppedwpn.GetHashCode());
            lock (this.EWeapons)
            {
                this.EWeapons.Add(new EWeapon(base.Player.Character, droppedwpn, base.Player.Character, (int) ammo, 5,
                    base.Player.Character.CurrentRoom, Enable, this));
            }
        }

        /// <summary>
        /// Each call first applies the current multiplier, then updates it: while sett holds it
        /// climbs 0.1 per call up to 2 and then clears sett, otherwise it decays 0.001 per call and
        /// snaps back to 1 at or below 1.1. At high = 2 the time scale is 0.5; decaying from 2 to
        /// 1.1 takes about 900 calls.
        /// </summary>
        public void AdrenalineRush()
        {
            Function.Call("SET_CHAR_ALL_ANIMS_SPEED", Game.LocalPlayer.Character, (float) high);
            Function.Call("SET_TIME_SCALE", (float) (1f / high));
            if (high > 1.1)
            {
                if (!sett)
                {
                    high -= 0.001;
                }
            }
            else if (!sett)
            {
                high = 1d;
            }
            if (sett)
            {
                if (high < 2)
                {
                    high += 0.1;
                }
                else
                {
                    sett = false;
                }
            }
            // Above 1.3 the player does not tire; the flag is cleared again as the multiplier
            // decays back below that.
            if (high > 1.3)
            {
                Function.Call("SET_PLAYER_NEVER_GETS_TIRED", Game.LocalPlayer, true);
            }
            else
            {
                Function.Call("SET_PLAYER_NEVER_GETS_TIRED", Game.LocalPlayer, false);
            }
        }

        /// <summary>
        /// Static, so it can be called without an instance; the stream is rewound before Init so
        /// each call plays the clip from its start.
        /// </summary>
        public static void PillSound()
        {
            // Rewind and play
            PillStream.CurrentTime = TimeSpan.FromSeconds(0d);
            // The volume is set on the channel before Init binds the channel to the output device.
            PillChannel.Volume = 0.2f;
            PillPlayer.Init(PillChannel);
            PillPlayer.Play();
        }

        /// <summary>
        /// Same rewind, volume and init steps as PillSound, using the weapon pickup clip and its
        /// own player.
        /// </summary>
        public static void WeaponSound()
        {
            // Rewind and play
            WeaponStream.CurrentTime = TimeSpan.FromSeconds(0d);
            WeaponChannel.Volume = 0.2f;           
            WeaponPlayer.Init(WeaponChannel);
            WeaponPlayer.Play();
        }

        /// <summary>
        /// Works on the animation clock rather than on ammo: when a pistol fire animation is inside
        /// the window given for it, the animation is moved past that window and a dry-fire sound
        /// plays.
        /// </summary>
        public void RestrictFire()
        {
            if (Function.Call<bool>("IS_CHAR_PLAYING_ANIM", Game.LocalPlayer.Character, "gun@deagle", "fire"))
            {
                Pointer animTime = new Pointer(typeof (float));
                Function.Call("GET_CHAR_ANIM_CURRENT_TIME", Game.LocalPlayer.Character, "gun@deagle", "fire", animTime);
                // Standing and crouched fire skip from between 0.8 and 0.92 to 0.93, so a shot
                // timed in that window is not played out.
                if (((float) animTime > 0.8f) && ((float) animTime < 0.92f))
                {
                    Function.Call("SET_CHAR_ANIM_CURRENT_TIME", Game.LocalPlayer.Character, "gun@deagle", "fire", 0.93f);
                    this.DryFireSound();
                }
            }
            if (Function.Call<bool>("IS_CHAR_PLAYING_ANIM", Game.LocalPlayer.Character, "gun@deagle", "fire_crouch"))
            {
                Pointer animTime = new Pointer(typeof (float));
                Function.Call("GET_CHAR_ANIM_CURRENT_TIME", Game.LocalPlayer.Character, "gun@deagle", "fire_crouch", animTime);
                if (((float) animTime > 0.8f) && ((float) animTime < 0.92f))
                {
                    Function.Call("SET_CHAR_ANIM_CURRENT_TIME", Game.LocalPlayer.Character, "gun@deagle", "fire_crouch",
                        0.93f);
                    this.DryFireSound();
                }
            }
            if (Function.Call<bool>("IS_CHAR_PLAYING_ANIM", Game.LocalPlayer.Character, "cover_l_high_corner", "pistol_blindfire"))
            {
                Pointer animTime = new Pointer(typeof (float));
                Function.Call("GET_CHAR_ANIM_CURRENT_TIME", Game.LocalPlayer.Character, "cover_l_high_corner",
                    "pistol_blindfire", animTime);
                // The high-cover blindfire animations use a wider window, from 0.1 to 0.78, and
                // resume at 0.78.
                if (((float) animTime > 0.1f) && ((float) animTime < 0.78f))
                {
                    Function.Call("SET_CHAR_ANIM_CURRENT_TIME", Game.LocalPlayer.Character, "cover_l_high_corner",
                        "pistol_blindfire", 0.78f);
                    this.DryFireSound();
                }
            }
            if (Function.Call<bool>("IS_CHAR_PLAYING_ANIM", Game.LocalPlayer.Character, "cover_r_high_corner", "pistol_blindfire"))
            {
                Pointer animTime = new Pointer(typeof (float));
                Function.Call("GET_CHAR_ANIM_CURRENT_TIME", Game.LocalPlayer.Character, "cover_r_high_corner",
                    "pistol_blindfire", animTime);
                if (((float) animTime > 0.1f) && ((float) animTime < 0.78f))
                {
                    Function.Call("SET_CHAR_ANIM_CURRENT_TIME", Game.LocalPlayer.Character, "cover_r_high_corner",
                        "pistol_blindfire", 0.78f);
                    this.DryFireSound();
                }
            }
            // These four low-cover queries have their results discarded, so those animations are
            // left unchanged.
            Function.Call<bool>("IS_CHAR_PLAYING_ANIM", Game.LocalPlayer.Character, "cover_l_low_corner", "pistol_blindfire");
            Function.Call<bool>("IS_CHAR_PLAYING_ANIM", Game.LocalPlayer.Character, "cover_r_low_corner", "pistol_blindfire");
            Function.Call<bool>("IS_CHAR_PLAYING_ANIM", Game.LocalPlayer.Character, "cover_l_low_centre", "pistol_blindfire");
            Function.Call<bool>("IS_CHAR_PLAYING_ANIM", Game.LocalPlayer.Character, "cover_r_low_centre", "pistol_blindfire");
        }

        /// <summary>
        /// Plays the M4 firing audio event only when the held weapon is the Glock and its clip
        /// holds 3 or more rounds; every other case returns or falls through without a sound.
        /// </summary>
        public void UnSilenced()
        {
            Weapon type;
            
            if (Game.LocalPlayer.Character.Weapons.Current.AmmoInClip < 3) {
               type = Game.LocalPlayer.Character.Weapons.Current.Type;
               if (type != Weapon.Handgun_Glock)
               {
                   return;
               }
            }
                   
            else
            {
                type = Game.LocalPlayer.Character.Weapons.Current.Type;
                if (type != Weapon.Handgun_Glock)
                {
                    return;
                }
            Function.Call("PLAY_AUDIO_EVENT_FROM_PED", "M4_FIRE", Game.LocalPlayer.Character);
            }
        }

        /// <summary>
        /// Picks a sound by the player's current weapon type: the Desert Eagle plays from the ped,
        /// the other listed weapons play as frontend sounds, and unlisted types play nothing.
        /// </summary>
        public void DryFireSound()
        {
            switch (Game.LocalPlayer.Character.Weapons.Current.Type)
            {
                case Weapon.Handgun_Glock:
                    Function.Call("PLAY_SOUND_FRONTEND", -1, "GENERAL_WEAPONS_HANDGUN_COCK_B_01");
                    break;

                case Weapon.Handgun_DesertEagle:
                    Function.Call("PLAY_SOUND_FROM_PED", -1, "RESIDENT_WEAPONS_EAGLE_DRY",
                        Game.LocalPlayer.Character);
                    break;

                case Weapon.SMG_Uzi:
                    Function.Call("PLAY_SOUND_FRONTEND", -1, "GENERAL_WEAPONS_MP5_ATTACH_CLIP_B_02");
                    break;

                case Weapon.SMG_MP5:
                    Function.Call("PLAY_SOUND_FRONTEND", -1, "GENERAL_WEAPONS_MP5_ATTACH_CLIP_B_01");
                    break;

                case Weapon.Shotgun_Basic:
                    Function.Call("PLAY_SOUND_FRONTEND", -1, "GENERAL_WEAPONS_SHOTGUN_INSERT_SHELL_01");
                    break;

                case Weapon.Shotgun_Baretta:
                    Function.Call("PLAY_SOUND_FRONTEND", -1, "GENERAL_WEAPONS_SHOTGUN_INSERT_SHELL_02");
                    break;

                case Weapon.Rifle_AK47:
                    Function.Call("PLAY_SOUND_FRONTEND", -1, "GENERAL_WEAPONS_AK47_COCK_A_2");
                    break;

                case Weapon.Rifle_M4:
                    Function.Call("PLAY_SOUND_FRONTEND", -1, "GENERAL_WEAPONS_AK47_COCK_B_2");
                    break;

                case Weapon.SniperRifle_Basic:
                    Function.Call("PLAY_SOUND_FRONTEND", -1, "GENERAL_WEAPONS_BOLT_ACTION_1_OPEN_B_1");
                    break;

                case Weapon.SniperRifle_M40A1:
                    Function.Call("PLAY_SOUND_FRONTEND", -1, "GENERAL_WEAPONS_BOLT_ACTION_1_OPEN_B_2");
                    break;
            }
        }
    }
}
