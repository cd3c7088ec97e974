using System;
using UnityEngine;

/// <summary>
/// The host's part of a scene: objects made from the real scripts, with blank placeholder objects
/// and clips standing for the art that the game would load.
/// </summary>
public static class GameScene
{
    /// <summary>Starts an empty scene with a Game in it, playing alone.</summary>
    public static Game NewGame()
    {
        Host.Reset();
        Game.multiplayerMode = string.Empty;
        Game.arenaMode = string.Empty;
        CarCam.insideUnderwaterTunnel = false;
        return Create<Game>("Game", Vector3.zero);
    }

    /// <summary>A new object at position with the components given; returns the first.</summary>
    public static T Create<T>(string name, Vector3 position, params Type[] more) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        T component = (T)go.AddComponent(typeof(T));
        foreach (Type type in more)
            go.AddComponent(type);
        if (go.rigidbody) go.rigidbody.useGravity = false;
        return component;
    }

    /// <summary>A blank placeholder for missing art, with a renderer for its material.</summary>
    public static GameObject Placeholder(string name)
    {
        return Create<Renderer>(name, Vector3.zero).gameObject;
    }

    public static Car NewCar(Game game, string name, Vector3 position, bool isPlayer)
    {
        Car car = Create<Car>(name, position, typeof(Rigidbody), typeof(Collider));
        car.transform.localScale = new Vector3(2, 1, 4);
        car.isPlayer = isPlayer;
        car.isEnemy = !isPlayer;
        if (isPlayer) game.player = car;
        return car;
    }

    public static Rocket NewRocket(Vector3 position)
    {
        Rocket rocket = Create<Rocket>("Rocket", position, typeof(Rigidbody), typeof(Collider), typeof(Light), typeof(Renderer));
        rocket.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
        rocket.detonator = rocket.detonator_red = rocket.detonator_blue = Placeholder("Detonator");
        rocket.smoketrail = Placeholder("Smoketrail");
        rocket.smoketrailHot = rocket.smoketrailHot_red = rocket.smoketrailHot_blue = Placeholder("SmoketrailHot");
        rocket.fx_splash = Placeholder("Splash");
        rocket.fx_splash2 = Placeholder("Splash2");
        rocket.snd_Launch = new AudioClip { name = "launch" };
        rocket.snd_Splash = new AudioClip { name = "splash" };
        return rocket;
    }

    /// <summary>Fires the rocket from car at speed toward target, as the car's gun would.</summary>
    public static void Launch(Rocket rocket, Car car, Vector3 target, float speed)
    {
        rocket.StartCoroutine(rocket.fire(car));
        rocket.rigidbody.velocity = (target - rocket.transform.position).normalized * speed;
    }

    public static void Run(float seconds, float dt = 0.02f)
    {
        for (float t = 0; t < seconds - 1e-4f; t += dt)
            Host.Frame(dt);
    }
}
