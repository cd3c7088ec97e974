/*
 * Moves a fired rocket from launch to explosion. fire sets team colours, makes the rocket ignore
 * the shooter's and penetrable colliders, spawns the trails and launch sound, and schedules
 * destruction after duration. It then polls UpdateCollisionCheck every 0.05 s while alive. That
 * check, any collision or reaching water starts explode. Because explode does not yield before it
 * clears alive, its damage pass runs once. It damages targets in range by distance, hides the
 * rocket and fades its light. fireShow marks a rocket as for show only, which stops doDamage
 * messages, and it can lock the rocket onto a forced target.
 */
using System;
using System.Collections;
using UnityEngine;

[System.Serializable]
public class Rocket : MonoBehaviour
{
    /// <summary>
    /// fire overwrites this with the shooter's gun type, and only "rocket" steers toward a forced
    /// show target.
    /// </summary>
    private string type = "rocket";
    public float dmgCoef = 4.0f;
    private Rigidbody rb;
    public int forceMag = 4000;
    public float forceMagUp = 1.0f;
    public float duration = 4.0f;
    /// <summary>
    /// Serves as the proximity lock-on radius, as the base of the damage area and as the reference
    /// distance in the single-player damage formula.
    /// </summary>
    public float explodeDistThresh = 2.0f;
    public float additionalDamageArea = 20.0f;
    public float distToPlayerCoef = 0.015f;
    private float curDistToPlayer;

    public GameObject detonator;
    public GameObject detonator_red;
    public GameObject detonator_blue;
    public GameObject smoketrailHot;
    public GameObject smoketrailHot_red;
    public GameObject smoketrailHot_blue;
    public GameObject smoketrail;
    public GameObject fx_splash;
    public GameObject fx_splash2;
    public AudioClip snd_Launch;
    public AudioClip snd_Splash;
    private AudioSource snd;

    private Game g;
    private Transform tf;
    private Car closestEnemy = null;
    /// <summary>
    /// This starts very large, so the first "moving away" comparison cannot pass.
    /// </summary>
    private int prevDist = 999999;
    private Vector3 prevPos;
    [HideInInspector]
    public Car car;
    /// <summary>
    /// Set true in fire and cleared by explode after damage; it ends the poll loop and makes Update
    /// hold the rocket still.
    /// </summary>
    private bool alive = false;
    private bool forShowOnly = false;
    [HideInInspector]
    public Car enemyTargetForShowOnly;
    private Car[] teamEnemies;

    public virtual void Awake()
    {
        tf = transform;
        rb = rigidbody;
        gameObject.tag = "rocket";
        g = (Game) FindObjectOfType(typeof(Game));
    }

    public virtual void fireShow(Car _car, Car forceTarget)
    {
        if (forceTarget)
        {
            enemyTargetForShowOnly = forceTarget;
            // A forced show target also turns off collisions, so only the distance checks can
            // detonate the rocket.
            rigidbody.detectCollisions = false;
        }
        forShowOnly = true;
        StartCoroutine(fire(_car));
    }

    public virtual IEnumerator fire(Car _car)
    {
        alive = true;
        car = _car;
        // _car and its gun must be non-null, since the gun type and later the team name and
        // upgrades are read from them.
        type = car.gun.type;

        // The enemy list is captured once at launch as a Car array and reused for lock-on and
        // damage.
        teamEnemies = (Car[]) g.getTeamEnemies().ToBuiltin(typeof(Car));
        // Only player rockets use continuous collision detection.
        if (car.isPlayer) rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
        if (Game.multiplayerMode == "arena") // team color
        {
            if (car.teamName == "blue")
            {
                smoketrailHot = smoketrailHot_blue;
                light.color = Color.blue;
                // sharedMaterial changes the material for every renderer that uses it, not just
                // this trail.
                smoketrailHot.renderer.sharedMaterial.color = Color.blue;
                detonator = detonator_blue;
            }
            else
            {
                smoketrailHot = smoketrailHot_red;
                light.color = Color.red;
                smoketrailHot.renderer.sharedMaterial.color = Color.red;
                detonator = detonator_red;
            }
        }

        // Ignoring every enabled collider on the shooter keeps the rocket from colliding with its
        // own car at launch.
        foreach (Collider col in car.transform.GetComponentsInChildren(typeof(Collider)))
        {
            if (col.enabled)
            {
                Physics.IgnoreCollision(col, collider);
            }
        }
        foreach (GameObject go in g.penetrableObjects)
        {
            // Null or inactive penetrable objects are skipped.
            if (go != null && go.active)
            {
                Physics.IgnoreCollision(go.collider, collider);
            }
        }

        // The prefab fields are replaced by the spawned instances, which Update moves and explode
        // destroys.
        smoketrail = Instantiate(smoketrail, tf.position, Quaternion.identity) as GameObject;
        smoketrailHot = Instantiate(smoketrailHot, tf.position, Quaternion.identity) as GameObject;
        snd = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
        if (g.muteLevel == 0) snd.PlayOneShot(snd_Launch);
        prevPos = tf.position;

        // Destruction after duration happens even if the rocket never explodes.
        Destroy(gameObject, duration);

        while (alive)
        {
            UpdateCollisionCheck();
            yield return new WaitForSeconds(0.05f);
        }

    }

    public virtual void Update()
    {
        // The trails are not parented, so they are moved to the rigidbody position every frame.
        if (smoketrail) smoketrail.gameObject.transform.position = rb.position;
        if (smoketrailHot) smoketrailHot.gameObject.transform.position = rb.position;

        // After the explosion, the rocket is held still while its light fades.
        if (!alive) rigidbody.velocity = Vector3.zero;
    }

    public virtual void UpdateCollisionCheck()
    {
        // Once the transform is destroyed, the poll loop is stopped.
        if (tf == null)
        {
            alive = false;
            return;
        }

        // explode when the rocket reaches the water
        if (g.water && !CarCam.insideUnderwaterTunnel)
            if (tf.position.y <= g.water.transform.position.y)
            {
                StartCoroutine(explode());
            }

        int dist = 0;
        // There are three modes: a forced show target, an enemy already locked on, or a search for
        // an enemy when the shooter is the player.
        if (enemyTargetForShowOnly)
        {
            if (type == "rocket")
            {
                // Steering keeps the current speed and aims 2 units above the target along the
                // target's up axis.
                Vector3 dir = enemyTargetForShowOnly.tf.position + enemyTargetForShowOnly.tf.up * 2 - tf.position;
                rb.velocity = dir.normalized * rb.velocity.magnitude;
            }
            dist = (int)Vector3.Distance(tf.position, enemyTargetForShowOnly.tf.position);
            // The rocket explodes within 4 units, or once the distance grows, for example from 10
            // to 12 after it passes the target.
            if (dist < 4 || dist > prevDist)
            {
                StartCoroutine(explode());
            }
            prevDist = (int)Vector3.Distance(tf.position, enemyTargetForShowOnly.tf.position);
            return;
        }
        else if (closestEnemy != null)
        {
            dist = (int)Vector3.Distance(tf.position, closestEnemy.tf.position);
            // A locked rocket explodes once it starts moving away from its enemy, but not while it
            // is within explodeDistThresh of the player.
            if (dist > prevDist && Vector3.Distance(tf.position, g.player.tf.position) > explodeDistThresh)
            {
                StartCoroutine(explode());
            }
            prevDist = dist;
            return;
        }
        else if (!g.player)
        {
            return;
        }

        curDistToPlayer = Vector3.Distance(tf.position, g.player.tf.position);
        if (car.isPlayer)
        {
            // The rocket locks onto the first enemy that is inside explodeDistThresh and not
            // farther than prevDist. Distances are truncated to int, so with a threshold of 2, a
            // distance of 1.9 counts as 1 and qualifies.
            foreach (Car hitEnemy in teamEnemies)
            {
                dist = (int)Vector3.Distance(tf.position, hitEnemy.tf.position);
                if (dist < explodeDistThresh && dist <= prevDist)
                {
                    closestEnemy = hitEnemy;
                    prevDist = dist;
                    break;
                }
            }
        }
    }


    public virtual void OnCollisionEnter(Collision collision)
    {
        if (car.isPlayer)
        {
            // if teamMate is hit
            Car teammate = null;
            GameObject go = collision.gameObject;
            // Walks up to the root object so that a hit on any child collider finds the Car.
            while (go.transform.parent != null)
            {
                go = go.transform.parent.gameObject;
            }

            teammate = go.GetComponent(typeof(Car)) as Car;
            if (teammate && !teammate.isEnemy)
            {
                g.inform("(TeamMate Protected)");
                // For a player rocket that hits a teammate, a -1 damage marker and a protection
                // notice are shown, and the rocket still explodes below.
                g.informDmg(-1, tf.position);

            }
        }

        StartCoroutine(explode());
    }

    public virtual IEnumerator explode()
    {
        if (!alive) yield break;
        // snd is created in fire, so explode relies on fire having run first.
        snd.Stop();

        Instantiate(detonator, transform.position, Quaternion.identity);
        if (g.water && !CarCam.insideUnderwaterTunnel)
            if (tf.position.y < g.water.transform.position.y + 1)
            {
                if (g.muteLevel == 0) snd.PlayOneShot(snd_Splash);
                GameObject fx = Instantiate(fx_splash, tf.position, Quaternion.identity) as GameObject;
                Quaternion rot = fx.transform.rotation;
                Vector3 euler = rot.eulerAngles;
                // Each splash effect is tilted to x = -90 while keeping its other Euler angles.
                euler.x = -90;
                rot.eulerAngles = euler;
                fx.transform.rotation = rot;

                fx = Instantiate(fx_splash2, tf.position, Quaternion.identity) as GameObject;
                rot = fx.transform.rotation;
                euler = rot.eulerAngles;
                euler.x = -90;
                rot.eulerAngles = euler;
                fx.transform.rotation = rot;
            }
        if (g == null)
        {
            Destroy(gameObject);
            yield break;
        }

        // A player rocket damages the enemy list from fire, and any other rocket targets only the
        // player.
        if (car.isPlayer)
        {

        }
        else if (g.player != null)
            teamEnemies = new Car[] { g.player };

        float dist = 0;
        // With the default values, the damage area is 2 + 20 = 22 units.
        float dmgArea = explodeDistThresh + additionalDamageArea;
        if (teamEnemies != null)
        {
            foreach (Car targetEnemy in teamEnemies)
            {
                if (targetEnemy == null)
                    continue;
                dist = Vector3.Distance(rigidbody.position, targetEnemy.rigidbody.position);
                // Jets count at a fifth of their distance, so a jet 100 units away counts as 20,
                // which is inside 22.
                if (targetEnemy.type == "jet") dist *= 0.2f;
                if (dist < dmgArea)
                {
                    float dmg = 0;
                    if (!String.IsNullOrEmpty(Game.multiplayerMode))
                    {
                        // Negative values mean health loss, with a base of -(4 + upgrade * 0.5).
                        dmg = -(dmgCoef + car.gun.damageUpgrade * 0.5f);
                        // Beyond 4 units, the damage is divided by dist / 4. With no upgrade, that
                        // gives -2 at 8 units and -1 at 16 units.
                        if (dist > 4) dmg /= dist * 0.25f;
                        if (dmg > 0)
                        {
                            print("NO DAMAGE:" + dmg);
                            dmg = 0;
                        }
                        // This applies only when the shooter has a team name.
                        if (car.teamName != String.Empty && targetEnemy.teamName == car.teamName) // same team
                            dmg = 0;
                        // A target killed less than 10 seconds ago takes no damage.
                        if (targetEnemy.secsSinceKilled < 10.0f)
                        {
                            dmg = 0;// spawn protection
                            g.inform("(Spawn Protected)");
                        }
                        if (dmg<0 && !forShowOnly)
                        {
                            // The parameter order is player, target, then damage, delivered
                            // through SendMessage to the shooter car's doDamage.
                            ArrayList parameters = new ArrayList();
                            parameters.Add(g.player);
                            parameters.Add(targetEnemy);
                            parameters.Add(dmg);
                            car.SendMessage("doDamage", parameters);
                            // The displayed number is floor(-1 + dmg * 10), so -2 shows as -21.
                            g.informDmg(Mathf.FloorToInt(-1 + dmg * 10), targetEnemy.tf.position );
                        }
                    }
                    else
                    {
                        // Single-player damage grows as the target is closer than
                        // explodeDistThresh and shrinks past it; a positive value would heal, so
                        // it is cleared. The player takes a tenth of it.
                        dmg = -5 - (explodeDistThresh - dist) * dmgCoef;
                        // With a threshold of 2 and a coefficient of 4, a hit at distance 1 gives
                        // -9, and the player takes -0.9. At distance 3.25 or more the result
                        // reaches 0 or above, so no damage is done.
                        if (dmg > 0) dmg = 0;
                        if (targetEnemy.isPlayer)
                            targetEnemy.addHealth(dmg * 0.1f);
                        else
                            targetEnemy.addHealth(dmg);
                    }
                }
            }
        }

        // This hides the rocket and its first child, and clearing alive stops the poll loop.
        if (renderer) renderer.enabled = false;
        alive = false;
        if (tf.childCount != 0) tf.GetChild(0).renderer.enabled = false;
        // The trail lingers for 0.5 s, and the rocket is destroyed after 1 s, which also ends the
        // fade.
        Destroy(smoketrail, 0.5f);
        Destroy(smoketrailHot);
        Destroy(gameObject, 1);
        // light flick
        while (!alive)
        {
            // Dropping from intensity 1 to below 0.2 takes about 40 steps, because 0.96 to the
            // 40th power is about 0.195.
            light.intensity *= 0.96f;
            if (light.intensity < 0.2f)
            {
                light.enabled = false;
                break;
            }
            yield return new WaitForSeconds(0.01f);
        }
    }
}
