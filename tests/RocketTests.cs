/*
 * Drives rocket behaviour through a live game scene and checks the resulting health values and
 * messages. Each test gets a new game with a player car at the origin and an enemy car 30 units
 * ahead, built in the field initializer and constructor. xUnit makes a fresh instance per test, so
 * every test starts from undamaged cars. Arena switches to arena mode and sets the time since each
 * car was last killed. Fire then places and launches a rocket and runs the scene for a fixed time,
 * after which the assertions read the cars and the game's last message.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    public class RocketTests
    {
        private readonly Game _game = GameScene.NewGame();
        private readonly Car _player;
        private readonly Car _enemy;

        public RocketTests()
        {
            _player = GameScene.NewCar(_game, "Player", Vector3.zero, true);
            _enemy = GameScene.NewCar(_game, "Enemy", new Vector3(0, 0, 30), false);
        }

        /// <summary>Fires a rocket from car at position and runs frames; explodes it at once when asked.</summary>
        private Rocket Fire(Car car, Vector3 position, bool explodeNow = false, float seconds = 0.1f)
        {
            // The rocket is created far above both cars, and one short step runs before it is
            // moved into place, so it starts clear of both of them.
            Rocket rocket = GameScene.NewRocket(new Vector3(0, 1000, 0));
            GameScene.Run(0.02f);
            rocket.transform.position = position;
            rocket.StartCoroutine(rocket.fire(car));
            // Explode is started in the same step as fire, so the rocket has no time to travel
            // before the blast.
            if (explodeNow) rocket.StartCoroutine(rocket.explode());
            GameScene.Run(seconds);
            return rocket;
        }

        /// <summary>
        /// Tests pass 5 to get the spawn-protected case, and the default of 20 gives the
        /// unprotected one.
        /// </summary>
        private void Arena(float secsSinceKilled = 20)
        {
            // This is set on the Game type rather than on _game, so the per-test new game does not
            // reset it.
            Game.multiplayerMode = "arena";
            _player.secsSinceKilled = _enemy.secsSinceKilled = secsSinceKilled;
        }

        [Fact]
        public void LaunchedRocketHitsTheEnemy()
        {
            Rocket rocket = GameScene.NewRocket(new Vector3(0, 0, 3));
            GameScene.Run(0.02f);

            GameScene.Launch(rocket, _player, _enemy.transform.position, 40);
            GameScene.Run(2);

            Assert.True(_enemy.health < 100);
            Assert.Equal(100, _player.health);
            // A destroyed Unity object compares as false, so this checks that the rocket removed
            // itself after the hit.
            Assert.False(rocket);
        }

        [Fact]
        public void AloneTheDamageGrowsCloserThanTheThresholdAndThePlayerTakesATenth()
        {
            Fire(_player, new Vector3(0, 0, 29));
            // One shot from 29 units, one unit short of the enemy, leaves 91. The third argument
            // is the decimal precision.
            Assert.Equal(100 - 9, _enemy.health, 3);
            Fire(_player, new Vector3(0, 0, 24), true);
            // The immediate explosion at 24 units is expected to leave health unchanged at 91.
            Assert.Equal(100 - 9, _enemy.health, 3);

            Fire(_enemy, new Vector3(0, 0, 1));
            // The player, one unit from the enemy's rocket, takes 0.9, which is a tenth of 9.
            Assert.Equal(100 - 0.9f, _player.health, 3);
        }

        [Fact]
        public void InArenaDamageIsSentAsDoDamageButNotToTheSameTeam()
        {
            Arena();
            Fire(_player, new Vector3(0, 0, 20), true);
            // 4 / (10 * 0.25) = 1.6, so the enemy ends at 98.4.
            Assert.Equal(100 - 4 / (10 * 0.25f), _enemy.health, 3);
            // The informed damage is FloorToInt(-1 - 16) = -17.
            Assert.Equal(Mathf.FloorToInt(-1 - 1.6f * 10), _game.lastInformDmg);

            _player.teamName = _enemy.teamName = "red";
            // With both cars on team red, the player takes nothing.
            Fire(_enemy, new Vector3(0, 0, 1));
            Assert.Equal(100, _player.health);
            _player.teamName = "blue";
            Fire(_enemy, new Vector3(0, 0, 1));
            // On different teams, the arena hit from one unit costs the full 4.
            Assert.Equal(100 - 4, _player.health, 3);
        }

        [Fact]
        public void InArenaASpawnProtectedTargetTakesNothing()
        {
            Arena(5);

            Fire(_player, new Vector3(0, 0, 29));

            Assert.Equal(100, _enemy.health);
            Assert.Equal("(Spawn Protected)", _game.lastInform);
        }

        [Fact]
        public void AJetCountsFiveTimesCloser()
        {
            Arena();
            _enemy.transform.position = new Vector3(0, 0, 50);
            // At 50 units, the ordinary car takes no damage.
            Fire(_player, Vector3.zero, true);
            Assert.Equal(100, _enemy.health);

            _enemy.type = "jet";
            Fire(_player, Vector3.zero, true);
            // Once its type is jet, the same shot costs 1.6, as in the 20-unit arena case.
            Assert.Equal(100 - 4 / (10 * 0.25f), _enemy.health, 3);
        }

        [Fact]
        public void ARocketBelowTheWaterExplodes()
        {
            _game.water = GameScene.Placeholder("Water");
            _game.water.transform.position = new Vector3(0, 5, 0);

            // The water surface sits at y = 5, so a rocket fired at y = 0 starts below it.
            Rocket rocket = Fire(_player, new Vector3(0, 0, 10));

            // Below the water, the rocket is expected to hide its renderer and spawn a Splash
            // clone.
            Assert.False(rocket.renderer.enabled);
            Assert.NotNull(GameObject.Find("Splash(Clone)"));
        }

        [Fact]
        public void AShowRocketSteersAtItsTargetBurstsNearItAndSendsNoDamage()
        {
            Arena();
            Rocket rocket = GameScene.NewRocket(new Vector3(0, 1000, 0));
            GameScene.Run(0.02f);
            rocket.transform.position = Vector3.zero;
            rocket.rigidbody.velocity = new Vector3(20, 0, 0);

            rocket.fireShow(_player, _enemy);

            // The enemy lies straight ahead on z, so steering removes the x component while
            // keeping the speed of 20.
            Assert.Equal(0, rocket.rigidbody.velocity.x, 3);
            Assert.Equal(20, rocket.rigidbody.velocity.magnitude, 3);
            GameScene.Run(2);
            // The Detonator clone marks the burst, which must be within 5 units of the enemy.
            Assert.True(Vector3.Distance(GameObject.Find("Detonator(Clone)").transform.position, _enemy.transform.position) < 5);
            Assert.Equal(100, _enemy.health);
        }

        [Fact]
        public void HittingATeammateIsProtected()
        {
            // Clearing isEnemy turns the enemy into a teammate for the damage check.
            _enemy.isEnemy = false;

            Fire(_player, new Vector3(0, 0, 29));

            Assert.Equal("(TeamMate Protected)", _game.lastInform);
        }
    }
}
