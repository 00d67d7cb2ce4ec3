/*
 * Runs the whole script with the drop key set to X and checks three things: the load line comes
 * first, pressing Z no longer drops the rifle but X does, and the world line shows the game's own
 * pickups removed and dead peds not dropping weapons.
 */
using Xunit;

namespace PickupTests
{
    public class StartTests
    {
        [Fact]
        public void SettingsAreReadAndEachTickClearsTheGamesPickups()
        {
            string output = Play.Run(new[] { "Drop Weapon Key=X" }, "give Rifle_AK47 60", "wait 20", "press Z", "wait 50", "state",
                "release Z", "press X", "wait 50", "state");
            Assert.StartsWith("loaded PillController\n", output);
            Assert.Contains("player PLAYER at (0, 0, 0) health 100 holding Rifle_AK47; Rifle_AK47 ammo 60 clip 30\n", output);
            Assert.Contains("player PLAYER at (0, 0, 0) health 100 holding Unarmed\nobject 1 W_AK47 at (0, 0, 0) visible\n", output);
            Assert.Contains("world REMOVE_ALL_PICKUPS_OF_TYPE 15=12 REMOVE_ALL_PICKUPS_OF_TYPE 3=12 SET_DEAD_PEDS_DROP_WEAPONS=False", output);
        }
    }
}
