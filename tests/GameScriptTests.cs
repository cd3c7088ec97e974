/*
 * Drives game scripts inside a simulated scene. GameScene creates objects with the needed
 * components and Run advances simulated time, after which the tests check activation, positions,
 * velocities and audio clips. Scripts whose effect depends on a delay are checked just before and
 * just after it.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    public class GameScriptTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test starts from its own NewGame.
        /// </summary>
        private readonly Game _game = GameScene.NewGame();

        /// <summary>
        /// Near compares by distance, so a vector within 0.01 of the expected one in any direction
        /// passes.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
        {
            Assert.True(Vector3.Distance(expected, actual) < tolerance, "expected " + expected + ", got " + actual);
        }

        [Fact]
        public void DelayedDeactivationAndTheGreatActivatorActAfterTheirDelays()
        {
            DelayedDeactivation smoke = GameScene.Create<DelayedDeactivation>("Smoke", Vector3.zero);
            TheGreatActivator activator = GameScene.Create<TheGreatActivator>("Activator", Vector3.zero);
            GameObject target = GameScene.Placeholder("Target");
            target.SetActive(false);
            activator.targets = new[] { target };

            // At 1.9 s the smoke is still active and by 2.1 s it is off, which bounds its delay
            // between those times; the activator's target is still off at 2.1 s and on by 2.6 s.
            GameScene.Run(1.9f);
            Assert.True(smoke.gameObject.active);
            GameScene.Run(0.2f);
            Assert.False(smoke.gameObject.active);
            Assert.False(target.active);
            GameScene.Run(0.5f);
            Assert.True(target.active);
        }

        [Fact]
        public void EjectMovesItsBodyAlongTheForce()
        {
            Eject part = GameScene.Create<Eject>("Part", Vector3.zero);
            part.force = new Vector3(0, 0, 100);

            // One simulated second with force z 100 should leave velocity z at 2, the part past z
            // 1.9 and x unchanged.
            GameScene.Run(1);

            Assert.True(part.rigidbody.useGravity);
            Assert.Equal(2, part.rigidbody.velocity.z, 3);
            Assert.True(part.transform.position.z > 1.9f);
            Assert.Equal(0, part.transform.position.x, 3);
        }

        [Fact]
        public void GlowPlaneOrientFacesTheCamera()
        {
            Camera camera = GameScene.Create<Camera>("Camera", new Vector3(3, 5, -10));
            // The camera sits at (3, 5, -10) and looks along (-3, -5, 10), straight at the origin
            // where the plane is.
            camera.transform.rotation = Quaternion.LookRotation(new Vector3(-3, -5, 10), Vector3.up);
            GlowPlaneOrient plane = GameScene.Create<GlowPlaneOrient>("Plane", Vector3.zero);
            GameScene.Create<Renderer>("Glow", Vector3.zero).transform.parent = plane.transform;

            GameScene.Run(0.04f);

            // Facing the camera means the plane's forward points back along the camera's forward
            // while sharing its up vector.
            Near(-camera.transform.forward, plane.transform.forward);
            Near(camera.transform.up, plane.transform.up);
        }

        [Fact]
        public void FinishBoxLightsAllAndPlaysTheClipAndResetPutsThemOut()
        {
            FinishBox box = GameScene.Create<FinishBox>("FinishBox", Vector3.zero, typeof(AudioSource));
            box.finishSnd = new AudioClip();
            GameObject[] lights = { box.ps1 = GameScene.Placeholder("ps1"), box.ps2 = GameScene.Placeholder("ps2"), box.ps3 = GameScene.Placeholder("ps3"), box.ps4 = GameScene.Placeholder("ps4") };
            // One frame runs before finish so that the lights start out inactive.
            GameScene.Run(0.02f);
            Assert.All(lights, ps => Assert.False(ps.active));

            box.finish();
            Assert.All(lights, ps => Assert.True(ps.active));
            Assert.Same(box.finishSnd, box.audio.clip);

            // ps5 is assigned only after finish, so reset is checked to switch it off as well as
            // the four lights.
            box.ps5 = GameScene.Placeholder("ps5");
            box.reset();
            Assert.All(lights, ps => Assert.False(ps.active));
            Assert.False(box.ps5.active);
        }

        [Fact]
        public void FlagFollowsItsCarrierOnlyInCaptureTheFlagAndResetsToItsBase()
        {
            Car car = GameScene.NewCar(_game, "Player", new Vector3(5, 0, 0), true);
            Flag flag = GameScene.Create<Flag>("Flag", new Vector3(10, 0, 10));
            GameScene.Run(0.02f);
            flag.ownerCar = car;

            // Outside capture-the-flag mode the carrier is ignored and the flag stays at its base.
            GameScene.Run(0.02f);
            Near(new Vector3(10, 0, 10), flag.transform.position);

            Game.arenaMode = "ctf";
            GameScene.Run(0.02f);
            Near(new Vector3(4.7592815f, 1.113588f, 1.941305f), flag.transform.position);
            car.carTypeNum = 11;
            GameScene.Run(0.02f);
            // Car type 11 moves the followed point 2 higher and 2.5 further along z than with the
            // previous car type.
            Near(new Vector3(4.7592815f, 3.113588f, 4.441305f), flag.transform.position);

            flag.reset();
            Assert.Null(flag.ownerCar);
            Near(new Vector3(10, 0, 10), flag.transform.position);

            flag.transform.position = new Vector3(1, 2, 3);
            // updateStartPos makes the current position the base that reset returns to.
            flag.updateStartPos();
            flag.reset();
            Near(new Vector3(1, 2, 3), flag.transform.position);
        }

        [Fact]
        public void FloatPushesABodyAboveTheWaterDownAndOneBelowItUp()
        {
            Collider water = GameScene.Create<Collider>("Water", Vector3.zero);
            water.gameObject.layer = 19;
            water.transform.localScale = new Vector3(100, 1, 100);
            Float above = GameScene.Create<Float>("Above", new Vector3(0, 3.5f, 0), typeof(Rigidbody));
            Float below = GameScene.Create<Float>("Below", new Vector3(20, -2.5f, 0), typeof(Rigidbody));

            GameScene.Run(0.02f);

            // One 0.02 s step changes vertical velocity by 30 * 0.02 = 0.6: downward for the body
            // at y 3.5, upward for the one at y -2.5.
            Assert.Equal(-30 * 0.02f, above.rigidbody.velocity.y, 3);
            Assert.Equal(30 * 0.02f, below.rigidbody.velocity.y, 3);
        }
    }
}
