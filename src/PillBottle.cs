/*
 * Spawns a hidden item and a hidden carrier object near a ped, then a repeating timer moves
 * through stages held in Step. The item is attached to the carrier, the carrier to the ped's bone,
 * and then the carrier is detached and the item shown with an optional glow light. Once shown, a
 * player on foot who is close and below 100 health is healed and the objects are removed. Delete
 * clears the objects, the light and the timer, and it runs on pickup or when the lifetime runs
 * out.
 */
using System;
using GTA;
using GTA.Native;
using System.Drawing;

namespace GrabbinPills
{
    public class PillBottle
    {
        /// <summary>
        /// Bone index passed to ATTACH_OBJECT_TO_PED in stage 2.
        /// </summary>
        private const int AttachBone = 417;

        Timer timer;

        private string model = "AMB_BRICK";
        private string fakemodel = "AMB_BRICK";
        private GTA.Object obj;
        private long creationTime;
        private GTA.Object carrier;
        private Room room;
        private Light light;

        /// <summary>
        /// Stage of the sequence: 0 while the constructor spawns objects, then 1 to 4 as timer_Tick
        /// advances it.
        /// </summary>
        private int Step;

        private GTA.Ped dped;
        private Ped playerped;

        public PillBottle(Ped dped, string model, string fakemodel, Ped playerped, int tickInterval, Room room)
        {
            this.model = model;
            this.fakemodel = fakemodel;
            this.room = room;
            this.dped = dped;
            this.playerped = playerped;

            creationTime = DateTime.Now.Ticks;

            Step = 0;

            // The timer starts at once, but a tick that arrives while Step is still 0 runs no
            // stage.
            timer = new Timer(tickInterval, true);
            timer.Tick += new EventHandler(timer_Tick);

            // Each attempt polls up to 31 frames for the object to exist. If timeOut reaches 31
            // the attempt counts as failed and a new object is requested, with no limit on
            // retries.
            while (true)
            {
                int timeOut = 0;
                // The item spawns 200 units above the ped and is pulled onto the carrier in stage
                // 1.
                obj = World.CreateObject(new Model(this.model), Vector3.Add(dped.Position, new Vector3(0, 0, 200)));

                while (!Game.Exists(obj))
                {
                    if (timeOut > 30)
                        break;

                    Game.WaitInCurrentScript(0);
                    timeOut++;
                }

                if (timeOut <= 30)
                    break;
            }

            while (true)
            {
                int timeOut = 0;
                carrier = World.CreateObject(new Model(this.fakemodel), Vector3.Add(dped.Position, new Vector3(0, 0, 1)));

                while (!Game.Exists(carrier))
                {
                    if (timeOut > 30)
                        break;

                    Game.WaitInCurrentScript(0);
                    timeOut++;
                }

                if (timeOut <= 30)
                    break;
            }

            // Both start hidden; the item is shown in stage 3 and the carrier is never shown in
            // this class.
            obj.Visible = false;
            carrier.Visible = false;

            Step = 1;
        }

        public GTA.Object Obj
        {
            get { return obj; }
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // Stages are tested from 4 down to 1, so a stage set during this tick is not acted on
            // until the next tick. Ascending order would run the whole sequence in a single tick.
            if (Game.Exists(obj) && Game.Exists(carrier))
            {
                // Make pill glow and give stuff to player
                if (Step == 4)
                {
                    light.Position = Vector3.Add(obj.Position.ToGround(), new Vector3(0, 0, 0.1f));

                    // Turns the light on later if the glow option is switched on after stage 3.
                    if (light.Enabled == false && PillController.EnableGlow == true)
                        light.Enabled = true;

                    if (!playerped.isInVehicle())
                    {
                        // Distances are compared at ground level. Example: health 85 plus 30
                        // becomes 115, then is clamped to 100.
                        if ((obj.Position.ToGround()).DistanceTo(playerped.Position.ToGround()) <= 1.2 && playerped.Health < 100)
                        {
                            playerped.Health += 30;

                            if (playerped.Health > 100) playerped.Health = 100;
                            PillController.PillSound();
                            Delete();
                        }
                    }
                }

                // Make obj and light visible
                if (Step == 3)
                {
                    obj.Visible = true;

                    Function.Call("DETACH_OBJECT", carrier, 1);
                    obj.Collision = true;

                    if (PillController.EnableGlow)
                    {
                        light.Enabled = true;
                    }
                    else
                    {
                        light.Enabled = false;
                    }

                    Step = 4;
                }

                // Attach to Ped
                if (Step == 2)
                {
                    // If the ped no longer exists, the sequence waits at stage 2 until the
                    // lifetime check deletes the bottle.
                    if (Game.Exists(dped))
                    {
                        Function.Call("ATTACH_OBJECT_TO_PED", carrier, dped, AttachBone, 0, 0, 0, 0, 0, 0, 0);
                        Step = 3;
                    }
                }

                // Fake model go to ped
                if (Step == 1)
                {
                    if (Game.Exists(obj) && Game.Exists(carrier))
                    {
                        obj.CurrentRoom = room;

                        Function.Call("ATTACH_OBJECT_TO_OBJECT", obj, carrier, 1, -0.02f, 0f, 0, 0, 0, 0);
                        Function.Call("FREEZE_OBJECT_POSITION", carrier, false);
                        Function.Call("SET_OBJECT_COLLISION", carrier, true);

                        light = new Light(Color.Silver, 1f, 20f);

                        Step = 2;
                    }
                }

                // DateTime ticks are 100 ns each, so 6,000,000,000 ticks is 600 seconds after
                // construction.
                if (creationTime + 6000000000 <= DateTime.Now.Ticks)
                {
                    Delete();
                }
            }
        }

        public void Delete()
        {
            if (Game.Exists(obj))
            {
                obj.Detach();
                obj.Delete();
            }

            light.Disable();

            if (Game.Exists(carrier))
            {
                carrier.Detach();
                carrier.Delete();
            }
            // Stopping the timer ends all further stage processing for this bottle.
            timer.Stop();
        }
    }
}
