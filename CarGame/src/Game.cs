using UnityEngine;

[System.Serializable]
public class Game : MonoBehaviour
{
    // Each level takes the same amount of XP, from level 0.
    public const int xpPerLevel = 1000;
    // Raising an upgrade from level L by one costs upgradeCostPerLevel * (L + 1) bucks.
    public const int upgradeCostPerLevel = 50;
    // Base upgrade levels of each car (rows, from car 1) for each upgrade (columns, from upgrade 1).
    private static readonly int[,] baseCarUpgrades = { { 1, 1, 1, 1 }, { 2, 1, 2, 1 }, { 1, 3, 1, 2 } };

    public static string title = "CarGame";
    public static string gameVersion = "1.0";
    public static string login = string.Empty;
    public static int curRank = 0;
    public static int curRankEncrypt = 0;
    public static int curPlayerLevel = 0;
    public static int curPlayerLevelEncrypt = 0;
    public static int bucksPerLevel = 100;
    // Cars count from 1; 0 means no car is chosen.
    public static int chosenCarNum = 0;
    public static int totalUpgrades = 4;
    // Empty when playing alone, e.g. "arena" online.
    public static string multiplayerMode = string.Empty;
    // e.g. "ctf"
    public static string arenaMode = string.Empty;

    public Car player;
    public GameObject[] penetrableObjects = new GameObject[0];
    // 0 is sound on.
    public int muteLevel = 0;
    public GameObject water;

    [HideInInspector]
    public string lastInform;
    [HideInInspector]
    public int lastInformDmg;

    public static int calcLevel(int xp)
    {
        return xp / xpPerLevel;
    }

    public static int calcXPNeededForNextLevel(int xp)
    {
        return (calcLevel(xp) + 1) * xpPerLevel - xp;
    }

    public static int getBaseCarUpgrade(int carNum, int upgradeNum)
    {
        return baseCarUpgrades[carNum - 1, upgradeNum - 1];
    }

    public static int costForUpgrade(int level)
    {
        return upgradeCostPerLevel * (level + 1);
    }

    /// <summary>
    /// The cars against the player: those of other teams when the player has a team, else those
    /// marked as enemies.
    /// </summary>
    public virtual UnityScript.Lang.Array getTeamEnemies()
    {
        UnityScript.Lang.Array enemies = new UnityScript.Lang.Array();
        bool byTeam = player && !string.IsNullOrEmpty(player.teamName);
        foreach (Car car in FindObjectsOfType(typeof(Car)))
        {
            if (byTeam ? car.teamName != player.teamName : car.isEnemy)
                enemies.Add(car);
        }
        return enemies;
    }

    public virtual void inform(string text)
    {
        lastInform = text;
        print(text);
    }

    public virtual void informDmg(int amount, Vector3 position)
    {
        lastInformDmg = amount;
        print(amount + " at " + position);
    }
}
