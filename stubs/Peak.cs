// Stand-in for the game PEAK's own types that the plug-in calls (global namespace, as in the game), written from the
// plug-in's calls and settings. Not the game's code.
using System.Collections.Generic;
using UnityEngine;

public static class Ascents
{
    public static int currentAscent;
}

public class CharacterRefs
{
    public Transform head;
}

public class Character : MonoBehaviour
{
    public static List<Character> AllCharacters = new List<Character>();
    public CharacterRefs refs = new CharacterRefs();
    public Vector3 Center => transform.position;

    // The head looks where the character faces.
    private void Awake()
    {
        refs.head = transform;
        AllCharacters.Add(this);
    }

    private void OnDestroy() => AllCharacters.Remove(this);
}

public class ZombieManager : MonoBehaviour
{
    public static ZombieManager Instance;
    public int maxActiveZombies = 10;
    public List<MushroomZombie> zombies = new List<MushroomZombie>();
    public List<MushroomZombieSpawner> spawners = new List<MushroomZombieSpawner>();

    private void Awake() => Instance = this;

    public void RegisterZombie(MushroomZombie zombie) => zombies.Add(zombie);
}

public class MushroomZombieSpawner : MonoBehaviour
{
    public MushroomZombie mushroomZombiePrefab;
    public bool cullRandomly;

    // The game's own rule: no zombies on Tenderfoot; a spawner that culls randomly keeps about one in three.
    private void Start()
    {
        if (Ascents.currentAscent == -1 || cullRandomly && UnityEngine.Random.Range(0f, 1f) > 0.333f)
            Destroy(gameObject);
        else
            ZombieManager.Instance.spawners.Add(this);
    }
}

public class MushroomZombie : MonoBehaviour
{
    public bool isNPCZombie;
    public float lifetime = 120f;
    public List<GameObject> mushroomVisuals;
#pragma warning disable CS0414 // read by the game's growth, which the stand-in does not play
    private bool mushroomsGrowing;
#pragma warning restore CS0414
    private List<float> mushroomGrowTimes;
    public Vector2 minMaxMushroomGrowTime = new Vector2(2f, 4f);
    public Vector2 zombieGruntWaitTimeMinMax;
    public float reachForce, distanceBeforeWakeup, lookAngleBeforeWakeup, initialWakeUpTime, distanceBeforeChase,
        zombieSprintDistance, chaseTimeBeforeSprint, zombieLungeDistance, lungeTime, lungeRecoveryTime, biteStunTime,
        biteInitialInjury, biteInitialSpores, biteDelayBeforeSpores, biteSporesPerSecond, totalBiteSporesTime,
        distanceToEnable, attackHeightDelta;

    // A zombie grows its own mushrooms, each from scale 0 over a grow time within minMaxMushroomGrowTime.
    private void Awake()
    {
        mushroomVisuals = new List<GameObject>();
        mushroomGrowTimes = new List<float>();
        for (int i = 0; i < 3; i++)
        {
            var mushroom = new GameObject("Mushroom");
            mushroom.transform.localScale = Vector3.zero;
            mushroomVisuals.Add(mushroom);
            mushroomGrowTimes.Add(UnityEngine.Random.Range(minMaxMushroomGrowTime.x, minMaxMushroomGrowTime.y));
        }
        mushroomsGrowing = true;
    }
}
