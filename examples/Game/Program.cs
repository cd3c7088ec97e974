/*
 * Runs six scenarios in the order Main lists them. Each starts with GameScene.NewGame, which calls
 * Host.Reset, clears the static modes and makes a fresh Game, so no scenario depends on another.
 * Most run one frame after building their objects and before acting, then advance time and print
 * what changed. Only Login depends on real time, because its answers come over HTTP from a local
 * GameServer.
 */
using System;
using UnityEngine;

// Plays the engine's part for the game's scripts: builds one scene, runs frames through the
// stand-in's frame loop and prints what the scripts did.
public static class Program
{
    public static void Main()
    {
        Rockets();
        Flags();
        Floating();
        Finish();
        SmallScripts();
        Login();
    }

    private static void Rockets()
    {
        Game game = GameScene.NewGame();
        Car player = GameScene.NewCar(game, "Player", Vector3.zero, true);
        Car enemy = GameScene.NewCar(game, "Enemy", new Vector3(0, 0, 30), false);
        Rocket rocket = GameScene.NewRocket(new Vector3(0, 0, 3));
        Host.Frame(0.02f);

        Console.WriteLine("Enemy health before the rocket: " + enemy.health);
        // The rocket starts at z 3, 27 units short of the enemy at z 30. At speed 40 that is about
        // 0.68 s of flight, inside the 1.5 s run.
        GameScene.Launch(rocket, player, enemy.transform.position, 40);
        GameScene.Run(1.5f);
        // Car.addHealth restores 100 when health falls to 0 or below, so a printed 100 can follow
        // a kill as well as a miss.
        Console.WriteLine("Enemy health after the explosion: " + enemy.health);
    }

    private static void Flags()
    {
        Game game = GameScene.NewGame();
        // This is set after NewGame, because NewGame clears arenaMode.
        Game.arenaMode = "ctf";
        Car player = GameScene.NewCar(game, "Player", Vector3.zero, true);
        Flag flag = GameScene.Create<Flag>("Flag", new Vector3(10, 0, 10));
        Host.Frame(0.02f);

        flag.ownerCar = player;
        // Create turned the car's gravity off, so this z velocity of 5 is what moves it. The
        // prints show whether the flag follows its ownerCar.
        player.rigidbody.velocity = new Vector3(0, 0, 5);
        for (int second = 1; second <= 3; second++)
        {
            // With the default step, this is 50 frames of 0.02 s.
            GameScene.Run(1);
            Console.WriteLine("Car at " + player.transform.position + ", carried flag at " + flag.transform.position);
        }
        flag.reset();
        Console.WriteLine("Flag after reset: " + flag.transform.position);
    }

    private static void Floating()
    {
        GameScene.NewGame();
        Collider water = GameScene.Create<Collider>("Water", Vector3.zero);
        water.gameObject.layer = 19;
        water.transform.localScale = new Vector3(100, 1, 100);
        Float body = GameScene.Create<Float>("Buoy", new Vector3(0, 3.5f, 0), typeof(Rigidbody));
        // Create turns gravity off for every rigidbody it makes, so it is turned back on here for
        // the buoy to fall toward the water.
        body.rigidbody.useGravity = true;

        Console.WriteLine("Water surface at 0.5; the body's height every second:");
        for (int second = 0; second <= 4; second++)
        {
            Console.WriteLine("  " + second + " s: " + body.transform.position.y.ToString("0.00"));
            // A 0.1 s step gives 10 frames per printed second, coarser than the default 0.02 s.
            GameScene.Run(1, 0.1f);
        }
    }

    private static void Finish()
    {
        GameScene.NewGame();
        FinishBox box = GameScene.Create<FinishBox>("FinishBox", Vector3.zero, typeof(AudioSource));
        box.finishSnd = new AudioClip { name = "finish" };
        box.ps1 = GameScene.Placeholder("ps1");
        box.ps2 = GameScene.Placeholder("ps2");
        box.ps3 = GameScene.Placeholder("ps3");
        box.ps4 = GameScene.Placeholder("ps4");
        box.ps5 = GameScene.Placeholder("ps5");
        Host.Frame(0.02f);

        box.finish();
        Console.WriteLine("After finish: " + Lights(box) + ", clip played: " + box.audio.clip.name);
        box.reset();
        Console.WriteLine("After reset: " + Lights(box));
    }

    private static string Lights(FinishBox box)
    {
        return string.Format("ps1 {0}, ps2 {1}, ps3 {2}, ps4 {3}, ps5 {4}", box.ps1.active, box.ps2.active, box.ps3.active, box.ps4.active, box.ps5.active);
    }

    private static void SmallScripts()
    {
        GameScene.NewGame();
        Eject part = GameScene.Create<Eject>("Part", Vector3.zero);
        part.force = new Vector3(0, 500, 200);
        Camera camera = GameScene.Create<Camera>("Camera", new Vector3(0, 5, -10));
        camera.transform.rotation = Quaternion.LookRotation(new Vector3(0, -5, 10), Vector3.up);
        GlowPlaneOrient plane = GameScene.Create<GlowPlaneOrient>("GlowPlane", new Vector3(0, 0, 0));
        GameScene.Create<Renderer>("Glow", Vector3.zero).transform.parent = plane.transform;
        DelayedDeactivation smoke = GameScene.Create<DelayedDeactivation>("Smoke", Vector3.zero);
        TheGreatActivator activator = GameScene.Create<TheGreatActivator>("Activator", Vector3.zero);
        activator.targets = new[] { GameScene.Placeholder("Target") };
        // The target starts inactive so that the 3 s run shows whether the activator turns it on.
        activator.targets[0].SetActive(false);
        Host.Frame(0.02f);

        Console.WriteLine("Eject part velocity after Start: " + part.rigidbody.velocity);
        Console.WriteLine("Camera forward " + camera.transform.forward + ", glow plane forward " + plane.transform.forward);
        Console.WriteLine("Before the delays: smoke active " + smoke.gameObject.active + ", target active " + activator.targets[0].active);
        GameScene.Run(3);
        Console.WriteLine("After 3 s: smoke active " + smoke.gameObject.active + ", target active " + activator.targets[0].active);
    }

    private static void Login()
    {
        // Accounts are given as login:password:xp. Racer has 5200 XP and rival has 9000, so
        // getRank.php answers 2 for racer, since one account has more XP.
        using (GameServer server = new GameServer("racer:secret1:5200", "rival:secret2:9000"))
        {
            GameScene.NewGame();
            // phpLogin's static page addresses are pointed at this local server before its
            // component is made and its frames run.
            phpLogin.phpPath = server.Url;
            phpLogin.URL_getRank = server.Url + "getRank.php";
            phpLogin.URL_playerSetCountryCode = server.Url + "playerSetCountryCode.php";
            phpLogin login = GameScene.Create<phpLogin>("Photon", Vector3.zero);
            GameScene.Run(0.1f);

            phpLogin.formLogin = "racer";
            phpLogin.formPassword = "secret1";
            Host.PressKey(KeyCode.Return);
            // The server answers in real time while frames run.
            for (int i = 0; i < 1000 && (!phpLogin.logged || Game.curRank == 0); i++)
            {
                Host.Frame(0.02f);
                // The sleep gives the server thread and the request time to progress. After 1000
                // rounds, at least 5 s, the loop gives up. It ends sooner once the player is
                // logged in with a nonzero rank, since getRank answers 0 for an unknown login.
                System.Threading.Thread.Sleep(5);
            }

            // Line breaks in formText are flattened to keep the output on one line.
            Console.WriteLine("formText: " + login.formText.Replace("\n", " "));
            Console.WriteLine("logged " + phpLogin.logged + ", Game.login " + Game.login + ", Game.curRank " + Game.curRank + ", curLevel " + phpLogin.curLevel + ", totalMotorBucks " + phpLogin.totalMotorBucks);
        }
    }
}
