using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PickupTests
{
    public class PillTests
    {
        /// <summary>
        /// A rarity of 0 makes every drop roll succeed, so each qualifying death leaves a bottle.
        /// </summary>
        private static readonly string[] EveryRollDrops = { "Painkiller Rarity=0" };

        [Fact]
        public void ADeadCopDropsABottleThatHealsThirty()
        {
            string output = Play.Run(EveryRollDrops, "ped COP Unarmed 0 2 0", "wait 50", "kill 1", "wait 300", "state",
                "health 50", "move 2 0", "wait 100", "state");
            string[] states = Regex.Split(output, "\nplayer ");
            Assert.Contains("object 1 AMB_PILL_BOT at (2, 0, 0) visible attached to object 2\n", states[1]);
            Assert.Contains("light Silver at (2, 0, 0.1)\n", states[1]);
            // The player moved onto the bottle at health 50 and ended at 80: one pickup heals 30.
            Assert.Contains("health 80 holding Unarmed\nped 1 COP at (2, 0, 0) health 0 holding Unarmed\nworld", states[2]);
        }

        [Fact]
        public void TheHealIsOnlyBelowOneHundredAndStopsThere()
        {
            string output = Play.Run(EveryRollDrops, "ped COP Unarmed 0 2 0", "wait 50", "kill 1", "wait 100", "move 2 0",
                "wait 50", "state", "health 85", "wait 50", "state");
            string[] states = Regex.Split(output, "\nplayer ");
            Assert.Contains("AMB_PILL_BOT", states[1]);
            // Starting from 85, the heal ends at 100 rather than 115, so healing is capped at full
            // health.
            Assert.Contains("health 100 holding Unarmed\nped 1 COP at (2, 0, 0) health 0 holding Unarmed\nworld", states[2]);
        }

        [Fact]
        public void OnlyArmedServicesAndGangsRollOnceAndOnlyWithPainkillersOn()
        {
            string[] types = { "COP", "ARMY", "MEDIC", "GUARD", "SECURITY", "GANG1", "GANG8", "FIREMAN", "DRIVER", "CABUSER" };
            // Ped i stands at x = 10 + 3i and gets number i + 1, so a bottle's x tells which type
            // dropped it: COP at 10 through GANG8 at 28, FIREMAN at 31.
            var commands = types.Select((t, i) => "ped " + t + " Unarmed 0 " + (10 + 3 * i) + " 0").ToList();
            commands.Add("wait 20");
            commands.AddRange(types.Select((t, i) => "kill " + (i + 1)));
            commands.AddRange(new[] { "wait 200", "state" });
            string output = Play.Run(EveryRollDrops, commands.ToArray());
            // Seven of the ten types (COP through GANG8) drop, so FIREMAN, DRIVER and CABUSER
            // never do.
            Assert.Equal(7, Regex.Matches(output, "AMB_PILL_BOT").Count);
            Assert.Contains("AMB_PILL_BOT at (28, 0, 0)", output);
            Assert.DoesNotContain("AMB_PILL_BOT at (31, 0, 0)", output);
            output = Play.Run(EveryRollDrops.Concat(new[] { "Enable Painkillers=false" }).ToArray(), commands.ToArray());
            Assert.DoesNotContain("AMB_PILL_BOT", output);
        }

        [Fact]
        public void PastTwentyBottlesTheOldestGoes()
        {
            string output = Play.Run(EveryRollDrops, Play.KilledInARow("COP Unarmed 0", 23));
            Assert.Equal(22, Regex.Matches(output, "AMB_PILL_BOT").Count);
            Assert.DoesNotContain("AMB_PILL_BOT at (10, 0, 0)", output);
            Assert.Contains("AMB_PILL_BOT at (54, 0, 0)", output);
        }

        [Fact]
        public void AnEmptyGunSkipsItsShotAndClicksDry()
        {
            string output = Play.Run(new[] { "Keep Empty Gun=true" }, "give Handgun_DesertEagle 1", "anim gun@deagle fire 0.85",
                "wait 50", "state");
            // At anim time 0.85 with one round in the Desert Eagle, the time jumps to 0.93 and a
            // dry-fire sound plays, while ammo and clip both stay at 1.
            Assert.Contains("sound RESIDENT_WEAPONS_EAGLE_DRY\nplayer PLAYER at (0, 0, 0) health 100 holding Handgun_DesertEagle; Handgun_DesertEagle ammo 1 clip 1\n  anim gun@deagle fire 0.93\n", output);
        }

        [Fact]
        public void EachDryFireWindowIsSkippedOnlyInsideItAndWithUnderTwoRounds()
        {
            string output = Play.Run(new[] { "Keep Empty Gun=true" }, "give Handgun_Glock 1", "anim gun@deagle fire 0.5",
                "wait 20", "anim gun@deagle fire_crouch 0.9", "wait 20", "anim cover_r_high_corner pistol_blindfire 0.05",
                "wait 20", "anim cover_l_high_corner pistol_blindfire 0.5", "wait 20", "state",
                "give Handgun_Glock 1", "anim gun@deagle fire 0.85", "wait 20", "state",
                "give Melee_Knife 1", "anim gun@deagle fire 0.85", "wait 20", "state");
            string[] states = Regex.Split(output, "\nplayer ");
            Assert.Equal(2, Regex.Matches(states[0], "sound GENERAL_WEAPONS_HANDGUN_COCK_B_01").Count);
            Assert.Contains("anim cover_l_high_corner pistol_blindfire 0.78", states[1]);
            // With two Glock rounds the time stays at 0.85 and no sound plays, so the skip needs
            // fewer than two rounds.
            Assert.Contains("anim gun@deagle fire 0.85", states[2]);
            Assert.DoesNotContain("sound", states[2]);
            Assert.Contains("anim gun@deagle fire 0.93", states[3]);
            // A knife with the same animation still gets moved past the window, but no sound
            // follows it.
            Assert.DoesNotContain("sound", states[3].Substring(states[3].IndexOf("anim")));
        }
    }
}
