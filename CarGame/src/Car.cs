using System.Collections;
using UnityEngine;

[System.Serializable]
public class Gun
{
    public string type = "rocket";
    public float damageUpgrade = 0;
}

[System.Serializable]
public class Car : MonoBehaviour
{
    public const float maxHealth = 100;

    [HideInInspector]
    public Transform tf;
    public Gun gun = new Gun();
    public bool isPlayer = false;
    public bool isEnemy = false;
    public string teamName = string.Empty;
    // e.g. "car", "jet"
    public string type = "car";
    public int carTypeNum = 1;
    public float health = maxHealth;
    public int level = 0;
    // Seconds since the car was spawned or last killed.
    public float secsSinceKilled = 0;

    public virtual void Awake()
    {
        tf = transform;
    }

    public virtual void Update()
    {
        secsSinceKilled += Time.deltaTime;
    }

    /// <summary>
    /// Health falling to zero kills the car: it comes back with full health and its spawn time
    /// starts again.
    /// </summary>
    public virtual void addHealth(float amount)
    {
        health += amount;
        if (health <= 0)
        {
            health = maxHealth;
            secsSinceKilled = 0;
        }
    }

    public virtual void assignLevel(int xp)
    {
        level = Game.calcLevel(xp);
    }

    /// <summary>The message a rocket sends: attacker, target and damage.</summary>
    public virtual void doDamage(ArrayList parameters)
    {
        (parameters[1] as Car).addHealth((float)parameters[2]);
    }
}
