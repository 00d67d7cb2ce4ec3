/*
 * Spawns a glowing weapon pickup in the game world and lets the player collect it, either by
 * topping up ammo or by swapping it for a weapon already carried. The constructor picks a model
 * from the weapon, creates the object high above the source ped and blocks until it exists. A
 * GTA.Timer then drives timer_Tick, which moves the object through numbered steps: set up and
 * colour a light, attach the object to the ped's right hand, then detach and show it so it drops,
 * and finally watch for the player. The light colour chosen in step 1 sets the weapon's group and
 * decides whether Give_Blue, Give_Red or Give_Yellow handles the pickup. Swaps remove the player's
 * weapons of that group and add a new EWeapon for the old weapon to Owner.EWeapons, so dropped
 * weapons go through the same cycle until Delete ends them.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using GTA;
using GTA.Native;


namespace GrabbinPills
{
    ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// 
    /// PILL OBJECT CREATION SCRIPT
    /// 
    ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

    public class EWeapon
    {

        /// <summary>
        /// Drives timer_Tick at the interval passed to the constructor; Delete stops it.
        /// </summary>
        private GTA.Timer timer;
        /// <summary>
        /// Model name chosen from wpn. Step 1 also reads it to pick the glow colour, and
        /// "AMB_BRICK" marks a weapon with no entry in the constructor's switch.
        /// </summary>
        private String model;
        /// <summary>
        /// Stays false until the Action key has been seen released during step 4, so a press
        /// already held when the pickup appears cannot trigger a swap. Every new instance starts
        /// false, including the ones dropped by a swap.
        /// </summary>
        private Boolean AcceptInput;
        /// <summary>
        /// When false, the pickup is held off until the player has been at least 1.3 units away
        /// (see step 4).
        /// </summary>
        private Boolean EnablePickup;

        private Weapon wpn;
        private GTA.Object obj;
        private Room room;
        /// <summary>
        /// Created in step 1. Its colour is read back in step 4 to choose the handler, so the
        /// colours set here must match the groups tested in the Give_ methods.
        /// </summary>
        private Light light;
        /// <summary>
        /// 0 while constructing, 1 once the object exists, then 2, 3 and 4 as ticks advance; 4 is
        /// the live pickup state.
        /// </summary>
        private int Step;
        /// <summary>
        /// DateTime.Now.Ticks at creation, in 100-nanosecond units.
        /// </summary>
        private long creationTime;
        /// <summary>
        /// Starts 12,000,000,000 ticks (1200 s) after creation, which is later than the 600 s
        /// lifetime. Any value above creationTime + 600 s therefore means ammo has not yet run out.
        /// When ammo reaches zero it is set to the current time, which starts a 60 s countdown.
        /// </summary>
        private long zeroedTime;

        /// <summary>
        /// Ped whose right hand the object is attached to in step 2, so the pickup drops from
        /// there.
        /// </summary>
        private GTA.Ped dped;
        /// <summary>
        /// Ped that can collect the pickup and receives the weapons.
        /// </summary>
        private GTA.Ped playerped;
        /// <summary>
        /// Rounds the pickup still carries. Top-ups lower it, and for non-melee weapons zero starts
        /// the fade-out in timer_Tick.
        /// </summary>
        private int ammo;

        /// <summary>
        /// Holds the shared EWeapons list; swaps add their dropped weapon to it under a lock.
        /// </summary>
        private PillController Owner;

        /// <summary>
        /// Chooses the model, records the timestamps, hooks up the timer and waits until the object
        /// exists. The object is spawned 200 units above dped and hidden, and step 2 moves it onto
        /// the ped's hand.
        /// </summary>
        public EWeapon(GTA.Ped dped, Weapon wpn, GTA.Ped playerped, int ammo, int tickInterval, Room room, Boolean EnablePickup, PillController owner)
        {
            this.wpn = wpn;
            this.EnablePickup = EnablePickup;
            Owner = owner;
            creationTime = DateTime.Now.Ticks;
            zeroedTime = creationTime + 12000000000L;
            // Fallback for any weapon not listed below; step 1 deletes a pickup that uses it.
            model = "AMB_BRICK";
            switch (this.wpn)
            {
                case Weapon.Melee_Knife:
                    model = "W_KNIFE";
                    break;
                case Weapon.Handgun_Glock:
                    model = "W_GLOCK";
                    break;
                case Weapon.Handgun_DesertEagle:
                    model = "W_EAGLE";
                    break;
                case Weapon.SMG_Uzi:
                    model = "W_UZI";
                    break;
                case Weapon.SMG_MP5:
                    model = "W_MP5";
                    break;
                case Weapon.Melee_BaseballBat:
                    model = "W_BAT";
                    break;
                case Weapon.Melee_PoolCue:
                    model = "W_CUE";
                    break;
                case Weapon.Shotgun_Baretta:
                    model = "W_PUMPSHOT";
                    break;
                case Weapon.Shotgun_Basic:
                    model = "W_SHOTGUN";
                    break;
                case Weapon.Rifle_AK47:
                    model = "W_AK47";
                    break;
                case Weapon.Rifle_M4:
                    model = "W_M4";
                    break;
                case Weapon.SniperRifle_Basic:
                    model = "W_PSG1";
                    break;
                case Weapon.SniperRifle_M40A1:
                    model = "W_RIFLE";
                    break;
                case Weapon.Heavy_RocketLauncher:
                    model = "RPG";
                    break;
                case Weapon.Thrown_Molotov:
                    model = "W_MOLOTOV";
                    break;
                case Weapon.Thrown_Grenade:
                    model = "W_GRENADE";
                    break;
                default:
                    break;
            }

            this.room = room;
            this.dped = dped;
            this.playerped = playerped;
            this.ammo = ammo;
            
            Step = 0;
            AcceptInput = false;
            timer = new GTA.Timer(tickInterval, true);
            timer.Tick += new EventHandler(timer_Tick);

            // Each pass requests the object and then waits one frame at a time, up to 31 frames (j
            // from 0 to 30). If the object still does not exist, the outer loop requests it again.
            do
            {
                int j = 0;

                obj = World.CreateObject(new Model(model), Vector3.Add(dped.Position, new Vector3(0, 0, 200)));

                while (!Game.Exists(obj) && j <= 30)
                {
                    Game.WaitInCurrentScript(0);
                    j++;
                }
            } while (!Game.Exists(obj));
            
            // Stays hidden until step 3 shows it.
            obj.Visible = false;
            // Marks construction as done, so the first tick starts configuring the object.
            Step = 1;
            
        }

        /// <summary>
        /// Exposes the spawned object; the field still holds the reference after Delete.
        /// </summary>
        public GTA.Object Obj
        {
            get { return obj; }
        }

        /// <summary>
        /// Removes the object, turns off the glow and stops the timer.
        /// </summary>
        public void Delete()
        {
            if (Game.Exists(obj))
            {
                // Detached first because, if Delete runs before step 3, the object may still be
                // attached to dped's hand.
                obj.Detach();
                obj.Delete();     
            }
            light.Disable();
            // Stops further ticks. The Game.Exists guard in timer_Tick also skips a deleted
            // object.
            timer.Stop();
        }

        /// <summary>
        /// Steps are tested in descending order (4, 3, 2, 1), so a step set in one block is not
        /// seen until the next tick. Each tick therefore advances at most one step, which leaves
        /// one engine tick each for configuring, attaching and detaching. The expiry checks at the
        /// end run on every tick while the object exists.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            

            if (Game.Exists(obj))
            {
                if (Step == 4)
                {
                    // Keeps the glow 0.1 above the ground point under the object as it falls or
                    // moves.
                    light.Position = Vector3.Add(obj.Position.ToGround(), new Vector3(0, 0, 0.1f));
                    // Relights a glow that is off, but only while ammo remains, so an emptied
                    // pickup stays dark.
                    if (light.Enabled == false && PillController.EnableGlow == true && ammo > 0)
                    {
                        light.Enabled = true;
                    }
                    // Arms a pickup created with EnablePickup false once the player is 1.3 or more
                    // away. The pickup radius below is 1.2, so the player must walk off and come
                    // back.
                    if (!EnablePickup && playerped.isAlive && obj.Position.ToGround().DistanceTo(playerped.Position.ToGround()) >= 1.3)
                    {
                        EnablePickup = true;
                    }
                    // Both positions are projected to the ground before measuring. Pickup is
                    // blocked while the player is dead or in a vehicle.
                    if (EnablePickup && !playerped.isInVehicle() && playerped.isAlive && obj.Position.ToGround().DistanceTo(playerped.Position.ToGround()) <= 1.2)
                    {
                        // The colour from step 1 names the group: blue for knife, pistols and
                        // SMGs; red for bat, cue, shotguns, rifles and rocket launcher; goldenrod
                        // for thrown weapons. A silver light matches none of these and is never
                        // picked up.
                        if (light.Color == Color.FromArgb(255, 60, 100, 255))
                        {
                            Give_Blue();
                        }
                        if (light.Color == Color.Red)
                        {
                            Give_Red();
                        }
                        if (light.Color == Color.Goldenrod)
                        {
                            Give_Yellow();
                        }
                    }
                    // Only a release arms input, and nothing in this class sets it back to false.
                    if (!Game.isGameKeyPressed(GameKey.Action) && AcceptInput == false)
                    {
                        AcceptInput = true;
                    }
                }
                if (Step == 3)
                {
                    // Shown and given collision while still attached, then detached so it drops
                    // from the hand position.
                    obj.Visible = true;
                    obj.Collision = true;
                    Function.Call("SET_OBJECT_COLLISION", obj, true);
                    Function.Call("DETACH_OBJECT", obj, 1);

                    // EnableGlow is read here and again in step 4, so turning it on later lights
                    // existing pickups.
                    if (PillController.EnableGlow == true)
                    {
                        light.Enabled = true;
                    }
                    else
                    {
                        light.Enabled = false;
                    }

                    Step = 4;
                }
                // If dped no longer exists, Step stays at 2 and the object stays hidden until it
                // times out.
                if (Step == 2 && Game.Exists(dped))
                {
                    Function.Call("ATTACH_OBJECT_TO_PED", obj, dped, (int)Bone.RightHand, 0, 0, 0, 0, 0, 0, 0);
                    Step = 3;
                }
                if (Step == 1 && Game.Exists(obj))
                {
                    // Kept hidden and without collision until step 3. It is unfrozen so it can
                    // fall once detached.
                    obj.Visible = false;
                    obj.CurrentRoom = room;
                    Function.Call("FREEZE_OBJECT_POSITION", obj, false);
                    Function.Call("SET_OBJECT_COLLISION", obj, false);
                    
                    // Silver stays for any model not listed in the switch below.
                    light = new Light(Color.Silver, 1f, 20f);

                    switch (model)
                    {
                        case "W_KNIFE":
                        case "W_GLOCK":
                        case "W_EAGLE":
                        case "W_UZI":
                        case "W_MP5":
                            light.Color = Color.FromArgb(255,60,100,255);
                            break;
                        case "W_BAT":
                        case "W_CUE":
                        case "W_PUMPSHOT":
                        case "W_SHOTGUN":
                        case "W_AK47":
                        case "W_M4":
                        case "W_RIFLE":
                        case "RPG":
                        case "W_PSG1":
                            light.Color = Color.Red;
                            break;
                        case "W_MOLOTOV":
                        case "W_GRENADE":
                            light.Color = Color.Goldenrod;
                            break;
                        case "AMB_BRICK":
                            // A brick means wpn had no model, so the pickup is removed before it
                            // is ever shown. Step still becomes 2, but the Game.Exists guard stops
                            // later ticks from doing anything.
                            Delete();
                            break;
                        default:
                            break;
                    }

                    Step = 2;
                }
                // Runs at most once, because the first test is true only while zeroedTime still
                // holds its initial value. Melee weapons are exempt, so a zero-ammo knife, bat or
                // cue keeps its full lifetime. Example: ammo reaches 0 at 30 s, so zeroedTime
                // becomes creation + 30 s, which is below creation + 600 s, and this branch stays
                // false from then on.
                if (zeroedTime > creationTime + 6000000000L && ammo == 0 && wpn != Weapon.Melee_BaseballBat && wpn != Weapon.Melee_Knife && wpn != Weapon.Melee_PoolCue)
                {
                    zeroedTime = DateTime.Now.Ticks;
                    light.Enabled = false;
                }
                // Deletes 600 s (6,000,000,000 ticks) after creation, or 60 s (600,000,000 ticks)
                // after ammo ran out. In the example above, that is at 90 s.
                if (creationTime + 6000000000L <= DateTime.Now.Ticks || zeroedTime + 600000000L <= DateTime.Now.Ticks)
                {
                    this.Delete();
                }
            }
        }

        /// <summary>
        /// Handles blue pickups. A top-up happens if the player has this weapon, or if shared ammo
        /// is on, this is a Glock, Uzi or MP5, and the player holds one of those three. If the
        /// player holds any other blue-group weapon, only Action swaps. Otherwise the weapon is
        /// given outright.
        /// </summary>
        private void Give_Blue()
        {
            
            // Saved so the player keeps holding it after the new weapon is given.
            Weapon weaponInHand = playerped.Weapons.Current;

            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)wpn) || ( (PillController.SharedAmmo && (wpn == Weapon.Handgun_Glock || wpn == Weapon.SMG_Uzi || wpn == Weapon.SMG_MP5)) && ( Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Handgun_Glock) || Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.SMG_Uzi) || Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.SMG_MP5)) ) )
            {
                Weapon currenttokeep = wpn;

                // Later checks win, so when several are held the MP5 is preferred over the Uzi,
                // and the Uzi over the Glock. If none is held, currenttokeep stays wpn.
                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Handgun_Glock))
                {
                    currenttokeep = Weapon.Handgun_Glock;
                }
                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.SMG_Uzi))
                {
                    currenttokeep = Weapon.SMG_Uzi;
                }
                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.SMG_MP5))
                {
                    currenttokeep = Weapon.SMG_MP5;
                }
                // A different shared-ammo weapon can be swapped in on Action. The swap takes the
                // pickup, so the top-up below is skipped.
                if (currenttokeep != wpn && Game.isGameKeyPressed(GameKey.Action) && AcceptInput == true)
                {
                    SwapBlue(weaponInHand);
                    return;
                }

                // Out parameters filled by the native getters below.
                Pointer currentpool = new Pointer(typeof(int));
                Pointer clippool = new Pointer(typeof(int));
                Pointer maxpool = new Pointer(typeof(int));
                Pointer maxclip = new Pointer(typeof(int));

                Function.Call("GET_AMMO_IN_CHAR_WEAPON", playerped, (int)currenttokeep, currentpool);
                Function.Call("GET_AMMO_IN_CLIP", playerped, (int)currenttokeep, clippool);
                Function.Call("GET_MAX_AMMO", playerped, (int)currenttokeep, maxpool);
                Function.Call("GET_MAX_AMMO_IN_CLIP", playerped, (int)currenttokeep, maxclip);

                // The ceiling is max ammo minus the empty room in the clip. Example: max 500, clip
                // size 17 with 10 loaded gives a ceiling of 493. With 480 carried and 30 in the
                // pickup, the set gives 510.
                if (ammo > 0 && (int)currentpool < ((int)maxpool - ((int)maxclip - (int)clippool)) )
                {
                    Function.Call("SET_CHAR_AMMO", playerped, (int)currenttokeep, (int)currentpool + ammo);
                    ClipSound(); ammo = 0;
                }

                // Re-read after the set so the clamp below uses the values the game now reports.
                Function.Call("GET_AMMO_IN_CHAR_WEAPON", playerped, (int)currenttokeep, currentpool);
                Function.Call("GET_AMMO_IN_CLIP", playerped, (int)currenttokeep, clippool);
                Function.Call("GET_MAX_AMMO", playerped, (int)currenttokeep, maxpool);
                Function.Call("GET_MAX_AMMO_IN_CLIP", playerped, (int)currenttokeep, maxclip);

                // Trims the player back to the ceiling and leaves the excess in the pickup.
                // Continuing the example, 510 is over 493, so the player ends with 493 and the
                // pickup keeps 17. If ammo is 0 here, the object stays until the 60 s countdown in
                // timer_Tick removes it.
                if ((int)currentpool > ((int)maxpool - ((int)maxclip - (int)clippool)))
                {
                    ammo = (int)currentpool - ((int)maxpool - ((int)maxclip - (int)clippool));
                    Function.Call("SET_CHAR_AMMO", playerped, (int)currenttokeep, (int)maxpool - ((int)maxclip - (int)clippool));
                }
            }
            else
            {
                // The player holds a blue-group weapon that did not qualify for a top-up, so the
                // slot is taken and only a swap can replace it.
                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Melee_Knife) || Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Handgun_Glock) || Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Handgun_DesertEagle) || Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.SMG_Uzi) || Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.SMG_MP5))
                {
                    if (Game.isGameKeyPressed(GameKey.Action) && AcceptInput == true)
                    {
                        SwapBlue(weaponInHand);
                    }
                }
                else
                {
                    // A pickup holding 0 rounds, such as a dropped knife, is still given with one.
                    if (ammo == 0)
                    {
                        ammo = 1;
                    }
                    Function.Call("GIVE_WEAPON_TO_CHAR", playerped, (int)wpn, ammo, 1);
                    // Restores the weapon held before the pickup, so collecting does not switch
                    // what the player holds.
                    Function.Call("SET_CURRENT_CHAR_WEAPON", playerped, (int)weaponInHand, 1);
                    Function.Call("SET_AMMO_IN_CLIP", playerped, (int)wpn, ammo);
                    ClipSound();
                    Delete();
                }
            }
        }

        /// <summary>
        /// Same flow as Give_Blue for red pickups. Shared ammo links only the two shotguns, and
        /// Shotgun_Basic is preferred when both are held.
        /// </summary>
        private void Give_Red()
        {

            // Saved so the hand weapon can be restored after a give or swap.
            Weapon weaponInHand = playerped.Weapons.Current;

            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)wpn) || ((PillController.SharedAmmo && (wpn == Weapon.Shotgun_Baretta || wpn == Weapon.Shotgun_Basic)) && (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Shotgun_Baretta) || Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Shotgun_Basic)) ))
            {
                Weapon currenttokeep = wpn;

                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Shotgun_Baretta))
                {
                    currenttokeep = Weapon.Shotgun_Baretta;
                }
                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Shotgun_Basic))
                {
                    currenttokeep = Weapon.Shotgun_Basic;
                }

                if (currenttokeep != wpn && Game.isGameKeyPressed(GameKey.Action) && AcceptInput == true)
                {
                    SwapRed(weaponInHand);
                    return;
                }

                Pointer currentpool = new Pointer(typeof(int));
                Pointer clippool = new Pointer(typeof(int));
                Pointer maxpool = new Pointer(typeof(int));
                Pointer maxclip = new Pointer(typeof(int));

                Function.Call("GET_AMMO_IN_CHAR_WEAPON", playerped, (int)currenttokeep, currentpool);
                Function.Call("GET_AMMO_IN_CLIP", playerped, (int)currenttokeep, clippool);
                Function.Call("GET_MAX_AMMO", playerped, (int)currenttokeep, maxpool);
                Function.Call("GET_MAX_AMMO_IN_CLIP", playerped, (int)currenttokeep, maxclip);

                // Same ceiling as Give_Blue: max ammo less the unfilled part of the clip.
                if (ammo > 0 && (int)currentpool < ((int)maxpool - ((int)maxclip - (int)clippool)))
                {
                    Function.Call("SET_CHAR_AMMO", playerped, (int)currenttokeep, (int)currentpool + ammo);
                    ClipSound(); ammo = 0;
                }

                Function.Call("GET_AMMO_IN_CHAR_WEAPON", playerped, (int)currenttokeep, currentpool);
                Function.Call("GET_AMMO_IN_CLIP", playerped, (int)currenttokeep, clippool);
                Function.Call("GET_MAX_AMMO", playerped, (int)currenttokeep, maxpool);
                Function.Call("GET_MAX_AMMO_IN_CLIP", playerped, (int)currenttokeep, maxclip);

                // Excess above the ceiling goes back into the pickup, which stays until its timers
                // expire.
                if ((int)currentpool > ((int)maxpool - ((int)maxclip - (int)clippool)))
                {
                    ammo = (int)currentpool - ((int)maxpool - ((int)maxclip - (int)clippool));
                    Function.Call("SET_CHAR_AMMO", playerped, (int)currenttokeep, (int)maxpool - ((int)maxclip - (int)clippool));
                }
            }
            else
            {
                    // The player holds a weapon from the red group's slot list, so collecting
                    // means swapping on Action.
                    if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Melee_BaseballBat) || Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Shotgun_Basic) || Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Shotgun_Baretta) || Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Rifle_AK47) || Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Rifle_M4) || Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.SniperRifle_Basic) || Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Heavy_RocketLauncher) || Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.SniperRifle_M40A1))
                    {
                        if (Game.isGameKeyPressed(GameKey.Action) && AcceptInput == true)
                        {
                            SwapRed(weaponInHand);
                        }
                    }
                    else
                    {
                        // Zero-ammo pickups such as a dropped bat are given with one round.
                        if (ammo == 0)
                        {
                            ammo = 1;
                        }
                        Function.Call("GIVE_WEAPON_TO_CHAR", playerped, (int)wpn, ammo, 1);
                        Function.Call("SET_CURRENT_CHAR_WEAPON", playerped, (int)weaponInHand, 1);
                        Function.Call("SET_AMMO_IN_CLIP", playerped, (int)wpn, ammo);
                        ClipSound();
                        Delete();
                    }
                
            }
        }

        /// <summary>
        /// Handles thrown weapons, with no shared ammo: a top-up happens only when the player has
        /// this exact weapon. Unlike the other handlers, the object is removed as soon as its ammo
        /// is used up. A molotov–grenade exchange is done inline here rather than through a Swap
        /// method.
        /// </summary>
        private void Give_Yellow()
        {

            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)wpn))
            {
                Pointer currentpool = new Pointer(typeof(int));
                Pointer clippool = new Pointer(typeof(int));
                Pointer maxpool = new Pointer(typeof(int));
                Pointer maxclip = new Pointer(typeof(int));

                Function.Call("GET_AMMO_IN_CHAR_WEAPON", playerped, (int)wpn, currentpool);
                Function.Call("GET_AMMO_IN_CLIP", playerped, (int)wpn, clippool);
                Function.Call("GET_MAX_AMMO", playerped, (int)wpn, maxpool);
                Function.Call("GET_MAX_AMMO_IN_CLIP", playerped, (int)wpn, maxclip);

                if (ammo > 0 && (int)currentpool < ((int)maxpool - ((int)maxclip - (int)clippool)) )
                {
                    Function.Call("SET_CHAR_AMMO", playerped, (int)wpn, (int)currentpool + ammo);
                    ClipSound(); ammo = 0;
                }

                Function.Call("GET_AMMO_IN_CHAR_WEAPON", playerped, (int)wpn, currentpool);
                Function.Call("GET_AMMO_IN_CLIP", playerped, (int)wpn, clippool);
                Function.Call("GET_MAX_AMMO", playerped, (int)wpn, maxpool);
                Function.Call("GET_MAX_AMMO_IN_CLIP", playerped, (int)wpn, maxclip);

                if ((int)currentpool > ((int)maxpool - ((int)maxclip - (int)clippool)))
                {
                    ammo = (int)currentpool - ((int)maxpool - ((int)maxclip - (int)clippool));
                    Function.Call("SET_CHAR_AMMO", playerped, (int)wpn, (int)maxpool - ((int)maxclip - (int)clippool));
                }

                // Zero means the player took everything; leftover ammo keeps the pickup in the
                // world.
                if (ammo <= 0)
                {
                    this.Delete();
                    return;
                }
            }
            else
            {
                Weapon weaponInHand = playerped.Weapons.Current;

                // The player carries the other thrown weapon, so only Action exchanges them.
                if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Thrown_Molotov) || Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Thrown_Grenade))
                {
                    if (Game.isGameKeyPressed(GameKey.Action) && AcceptInput == true)
                    {
                        var oldWeapon = Weapon.Unarmed;
                        Pointer oldWeaponAmmo = new Pointer(typeof(int));

                        if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Thrown_Molotov))
                        {
                            oldWeapon = Weapon.Thrown_Molotov;
                        }
                        // The grenade wins if both are reported.
                        if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Thrown_Grenade))
                        {
                            oldWeapon = Weapon.Thrown_Grenade;
                        }

                        // Read before the removals so the dropped pickup carries the old count.
                        Function.Call("GET_AMMO_IN_CHAR_WEAPON", playerped, (int)oldWeapon, oldWeaponAmmo);
                        Function.Call("REMOVE_WEAPON_FROM_CHAR", playerped, (int)Weapon.Thrown_Molotov);
                        Function.Call("REMOVE_WEAPON_FROM_CHAR", playerped, (int)Weapon.Thrown_Grenade);

                        lock (Owner.EWeapons)
                        {
                            // The old weapon is dropped at the player's position with pickup
                            // enabled. Its AcceptInput starts false, so the Action press that
                            // caused this swap cannot swap it straight back.
                            Owner.EWeapons.Add(new EWeapon(playerped, oldWeapon, playerped, (int)oldWeaponAmmo, 5, playerped.CurrentRoom, true, Owner));
                        }

                        Function.Call("GIVE_WEAPON_TO_CHAR", playerped, (int)wpn, ammo, 1);
                        Function.Call("SET_CURRENT_CHAR_WEAPON", playerped, (int)weaponInHand, 1);
                        Function.Call("SET_AMMO_IN_CLIP", playerped, (int)wpn, ammo);
                        
                        ClipSound();
                        
                        this.Delete();
                        return;
                    }
                }
                else
                {
                    // The player has no thrown weapon, so this one is given directly.
                    Function.Call("GIVE_WEAPON_TO_CHAR", playerped, (int)wpn, ammo, 1);
                    Function.Call("SET_CURRENT_CHAR_WEAPON", playerped, (int)weaponInHand, 1);
                    Function.Call("SET_AMMO_IN_CLIP", playerped, (int)wpn, ammo);
                    ClipSound();
                    this.Delete();
                }
                
            }
        }

        /// <summary>
        /// Exchanges the player's blue-group weapon for this pickup. It records the old weapon and
        /// its ammo, removes every blue-group weapon, drops the old one as a new pickup and gives
        /// this one.
        /// </summary>
        private void SwapBlue(Weapon weaponInHand)
        {

            // Raised to one so the give and clip calls below never receive 0.
            if (ammo == 0)
            {
                ammo = 1;
            }

            var oldWeapon = Weapon.Unarmed;
            
            Pointer oldWeaponAmmo = new Pointer(typeof(int));

            // Checked in order: knife, Glock, Desert Eagle, Uzi, MP5. The last one held becomes
            // the dropped weapon.
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Melee_Knife))
            {
                oldWeapon = Weapon.Melee_Knife;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Handgun_Glock))
            {
                oldWeapon = Weapon.Handgun_Glock;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Handgun_DesertEagle))
            {
                oldWeapon = Weapon.Handgun_DesertEagle;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.SMG_Uzi))
            {
                oldWeapon = Weapon.SMG_Uzi;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.SMG_MP5))
            {
                oldWeapon = Weapon.SMG_MP5;
            }

            // Captured before the removals below.
            Function.Call("GET_AMMO_IN_CHAR_WEAPON", playerped, (int)oldWeapon, oldWeaponAmmo);

            Function.Call("REMOVE_WEAPON_FROM_CHAR", playerped, (int)Weapon.Melee_Knife);
            Function.Call("REMOVE_WEAPON_FROM_CHAR", playerped, (int)Weapon.Handgun_Glock);
            Function.Call("REMOVE_WEAPON_FROM_CHAR", playerped, (int)Weapon.Handgun_DesertEagle);
            Function.Call("REMOVE_WEAPON_FROM_CHAR", playerped, (int)Weapon.SMG_Uzi);
            Function.Call("REMOVE_WEAPON_FROM_CHAR", playerped, (int)Weapon.SMG_MP5);

            // Locked because the owner's list is shared. The new instance's constructor runs here,
            // so the dropped pickup exists and is registered before this one deletes itself.
            lock (Owner.EWeapons)
            {
                Owner.EWeapons.Add(new EWeapon(playerped, oldWeapon, playerped, (int)oldWeaponAmmo, 5, playerped.CurrentRoom, true, Owner));
            }

            Function.Call("GIVE_WEAPON_TO_CHAR", playerped, (int)wpn, ammo, 1);
            // Keeps the player holding the weapon they had before the swap.
            Function.Call("SET_CURRENT_CHAR_WEAPON", playerped, (int)weaponInHand, 1);
            Function.Call("SET_AMMO_IN_CLIP", playerped, (int)wpn, ammo);
            ClipSound();
            // This pickup is consumed by the swap.
            Delete();
        }

        /// <summary>
        /// Same as SwapBlue for the red group. The check order is bat, Shotgun_Basic,
        /// Shotgun_Baretta, AK47, M4, SniperRifle_Basic, M40A1 and rocket launcher, and the last
        /// one held is dropped.
        /// </summary>
        private void SwapRed(Weapon weaponInHand)
        {
            if (ammo == 0)
            {
                ammo = 1;
            }

            var oldWeapon = Weapon.Unarmed;

            Pointer oldWeaponAmmo = new Pointer(typeof(int));

            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Melee_BaseballBat))
            {
                oldWeapon = Weapon.Melee_BaseballBat;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Shotgun_Basic))
            {
                oldWeapon = Weapon.Shotgun_Basic;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Shotgun_Baretta))
            {
                oldWeapon = Weapon.Shotgun_Baretta;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Rifle_AK47))
            {
                oldWeapon = Weapon.Rifle_AK47;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Rifle_M4))
            {
                oldWeapon = Weapon.Rifle_M4;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.SniperRifle_Basic))
            {
                oldWeapon = Weapon.SniperRifle_Basic;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.SniperRifle_M40A1))
            {
                oldWeapon = Weapon.SniperRifle_M40A1;
            }
            if (Function.Call<bool>("HAS_CHAR_GOT_WEAPON", playerped, (int)Weapon.Heavy_RocketLauncher))
            {
                oldWeapon = Weapon.Heavy_RocketLauncher;
            }

            // Captured before all red-group weapons are removed.
            Function.Call("GET_AMMO_IN_CHAR_WEAPON", playerped, (int)oldWeapon, oldWeaponAmmo);
                
            Function.Call("REMOVE_WEAPON_FROM_CHAR", playerped, (int)Weapon.Melee_BaseballBat);
            Function.Call("REMOVE_WEAPON_FROM_CHAR", playerped, (int)Weapon.Shotgun_Basic);
            Function.Call("REMOVE_WEAPON_FROM_CHAR", playerped, (int)Weapon.Shotgun_Baretta);
            Function.Call("REMOVE_WEAPON_FROM_CHAR", playerped, (int)Weapon.Rifle_AK47);
            Function.Call("REMOVE_WEAPON_FROM_CHAR", playerped, (int)Weapon.Rifle_M4);
            Function.Call("REMOVE_WEAPON_FROM_CHAR", playerped, (int)Weapon.SniperRifle_Basic);
            Function.Call("REMOVE_WEAPON_FROM_CHAR", playerped, (int)Weapon.SniperRifle_M40A1);
            Function.Call("REMOVE_WEAPON_FROM_CHAR", playerped, (int)Weapon.Heavy_RocketLauncher);

            lock (Owner.EWeapons)
            {
                // The dropped weapon becomes a new pickup at the player's position with pickup
                // enabled.
                Owner.EWeapons.Add(new EWeapon(playerped, oldWeapon, playerped, (int)oldWeaponAmmo, 5, playerped.CurrentRoom, true, Owner));
            }

            Function.Call("GIVE_WEAPON_TO_CHAR", playerped, (int)wpn, ammo, 1);
            Function.Call("SET_CURRENT_CHAR_WEAPON", playerped, (int)weaponInHand, 1);
            Function.Call("SET_AMMO_IN_CLIP", playerped, (int)wpn, ammo);
            ClipSound();
            Delete();
        }

        /// <summary>
        /// Plays the owner's shared weapon sound, then a frontend sound chosen by wpn. The pool cue
        /// and rocket launcher have no case here, so only the shared sound plays for them.
        /// </summary>
        private void ClipSound()
        {
            PillController.WeaponSound();

            switch (this.wpn)
            {

                case Weapon.Melee_Knife:
                    Function.Call("PLAY_SOUND_FRONTEND", -1, "GENERAL_MELEE_KNIFE_SLASH_1");
                    break;
                case Weapon.Handgun_Glock:
                    Function.Call("PLAY_SOUND_FRONTEND", -1, "GENERAL_WEAPONS_HANDGUN_COCK_B_01");
                    break;
                case Weapon.Handgun_DesertEagle:
                    Function.Call("PLAY_SOUND_FRONTEND", -1, "GENERAL_WEAPONS_DEAGLE_COCK_B");
                    break;
                case Weapon.SMG_Uzi:
                    Function.Call("PLAY_SOUND_FRONTEND", -1, "GENERAL_WEAPONS_MP5_ATTACH_CLIP_B_02");
                    break;
                case Weapon.SMG_MP5:
                    Function.Call("PLAY_SOUND_FRONTEND", -1, "GENERAL_WEAPONS_MP5_ATTACH_CLIP_B_01");
                    break;
                case Weapon.Melee_BaseballBat:
                    Function.Call("PLAY_SOUND_FRONTEND", -1, "COLLISIONS_COLLISIONS_RESONANT_WOOD_PARTICLE_1");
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
                case Weapon.Thrown_Molotov:
                    Function.Call("PLAY_SOUND_FRONTEND", -1, "GENERAL_EXPLOSIONS_MOLOTOV_WOOF_NEAR2_L");
                    Function.Call("PLAY_SOUND_FRONTEND", -1, "GENERAL_EXPLOSIONS_MOLOTOV_WOOF_NEAR2_R");
                    break;
                case Weapon.Thrown_Grenade:
                    Function.Call("PLAY_SOUND_FRONTEND", -1, "COLLISIONS_COLLISIONS_GRENADEd");
                    break;
                default:
                    break;
            }
        }


    }
   
}
