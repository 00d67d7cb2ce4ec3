/*
 * Loads the script into the host for each test, keeps the instance and calls its public static and
 * instance members directly, checking their effects in the text the host writes to a StringWriter.
 * The tests set static fields such as high, sett and TrashMan and put them back afterwards,
 * because statics outlive the instance xUnit creates for each test.
 */
using System.IO;
using System.Linq;
using GrabbinPills;
using GTA;
using Xunit;

namespace PickupTests
{
    /// <summary>Other code calling the script's public members while the host runs it.</summary>
    public class PublicCallTests
    {
        private readonly StringWriter output = new StringWriter();
        private readonly PillController script;

        public PublicCallTests()
        {
            Host.Load(Play.Folder(), output);
            // Single throws unless the host loaded exactly one script, and the cast fails if that
            // script is not a PillController.
            script = (PillController)Host.Scripts.Single();
        }

        private string State()
        {
            // Clearing first means the text returned holds only this state dump, so two calls in a
            // row each see fresh output.
            output.GetStringBuilder().Clear();
            Host.Run("state");
            return output.ToString();
        }

        [Fact]
        public void EachPickupPlaysItsWavAndTheWeaponsGameSound()
        {
            foreach (string command in new[] { "ped DRIVER SMG_MP5 30 2 0", "wait 20", "kill 1", "wait 100", "move 2 0", "wait 50" })
                Host.Run(command);
            Assert.Contains("sound GENERAL_WEAPONS_MP5_ATTACH_CLIP_B_01", output.ToString());
            // These direct calls are checked only by not throwing, and each is made twice so a
            // repeated call is exercised.
            PillController.WeaponSound();
            PillController.WeaponSound();
            PillController.PillSound();
            PillController.PillSound();
        }

        [Fact]
        public void AdrenalineRushRampsUpToTwoThenDecaysBackToOne()
        {
            PillController.sett = true;
            // The 1100 calls cover a ramp of 0.1 per call from 1 to 2, with 1.1 at index 0 and 2.0
            // at index 9, and a decay of 0.001 per call, which needs 1000 more calls to get back
            // to 1.
            var highs = Enumerable.Range(0, 1100).Select(i => { script.AdrenalineRush(); return PillController.high; }).ToList();
            Assert.Equal(new[] { 1.1, 1.2, 1.3 }, highs.Take(3).Select(h => System.Math.Round(h, 6)));
            Assert.Equal(2, highs.Max(), 6);
            Assert.False(PillController.sett);
            // Indexes 20 to 21 fall inside the decay, so the step down between them is 0.001.
            Assert.Equal(highs[20] - 0.001, highs[21], 6);
            Assert.Equal(1d, highs.Last());
            // With high at 2, one call writes an anim speed of 2 and a time scale of 0.5 to the
            // state.
            PillController.high = 2;
            script.AdrenalineRush();
            Assert.Contains("SET_CHAR_ALL_ANIMS_SPEED=2 SET_PLAYER_NEVER_GETS_TIRED=True", State());
            Assert.Contains("SET_TIME_SCALE=0.5", State());
            PillController.high = 1;
        }

        [Fact]
        public void UnSilencedFiresM4SoundOnlyForAGlockWithThreeInTheClip()
        {
            Host.Run("give Handgun_Glock 2");
            script.UnSilenced();
            Host.Run("give Handgun_Glock 1");
            script.UnSilenced();
            Host.Run("give Handgun_DesertEagle 9");
            script.UnSilenced();
            // Comparing the whole log proves the three calls wrote exactly one sound line and
            // nothing else after the load line.
            Assert.Equal("loaded PillController\nsound M4_FIRE\n", output.ToString());
        }

        [Fact]
        public void TrashManPullsOnlyTheBinsTowardThePlayer()
        {
            World.CreateObject(new Model("CJ_BIN_1"), new Vector3(4, 0, 0));
            World.CreateObject(new Model("CJ_BIN_16"), new Vector3(0, 3, 0));
            World.CreateObject(new Model("CJ_BIN_17"), new Vector3(2, 0, 0));
            // TrashMan is switched off again right after the tick that reads it.
            PillController.TrashMan = true;
            Host.Run("press SelectVehicle");
            Host.Run("wait 20");
            PillController.TrashMan = false;
            string state = State();
            // The force is minus twice the bin's offset from the player at the origin, so (4, 0,
            // 0) gives (-8, 0, 0) and (0, 3, 0) gives (0, -6, 0), while CJ_BIN_17 gets no force.
            Assert.Contains("object 1 CJ_BIN_1 at (4, 0, 0) visible force (-8, 0, 0)\n", state);
            Assert.Contains("object 2 CJ_BIN_16 at (0, 3, 0) visible force (0, -6, 0)\n", state);
            Assert.Contains("object 3 CJ_BIN_17 at (2, 0, 0) visible\n", state);
        }

        [Fact]
        public void DropWeaponMakesAPickupThatCanBeTakenAtOnceWhenEnabled()
        {
            Host.Run("give Rifle_AK47 60");
            script.DropWeapon(Weapon.Rifle_AK47, true);
            // Passing true lets the pickup be taken at once, without the walk away a key drop
            // needs, so it starts hidden at height 200.
            Assert.Contains("holding Unarmed\nobject 1 W_AK47 at (0, 0, 200) hidden", State());
            Host.Run("wait 50");
            Assert.Contains("holding Unarmed; Rifle_AK47 ammo 60 clip 30\nworld", State());
        }
    }
}
