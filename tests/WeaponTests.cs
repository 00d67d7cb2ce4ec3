/*
 * Runs the whole script through Play.Run with settings lines and host commands, then reads the log
 * of state dumps it returns. Where several states are printed, splitting on newline plus "player "
 * leaves the text before the first dump at index 0, so states[1] is the first dump. Defaults
 * passes no settings lines.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PickupTests
{
    public class WeaponTests
    {
        private static readonly string[] Defaults = new string[0];

        [Fact]
        public void ADeadGunmansWeaponDropsLitWithItsMagazineCount()
        {
            // After five shots, 25 rounds are left in the Uzi's magazine, and that is what the
            // pickup gives; an Uzi that never fires gives 30 in the next test.
            string output = Play.Run(Defaults, "ped DRIVER SMG_Uzi 120 3 0", "wait 50", "shoot 1 5", "wait 100", "kill 1",
                "wait 300", "state", "move 3 0", "wait 50", "state");
            // The light sits 0.1 above the pickup.
            Assert.Contains("object 1 W_UZI at (3, 0, 0) visible\nlight ff3c64ff at (3, 0, 0.1)\n", output);
            Assert.Contains("health 100 holding Unarmed; SMG_Uzi ammo 25 clip 25\n", output);
        }

        [Fact]
        public void TakingTopsUpASharedAmmoWeaponAndSwapsOnlyOnAFreshAction()
        {
            // Action is held from the start, so walking onto the Uzi only adds its rounds to the
            // Glock's shared ammo, 40 plus 30 making 70. The swap needs Action to be released and
            // pressed again.
            string output = Play.Run(Defaults, "give Handgun_Glock 40", "press Action", "ped DRIVER SMG_Uzi 120 3 0", "wait 50",
                "kill 1", "wait 100", "move 3 0", "wait 50", "state", "release Action", "wait 20", "press Action", "wait 50", "state");
            Assert.Contains("holding Handgun_Glock; Handgun_Glock ammo 70 clip 17\n", output);
            // The emptied Uzi stays as object 1, with no light line before world.
            Assert.Contains("object 1 W_UZI at (3, 0, 0) visible\nworld", output);
            // The dropped Glock's 70 rounds go straight into the Uzi, which shares its ammunition.
            Assert.Contains("holding Unarmed; SMG_Uzi ammo 71 clip 1\n", output);
            // The emptied Uzi still gives one round, making 71, and the Glock is dropped as object
            // 2 where the player stands.
            Assert.Contains("object 2 W_GLOCK at (3, 0, 0) visible\nworld", output);
        }

        [Fact]
        public void TheDropKeyDropsTheWeaponInHandOncePerPress()
        {
            // Z is still held when the Glock is given, so the Glock is not dropped. Once Z is
            // released and pressed again, nothing is in hand, so nothing is dropped.
            string output = Play.Run(Defaults, "give Rifle_AK47 60", "wait 20", "press Z", "wait 50", "give Handgun_Glock 40",
                "wait 50", "state", "release Z", "select Unarmed", "wait 20", "press Z", "wait 50", "state",
                "move 2 0", "wait 50", "move 0 0", "wait 50", "state");
            Assert.Contains("holding Handgun_Glock; Handgun_Glock ammo 40 clip 17\nobject 1 W_AK47 at (0, 0, 0) visible\nlight Red at (0, 0, 0.1)\n", output);
            Assert.Contains("holding Unarmed; Handgun_Glock ammo 40 clip 17\nobject 1 W_AK47 at (0, 0, 0) visible\nlight", output);
            // Going 2 away and coming back releases the dropped AK, so the player retakes it with
            // its 60 rounds.
            Assert.Contains("holding Unarmed; Handgun_Glock ammo 40 clip 17; Rifle_AK47 ammo 60 clip 30\nworld", output);
        }

        [Fact]
        public void ASecondWeaponOfAClassDropsTheOneHeldBefore()
        {
            string output = Play.Run(new[] { "Shared Ammunition=false" }, "give Handgun_Glock 40", "wait 50", "give SMG_MP5 30",
                "wait 100", "state");
            // With shared ammunition off, the MP5 replaces the Glock, which is dropped at the
            // player's feet with the same light value as the Uzi pickups.
            Assert.Contains("holding SMG_MP5; SMG_MP5 ammo 30 clip 30\nobject 1 W_GLOCK at (0, 0, 0) visible\nlight ff3c64ff", output);
        }

        [Fact]
        public void AnEmptiedGunPickupGoesDarkAndGoesSixtySecondsLater()
        {
            string output = Play.Run(Defaults, "give Handgun_Glock 40", "ped DRIVER Handgun_Glock 40 2 0", "wait 20", "kill 1",
                "wait 100", "move 2 0", "wait 50", "state", "wait 59000", "state", "wait 1500", "state");
            // The Glock's 40 plus the dead ped's 17 makes 57 and empties the pickup, which loses
            // its light but stays.
            string[] states = Regex.Split(output, "\nplayer ");
            Assert.Contains("Handgun_Glock ammo 57 clip 17", states[1]);
            Assert.Contains("object 1 W_GLOCK", states[1]);
            Assert.DoesNotContain("light", states[1]);
            // The pickup is still there after 59000 ms, and gone after 1500 more, some 60.5
            // seconds after it was emptied.
            Assert.Contains("object 1 W_GLOCK", states[2]);
            Assert.DoesNotContain("object", states[3]);
        }

        [Fact]
        public void NoPickupGlowsWhenGlowingPickupsIsOff()
        {
            string output = Play.Run(new[] { "Glowing Pickups=false" }, "ped DRIVER SMG_Uzi 120 3 0", "wait 20", "kill 1",
                "wait 100", "state");
            // No light line comes between the object and world.
            Assert.Contains("object 1 W_UZI at (3, 0, 0) visible\nworld", output);
        }

        [Fact]
        public void BlueGivesAtLeastOneRoundTopsUpToMaxLessTheClipsRoomAndSwapsOnAction()
        {
            string output = Play.Run(Defaults, "give Rifle_AK47 30", "give Handgun_Glock 0", "wait 20", "press Z", "wait 50",
                "release Z", "select Rifle_AK47", "move 2 0", "wait 20", "move 0 0", "wait 50", "state",
                "give Handgun_Glock 490", "ped DRIVER Handgun_Glock 40 2 0", "ped DRIVER Handgun_DesertEagle 40 4 0", "wait 20",
                "kill 1", "kill 2", "wait 100", "move 2 0", "wait 50", "state", "move 4 0", "wait 50", "press Action", "wait 50", "state");
            string[] states = Regex.Split(output, "\nplayer ");
            // Dropping the empty Glock and walking 2 away and back retakes it with one round, the
            // least a pickup gives.
            Assert.Contains("holding Rifle_AK47; Rifle_AK47 ammo 30 clip 30; Handgun_Glock ammo 1 clip 1\nworld", states[1]);
            // The Glock pickup tops the total only up to 500 and stays lit at (2, 0, 0), so it
            // still holds rounds.
            Assert.Contains("Handgun_Glock ammo 500 clip 17", states[2]);
            Assert.Contains("object 2 W_GLOCK at (2, 0, 0) visible\nobject 3 W_EAGLE at (4, 0, 0) visible\nlight ff3c64ff at (2, 0, 0.1)", states[2]);
            // Action on the Desert Eagle swaps the weapons, so the player gets its 9 rounds and
            // the Glock is dropped as object 4 at the Eagle's spot.
            Assert.Contains("Rifle_AK47 ammo 30 clip 30; Handgun_DesertEagle ammo 9 clip 9\n", states[3]);
            Assert.Contains("object 4 W_GLOCK at (4, 0, 0) visible\n", states[3]);
        }

        [Fact]
        public void RedShotgunsShareAmmoAndAnotherRedWeaponSwapsOnAction()
        {
            string output = Play.Run(Defaults, "give Shotgun_Basic 10", "ped DRIVER Shotgun_Baretta 50 2 0",
                "ped DRIVER Rifle_AK47 50 5 0", "wait 20", "kill 1", "kill 2", "wait 100", "state", "move 2 0", "wait 50",
                "move 5 0", "wait 50", "state", "press Action", "wait 50", "state");
            string[] states = Regex.Split(output, "\nplayer ");
            Assert.Contains("light Red at (2, 0, 0.1)\nlight Red at (5, 0, 0.1)\n", states[1]);
            // Walking over the Baretta adds 10 rounds to Shotgun_Basic's 10, making 20. The AK at
            // (5, 0, 0) is not taken without Action.
            Assert.Contains("holding Shotgun_Basic; Shotgun_Basic ammo 20 clip 8\n", states[2]);
            Assert.Contains("object 2 W_AK47 at (5, 0, 0) visible", states[2]);
            // Action swaps the shotgun for the AK, and the shotgun is dropped as object 3
            // W_SHOTGUN.
            Assert.Contains("holding Unarmed; Rifle_AK47 ammo 30 clip 30\n", states[3]);
            Assert.Contains("object 3 W_SHOTGUN at (5, 0, 0) visible", states[3]);
        }

        [Fact]
        public void YellowIsGivenToppedUpAndDeletedWhenEmptyAndSwappedOnAction()
        {
            string output = Play.Run(Defaults, "ped DRIVER Thrown_Grenade 3 2 0", "ped DRIVER Thrown_Grenade 3 4 0",
                "ped DRIVER Thrown_Molotov 3 6 0", "wait 20", "kill 1", "kill 2", "kill 3", "wait 100", "state", "move 2 0",
                "wait 50", "move 4 0", "wait 50", "state", "move 6 0", "wait 50", "press Action", "wait 50", "state");
            string[] states = Regex.Split(output, "\nplayer ");
            Assert.Contains("light Goldenrod at (2, 0, 0.1)", states[1]);
            // Each of the two grenade pickups gives one, 2 in all, and each is deleted once empty,
            // unlike emptied guns, which stay dark.
            Assert.Contains("holding Unarmed; Thrown_Grenade ammo 2 clip 1\nped", states[2]);
            Assert.DoesNotContain("W_GRENADE", states[2]);
            // Action on the Molotov drops the grenades as object 4 at (6, 0, 0).
            Assert.Contains("holding Unarmed; Thrown_Molotov ammo 1 clip 1\nped", states[3]);
            Assert.Contains("object 4 W_GRENADE at (6, 0, 0) visible", states[3]);
        }

        [Fact]
        public void WithoutSharedAmmunitionAnotherBlueWeaponIsLeftLying()
        {
            string output = Play.Run(new[] { "Shared Ammunition=false" }, "give Handgun_Glock 40", "ped DRIVER SMG_Uzi 120 3 0",
                "wait 20", "kill 1", "wait 100", "move 3 0", "wait 50", "state");
            Assert.Contains("holding Handgun_Glock; Handgun_Glock ammo 40 clip 17\n", output);
            Assert.Contains("object 1 W_UZI at (3, 0, 0) visible\nlight ff3c64ff", output);
        }

        [Fact]
        public void PastTwentyDeathPickupsTheOldestGoes()
        {
            string output = Play.Run(Defaults, Play.KilledInARow("DRIVER SMG_Uzi 30", 22));
            // With 22 pickups, object 1 is absent and object 22 at (52, 0, 0) remains, so the
            // oldest one was removed.
            Assert.Equal(21, Regex.Matches(output, "W_UZI").Count);
            Assert.DoesNotContain("object 1 ", output);
            Assert.Contains("object 22 W_UZI at (52, 0, 0) visible", output);
        }

        [Fact]
        public void ADroppedWeaponIsReleasedOnlyOnceThePlayerWentOnePointThreeAway()
        {
            // Moving 1.25 away does not release the dropped AK, but 1.35 does.
            string output = Play.Run(Defaults, "give Rifle_AK47 60", "wait 20", "press Z", "wait 50", "move 1.25 0", "wait 20",
                "move 0 0", "wait 50", "state", "move 1.35 0", "wait 20", "move 0 0", "wait 50", "state");
            string[] states = Regex.Split(output, "\nplayer ");
            Assert.Contains("holding Unarmed\nobject 1 W_AK47", states[1]);
            Assert.Contains("holding Unarmed; Rifle_AK47 ammo 60 clip 30\nworld", states[2]);
        }
    }
}
