/*
 * A BepInEx plugin that adds configurable mushroom-zombie spawning to scenes and changes how the
 * game's zombie spawners start. On each scene load it waits, polls until Photon is connected and
 * in a room, lets the master client spawn a first batch around the players' average position, and
 * then starts one repeating spawn loop. Each spawn passes through SpawnZombieAt, which enforces
 * the disable switch, master-client ownership and zombie limit, then sets lifetime, mushroom
 * visuals and stat overrides on the new zombie. A Harmony prefix on MushroomZombieSpawner.Start
 * reads the same config entries through the static Instance, so Awake must set that instance
 * before patching.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zombies_Anywhere
{
    [BepInPlugin("zennolor.PEAK_Zombies", "PEAK Zombies", "1.0.0")]
    public class ZombiesAnywhereMod : BaseUnityPlugin
    {
        /// <summary>
        /// Static so the static spawn helpers and the nested patch class can log; those paths use
        /// logger?. in case they run before Awake has assigned it.
        /// </summary>
        private static ManualLogSource logger;
        /// <summary>
        /// Set in Awake and read by the static helpers and the Harmony prefix; while it is null,
        /// SpawnZombieAt skips every config-based check and tuning step.
        /// </summary>
        private static ZombiesAnywhereMod _instance;
        internal static ZombiesAnywhereMod Instance => _instance;

        /// <summary>
        /// Config entries are stored, not their values, so each use reads .Value at that moment; a
        /// change made after load takes effect at the next spawn or loop tick.
        /// </summary>
        private ConfigEntry<bool> autoSpawnEnabled;
        private ConfigEntry<float> autoSpawnInterval;
        private ConfigEntry<float> autoSpawnRadius;
        private ConfigEntry<int> initialSpawnCount;
        private ConfigEntry<int> zombiesPerSpawn;
        private ConfigEntry<float> initialSpawnDelay;
        private ConfigEntry<bool> bypassMaxZombieLimit;
        private ConfigEntry<int> customMaxZombies;
        private ConfigEntry<bool> removeZombieLifetime;
        private ConfigEntry<float> zombieLifetimeOverride;
        private ConfigEntry<bool> hideMushroomVisuals;
        private ConfigEntry<bool> enableMushroomGrowth;
        private ConfigEntry<bool> disableZombies;
        private ConfigEntry<bool> allowTenderfootZombies;
        private ConfigEntry<float> reachForce;
        private ConfigEntry<float> distanceBeforeWakeup;
        private ConfigEntry<float> lookAngleBeforeWakeup;
        private ConfigEntry<float> initialWakeUpTime;
        private ConfigEntry<float> distanceBeforeChase;
        private ConfigEntry<float> zombieSprintDistance;
        private ConfigEntry<float> chaseTimeBeforeSprint;
        private ConfigEntry<float> zombieLungeDistance;
        private ConfigEntry<float> lungeTime;
        private ConfigEntry<float> lungeRecoveryTime;
        private ConfigEntry<float> biteStunTime;
        private ConfigEntry<float> biteInitialInjury;
        private ConfigEntry<float> biteInitialSpores;
        private ConfigEntry<float> biteDelayBeforeSpores;
        private ConfigEntry<float> biteSporesPerSecond;
        private ConfigEntry<float> totalBiteSporesTime;
        private ConfigEntry<float> distanceToEnable;
        private ConfigEntry<float> zombieGruntWaitMin;
        private ConfigEntry<float> zombieGruntWaitMax;
        private ConfigEntry<float> mushroomGrowTimeMin;
        private ConfigEntry<float> mushroomGrowTimeMax;
        private ConfigEntry<float> attackHeightDelta;

        private Harmony harmony;
        /// <summary>
        /// Handle of the one running auto-spawn loop; null means none is running, which is the
        /// condition StartAutoSpawning checks and StopAutoSpawning restores.
        /// </summary>
        private Coroutine autoSpawnCoroutine;

        /// <summary>
        /// Reflection handles to non-public MushroomZombie fields used to cancel mushroom growth;
        /// GetField returns null if a field is not found, and every use is guarded for that.
        /// </summary>
        private static readonly FieldInfo MushroomsGrowingField =
            typeof(MushroomZombie).GetField("mushroomsGrowing", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo MushroomGrowTimesField =
            typeof(MushroomZombie).GetField("mushroomGrowTimes", BindingFlags.Instance | BindingFlags.NonPublic);

        private void Awake()
        {
            // The instance and logger are assigned before PatchAll so the Harmony prefix and
            // static helpers can reach the config as soon as patches are live.
            _instance = this;
            logger = Logger;
            // Config has to be bound before patching and before the summary logs below, since both
            // read the entries.
            LoadConfiguration();
            harmony = new Harmony("zennolor.ZombiesAnywhere.Patches");
            // Applies every [HarmonyPatch] class in this assembly, including the nested spawner
            // prefix.
            harmony.PatchAll(typeof(ZombiesAnywhereMod).Assembly);
            // Removed again in OnDestroy so an unloaded plugin leaves no handler behind.
            SceneManager.sceneLoaded += OnSceneLoaded;
            logger.LogInfo("PEAK Zombies mod loaded!");
            logger.LogInfo("Global zombies: " + (disableZombies.Value ? "DISABLED" : "ENABLED"));
            logger.LogInfo("Tenderfoot zombies: " + (allowTenderfootZombies.Value ? "ALLOWED" : "BLOCKED"));

            // At plugin load the manager may not exist yet; in that case the limit lines are not
            // logged, but spawning still reads the manager afresh each time.
            ZombieManager zm = ZombieManager.Instance;
            if (zm != null)
            {
                logger.LogInfo($"Game's max active zombies: {zm.maxActiveZombies}");
                if (bypassMaxZombieLimit.Value)
                    logger.LogInfo("Max zombie limit bypass: ENABLED (unlimited zombies)");
                else if (customMaxZombies.Value > 0)
                    logger.LogInfo($"Custom max zombies: {customMaxZombies.Value}");
            }
            if (removeZombieLifetime.Value)
                logger.LogInfo("Zombie lifetime: REMOVED (zombies live forever)");
            else if (zombieLifetimeOverride.Value > 0)
                logger.LogInfo($"Zombie lifetime: {zombieLifetimeOverride.Value} seconds");
            else
                logger.LogInfo("Zombie lifetime: Using game default (120 seconds)");
            logger.LogInfo($"Auto-spawn settings: {zombiesPerSpawn.Value} zombie(s) every {autoSpawnInterval.Value} seconds");
            logger.LogInfo("Mushroom visuals: " + (hideMushroomVisuals.Value ? "HIDDEN" : "VISIBLE"));
            logger.LogInfo("Mushroom growth: " + (enableMushroomGrowth.Value ? "ENABLED" : "DISABLED (instant full size)"));
        }

        /// <summary>
        /// Binds every setting in the plugin's config file, creating each entry with its default
        /// when absent. Several numeric settings use -1 as a "keep the prefab value" sentinel;
        /// ApplyZombieTuning treats any negative value that way, not just -1.
        /// </summary>
        private void LoadConfiguration()
        {
            disableZombies = Config.Bind("General", "DisableZombies", false,
                "Master toggle. Set true to prevent any zombies from spawning or registering");
            allowTenderfootZombies = Config.Bind("General", "AllowTenderfootZombies", true,
                "If true, prevents Tenderfoot ascent from destroying zombie spawners");

            autoSpawnEnabled = Config.Bind("General", "AutoSpawnEnabled", true,
                "Enable automatic zombie spawning");
            autoSpawnInterval = Config.Bind("General", "AutoSpawnInterval", 10f,
                "How often to spawn zombies (in seconds)");
            autoSpawnRadius = Config.Bind("General", "AutoSpawnRadius", 50f,
                "Radius around players to spawn zombies within");
            initialSpawnCount = Config.Bind("General", "InitialSpawnCount", 3,
                "Number of zombies to spawn when game starts");
            zombiesPerSpawn = Config.Bind("General", "ZombiesPerSpawn", 2,
                "Number of zombies to spawn each auto-spawn cycle");
            initialSpawnDelay = Config.Bind("General", "InitialSpawnDelay", 15f,
                "Delay in seconds before first spawn after scene load");

            bypassMaxZombieLimit = Config.Bind("Zombie Limits", "BypassMaxZombieLimit", true,
                "If true, ignore the game's maxActiveZombies limit (unlimited zombies)");
            // Any value of 0 or below falls back to the manager's maxActiveZombies, since only
            // values above 0 are honored by the limit checks.
            customMaxZombies = Config.Bind("Zombie Limits", "CustomMaxZombies", -1,
                "Custom max zombie limit. Set to -1 to use game default, or > 0 to set your own limit");

            removeZombieLifetime = Config.Bind("Zombie Behavior", "RemoveZombieLifetime", true,
                "If true, zombies won't die from old age (they'll live forever)");
            // Ignored when RemoveZombieLifetime is true, because SpawnZombieAt checks that flag
            // first.
            zombieLifetimeOverride = Config.Bind("Zombie Behavior", "ZombieLifetimeOverride", -1f,
                "Override zombie lifetime in seconds. Set to -1 to use game default, or > 0 to set custom lifetime");
            // Takes priority over EnableMushroomGrowth: when visuals are hidden, the
            // growth-disable step is skipped.
            hideMushroomVisuals = Config.Bind("Zombie Behavior", "HideMushroomVisuals", false,
                "If true, hides the mushroom visuals on zombies");
            enableMushroomGrowth = Config.Bind("Zombie Behavior", "EnableMushroomGrowth", true,
                "If false, mushrooms start fully grown and do not animate");

            // ==================== ZOMBIE STATS ====================
            reachForce = Config.Bind("Zombie Stats", "ReachForce", -1f,
                "Override reach force when lunging/reaching (set to -1 to keep prefab value)");
            distanceBeforeWakeup = Config.Bind("Zombie Stats", "DistanceBeforeWakeup", 30f,
                "Distance at which a sleeping zombie wakes up");
            lookAngleBeforeWakeup = Config.Bind("Zombie Stats", "LookAngleBeforeWakeup", 30f,
                "Look angle threshold required to wake a sleeping zombie");
            initialWakeUpTime = Config.Bind("Zombie Stats", "InitialWakeUpTime", 5f,
                "Time a zombie spends waking up before becoming active");
            distanceBeforeChase = Config.Bind("Zombie Stats", "DistanceBeforeChase", 30f,
                "Distance at which a zombie starts chasing its target");
            zombieSprintDistance = Config.Bind("Zombie Stats", "ZombieSprintDistance", 20f,
                "Distance within which zombies start sprinting");
            chaseTimeBeforeSprint = Config.Bind("Zombie Stats", "ChaseTimeBeforeSprint", 3f,
                "Time spent chasing before zombies start sprinting");
            zombieLungeDistance = Config.Bind("Zombie Stats", "ZombieLungeDistance", 10f,
                "Distance within which zombies lunge");
            lungeTime = Config.Bind("Zombie Stats", "LungeTime", 1.5f,
                "Duration of the lunge attack");
            lungeRecoveryTime = Config.Bind("Zombie Stats", "LungeRecoveryTime", 5f,
                "Recovery time after a lunge");
            biteStunTime = Config.Bind("Zombie Stats", "BiteStunTime", 3f,
                "Time a target is stunned after being bitten");
            biteInitialInjury = Config.Bind("Zombie Stats", "BiteInitialInjury", -1f,
                "Override initial injury applied when bitten (set to -1 to keep prefab value)");
            biteInitialSpores = Config.Bind("Zombie Stats", "BiteInitialSpores", -1f,
                "Override initial spores applied when bitten (set to -1 to keep prefab value)");
            biteDelayBeforeSpores = Config.Bind("Zombie Stats", "BiteDelayBeforeSpores", -1f,
                "Override delay before spores begin applying after a bite (set to -1 to keep prefab value)");
            biteSporesPerSecond = Config.Bind("Zombie Stats", "BiteSporesPerSecond", -1f,
                "Override spores applied per second after a bite (set to -1 to keep prefab value)");
            totalBiteSporesTime = Config.Bind("Zombie Stats", "TotalBiteSporesTime", -1f,
                "Override total duration spores are applied after a bite (set to -1 to keep prefab value)");
            distanceToEnable = Config.Bind("Zombie Stats", "DistanceToEnable", -1f,
                "Override enable distance for NPC zombies (set to -1 to keep prefab value)");
            zombieGruntWaitMin = Config.Bind("Zombie Stats", "ZombieGruntWaitMin", 10f,
                "Minimum seconds between zombie grunts");
            zombieGruntWaitMax = Config.Bind("Zombie Stats", "ZombieGruntWaitMax", 20f,
                "Maximum seconds between zombie grunts");
            // These two are merged with the prefab's pair independently, so setting only one keeps
            // the other prefab bound; no min/max swap is applied to them.
            mushroomGrowTimeMin = Config.Bind("Zombie Stats", "MushroomGrowTimeMin", -1f,
                "Override minimum mushroom grow time (set to -1 to keep prefab value)");
            mushroomGrowTimeMax = Config.Bind("Zombie Stats", "MushroomGrowTimeMax", -1f,
                "Override maximum mushroom grow time (set to -1 to keep prefab value)");
            // Unlike the sentinel settings this one is always written to each spawned zombie.
            attackHeightDelta = Config.Bind("Zombie Stats", "AttackHeightDelta", 100f,
                "Vertical offset used when aiming attacks");
        }

        /// <summary>
        /// Teardown mirrors Awake: unsubscribe from scene loads, stop the loop, then remove only
        /// this plugin's Harmony patches.
        /// </summary>
        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            StopAutoSpawning();
            harmony?.UnpatchSelf();
        }

        /// <summary>
        /// Runs on every scene load; each call may start a new DelayedInitialization, but
        /// StartAutoSpawning ignores the request while a loop is already running.
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            logger.LogInfo($"Scene loaded: {scene.name}");
            if (disableZombies.Value)
            {
                logger.LogInfo("Global zombies disabled – skipping auto spawn setup.");
                return;
            }
            if (autoSpawnEnabled.Value)
            {
                StartCoroutine(DelayedInitialization());
            }
        }

        /// <summary>
        /// Waits the configured delay, then polls once per second until Photon is connected and
        /// then in a room; the disable flag is rechecked after each wait because it can change
        /// while waiting.
        /// </summary>
        private IEnumerator DelayedInitialization()
        {
            yield return new WaitForSeconds(initialSpawnDelay.Value);
            if (disableZombies.Value) yield break;

            while (!PhotonNetwork.IsConnected)
                yield return new WaitForSeconds(1f);
            while (!PhotonNetwork.InRoom)
                yield return new WaitForSeconds(1f);

            if (disableZombies.Value) yield break;

            logger.LogInfo("Game ready! Starting zombie spawning...");
            // Only the master client spawns the initial batch, because PhotonNetwork.Instantiate
            // from that client creates the zombies for everyone in the room.
            if (PhotonNetwork.IsMasterClient)
                SpawnInitialZombies();
            // Every client starts the loop, but the loop only spawns while this client is master,
            // so spawning can carry on if the master role moves here.
            if (autoSpawnInterval.Value > 0)
                StartAutoSpawning(autoSpawnInterval.Value, autoSpawnRadius.Value);
        }

        /// <summary>
        /// The Vector3.zero check relies on GetSpawnCenter returning zero when no characters are
        /// found, so no batch spawns before players exist.
        /// </summary>
        private void SpawnInitialZombies()
        {
            if (disableZombies.Value) return;
            Vector3 spawnCenter = GetSpawnCenter();
            if (spawnCenter != Vector3.zero)
            {
                logger.LogInfo($"Spawning {initialSpawnCount.Value} initial zombies...");
                SpawnZombiesAround(spawnCenter, autoSpawnRadius.Value, initialSpawnCount.Value);
            }
        }

        /// <summary>
        /// Averages the Center of every non-null character; for example characters at (0,0,10) and
        /// (4,0,0) give (2,0,5). Returns Vector3.zero when the list is null, empty or all null,
        /// which callers read as "no spawn center", so a true average of exactly zero also skips
        /// spawning.
        /// </summary>
        private Vector3 GetSpawnCenter()
        {
            if (Character.AllCharacters != null && Character.AllCharacters.Count > 0)
            {
                Vector3 center = Vector3.zero;
                int count = 0;
                foreach (Character character in Character.AllCharacters)
                {
                    if (character != null)
                    {
                        center += character.Center;
                        count++;
                    }
                }
                if (count > 0) return center / count;
            }
            return Vector3.zero;
        }

        // ==================== PATCH SPAWNER (to respect Tenderfoot toggle and global disable) ====================
        [HarmonyPatch(typeof(MushroomZombieSpawner), "Start")]
        private static class MushroomZombieSpawnerStartPatch
        {
            /// <summary>
            /// Returning false skips the game's own Start; returning true lets it run unchanged.
            /// </summary>
            private static bool Prefix(MushroomZombieSpawner __instance)
            {
                // Without the plugin instance no config can be read, so the game's behavior is
                // kept.
                ZombiesAnywhereMod mod = ZombiesAnywhereMod.Instance;
                if (mod == null)
                {
                    // If instance isn't available, let the game spawner work normally
                    return true;
                }

                // With zombies disabled the spawner object is destroyed before its Start runs, so
                // it never registers with ZombieManager.
                if (mod.disableZombies.Value)
                {
                    if (__instance != null && __instance.gameObject != null)
                    {
                        UnityEngine.Object.Destroy(__instance.gameObject);
                    }
                    logger?.LogInfo("Destroyed zombie spawner because zombies are globally disabled.");
                    return false;
                }

                // Tenderfoot protection
                if (Ascents.currentAscent == -1 && mod.allowTenderfootZombies.Value)
                {
                    // Spawners marked cullRandomly are destroyed when the roll exceeds 0.333, so
                    // about two out of three are removed; a roll of 0.5 destroys it, a roll of 0.2
                    // keeps it.
                    if (__instance.cullRandomly && UnityEngine.Random.Range(0f, 1f) > 0.333f)
                    {
                        logger?.LogInfo("Tenderfoot zombie spawner culled by random chance.");
                        UnityEngine.Object.Destroy(__instance.gameObject);
                        return false;
                    }
                    else
                    {
                        // Because the original Start is skipped, the spawner is added to
                        // ZombieManager.spawners here; the Contains check keeps a spawner from
                        // being listed twice. This list is also where GetZombiePrefab looks first.
                        if (!ZombieManager.Instance.spawners.Contains(__instance))
                            ZombieManager.Instance.spawners.Add(__instance);
                        logger?.LogInfo("Registered Tenderfoot zombie spawner (AllowTenderfootZombies=true).");
                        return false;
                    }
                }

                // When the ascent value is -1 and the toggle is off, the original Start runs
                // unchanged.
                if (Ascents.currentAscent == -1 && !mod.allowTenderfootZombies.Value)
                {
                    logger?.LogInfo("Tenderfoot zombie spawner destroyed (AllowTenderfootZombies=false).");
                    return true;
                }

                return true;
            }
        }

        /// <summary>
        /// Single entry point for creating a zombie, used by the other spawn helpers. Checks run in
        /// order: disable switch, master client, prefab lookup, zombie limit; any failure logs and
        /// returns null without spawning. The default rotation is the all-zero quaternion, which is
        /// replaced by identity.
        /// </summary>
        public static MushroomZombie SpawnZombieAt(Vector3 position, Quaternion rotation = default, MushroomZombie zombiePrefab = null)
        {
            // If instance not yet set, allow spawning by default
            if (_instance != null && _instance.disableZombies.Value)
            {
                logger?.LogWarning("Attempted to spawn zombie while global zombies are disabled.");
                return null;
            }

            // Only the master client may call PhotonNetwork.Instantiate for room objects here;
            // other clients always get null.
            if (!PhotonNetwork.IsMasterClient)
            {
                logger?.LogWarning("Only master client can spawn zombies!");
                return null;
            }

            // Falls back to the prefab held by an existing spawner; with no spawner in the scene
            // there is nothing to instantiate.
            if (zombiePrefab == null)
            {
                zombiePrefab = GetZombiePrefab();
                if (zombiePrefab == null)
                {
                    logger?.LogError("Could not find MushroomZombie prefab! Make sure spawners exist in the scene.");
                    return null;
                }
            }

            ZombieManager zombieManager = ZombieManager.Instance;

            // Max zombies (only applies when instance exists)
            if (_instance != null && !_instance.bypassMaxZombieLimit.Value && zombieManager != null)
            {
                // A positive custom limit wins, else the game's maxActiveZombies; for example with
                // CustomMaxZombies 5 and 5 registered zombies the spawn is refused. The count only
                // includes zombies registered with the manager.
                int maxZombies = _instance.customMaxZombies.Value > 0 ? _instance.customMaxZombies.Value : zombieManager.maxActiveZombies;
                if (zombieManager.zombies.Count >= maxZombies)
                {
                    logger?.LogWarning($"Max active zombies reached ({maxZombies}). Cannot spawn more. (Current: {zombieManager.zombies.Count})");
                    return null;
                }
            }

            logger?.LogInfo($"Spawning zombie at position: {position}");
            // Photon instantiates by prefab name, so the prefab's gameObject name must resolve to
            // a networked prefab; group 0 is passed as the last argument.
            GameObject spawnedObject = PhotonNetwork.Instantiate(
                zombiePrefab.gameObject.name,
                position,
                rotation.Equals(default(Quaternion)) ? Quaternion.identity : rotation,
                0
            );

            if (spawnedObject == null)
            {
                logger?.LogError("Failed to instantiate zombie!");
                return null;
            }

            // If the instantiated object lacks the component it is destroyed over the network so
            // no stray object is left in the room.
            MushroomZombie zombie = spawnedObject.GetComponent<MushroomZombie>();
            if (zombie == null)
            {
                logger?.LogError("Spawned object doesn't have MushroomZombie component!");
                PhotonNetwork.Destroy(spawnedObject);
                return null;
            }

            // Only NPC zombies are registered, and registration is what the limit checks count.
            if (zombie.isNPCZombie && zombieManager != null)
                zombieManager.RegisterZombie(zombie);

            // RemoveZombieLifetime is checked first, so it overrides ZombieLifetimeOverride; with
            // neither set, the prefab's lifetime is kept.
            if (_instance != null && _instance.removeZombieLifetime.Value)
            {
                // A very large lifetime value, logged as infinite.
                zombie.lifetime = 3.1536e9f;
                logger?.LogInfo("Removed lifetime for zombie (set to infinite)");
            }
            else if (_instance != null && _instance.zombieLifetimeOverride.Value > 0)
            {
                zombie.lifetime = _instance.zombieLifetimeOverride.Value;
                logger?.LogInfo($"Set zombie lifetime to {_instance.zombieLifetimeOverride.Value} seconds");
            }

            if (_instance != null && _instance.hideMushroomVisuals.Value)
            {
                if (zombie.mushroomVisuals != null && zombie.mushroomVisuals.Count > 0)
                {
                    foreach (GameObject mushroom in zombie.mushroomVisuals)
                        if (mushroom != null) mushroom.SetActive(false);
                    logger?.LogInfo($"Hid {zombie.mushroomVisuals.Count} mushroom visual(s) on zombie");
                }
            }
            else if (_instance != null && !_instance.enableMushroomGrowth.Value)
            {
                // Forces each mushroom to full scale and active, then clears the growing flag and
                // zeroes every grow time through reflection so no growth animation starts from
                // scratch.
                if (zombie.mushroomVisuals != null)
                {
                    foreach (GameObject mushroom in zombie.mushroomVisuals)
                    {
                        if (mushroom != null)
                        {
                            mushroom.SetActive(true);
                            mushroom.transform.localScale = Vector3.one;
                        }
                    }
                    if (MushroomsGrowingField != null) MushroomsGrowingField.SetValue(zombie, false);
                    if (MushroomGrowTimesField != null)
                    {
                        // The grow-time list is edited in place; if the field is missing or holds
                        // another type, this step is skipped.
                        var growTimes = MushroomGrowTimesField.GetValue(zombie) as List<float>;
                        if (growTimes != null)
                            for (int i = 0; i < growTimes.Count; i++) growTimes[i] = 0f;
                    }
                    logger?.LogInfo("Disabled mushroom growth (instant full size)");
                }
            }

            // Apply stat tuning
            if (_instance != null)
                _instance.ApplyZombieTuning(zombie);

            return zombie;
        }

        /// <summary>
        /// Copies config onto one zombie. Settings with a negative value keep the prefab's value
        /// (the -1 sentinel), while the wake, chase, sprint, lunge, stun, grunt and attack-height
        /// values are always overwritten.
        /// </summary>
        private void ApplyZombieTuning(MushroomZombie zombie)
        {
            if (zombie == null) return;

            // Reach force: only set if >= 0
            if (reachForce.Value >= 0f)
                zombie.reachForce = reachForce.Value;

            // These are written whatever their value, so a 0 or negative setting reaches the
            // zombie as is.
            zombie.distanceBeforeWakeup = distanceBeforeWakeup.Value;
            zombie.lookAngleBeforeWakeup = lookAngleBeforeWakeup.Value;
            zombie.initialWakeUpTime = initialWakeUpTime.Value;
            zombie.distanceBeforeChase = distanceBeforeChase.Value;
            zombie.zombieSprintDistance = zombieSprintDistance.Value;
            zombie.chaseTimeBeforeSprint = chaseTimeBeforeSprint.Value;
            zombie.zombieLungeDistance = zombieLungeDistance.Value;
            zombie.lungeTime = lungeTime.Value;
            zombie.lungeRecoveryTime = lungeRecoveryTime.Value;
            zombie.biteStunTime = biteStunTime.Value;

            // Bite spores: only set if >= 0
            if (biteInitialInjury.Value >= 0f)
                zombie.biteInitialInjury = biteInitialInjury.Value;
            if (biteInitialSpores.Value >= 0f)
                zombie.biteInitialSpores = biteInitialSpores.Value;
            if (biteDelayBeforeSpores.Value >= 0f)
                zombie.biteDelayBeforeSpores = biteDelayBeforeSpores.Value;
            if (biteSporesPerSecond.Value >= 0f)
                zombie.biteSporesPerSecond = biteSporesPerSecond.Value;
            if (totalBiteSporesTime.Value >= 0f)
                zombie.totalBiteSporesTime = totalBiteSporesTime.Value;

            // Enable distance: only set if >= 0
            if (distanceToEnable.Value >= 0f)
                zombie.distanceToEnable = distanceToEnable.Value;

            // Grunt timing
            zombie.zombieGruntWaitTimeMinMax = new Vector2(zombieGruntWaitMin.Value, zombieGruntWaitMax.Value);

            // Mushroom growth: only override if >= 0
            float growthMin = mushroomGrowTimeMin.Value >= 0f ? mushroomGrowTimeMin.Value : zombie.minMaxMushroomGrowTime.x;
            // Each bound falls back to the prefab's own bound on its own; for example min 2, max
            // -1 and prefab (5,10) gives (2,10). The pair is only rewritten if at least one
            // override is set.
            float growthMax = mushroomGrowTimeMax.Value >= 0f ? mushroomGrowTimeMax.Value : zombie.minMaxMushroomGrowTime.y;
            if (mushroomGrowTimeMin.Value >= 0f || mushroomGrowTimeMax.Value >= 0f)
                zombie.minMaxMushroomGrowTime = new Vector2(growthMin, growthMax);

            // Grunt timing is ordered only after all assignments, so a config of min 20 and max 10
            // ends up as (10,20).
            zombie.attackHeightDelta = attackHeightDelta.Value;

            // Ensure grunt wait min ≤ max
            if (zombie.zombieGruntWaitTimeMinMax.x > zombie.zombieGruntWaitTimeMinMax.y)
                zombie.zombieGruntWaitTimeMinMax = new Vector2(zombie.zombieGruntWaitTimeMinMax.y, zombie.zombieGruntWaitTimeMinMax.x);
        }

        /// <summary>
        /// The default offset is the zero vector, so an explicit zero offset is also replaced by a
        /// point 5 units along the head's forward direction; for example a head facing +Z at center
        /// (1,2,3) spawns at (1,2,8). The head reference must be set or this throws.
        /// </summary>
        public static MushroomZombie SpawnZombieNearCharacter(Character character, Vector3 offset = default)
        {
            if (character == null)
            {
                logger?.LogError("Character is null!");
                return null;
            }
            if (offset == default)
                offset = character.refs.head.transform.forward * 5f;
            Vector3 spawnPos = character.Center + offset;
            return SpawnZombieAt(spawnPos);
        }

        /// <summary>
        /// Spawns up to count zombies at random points in a horizontal disc around center,
        /// returning only the successful ones. The limit is checked before each attempt so the loop
        /// stops early with a log, while other failures (null from SpawnZombieAt) just skip that
        /// zombie.
        /// </summary>
        public static List<MushroomZombie> SpawnZombiesAround(Vector3 center, float radius, int count)
        {
            List<MushroomZombie> spawnedZombies = new List<MushroomZombie>();
            ZombieManager zombieManager = ZombieManager.Instance;
            for (int i = 0; i < count; i++)
            {
                if (_instance != null && !_instance.bypassMaxZombieLimit.Value && zombieManager != null)
                {
                    int maxZombies = _instance.customMaxZombies.Value > 0 ? _instance.customMaxZombies.Value : zombieManager.maxActiveZombies;
                    if (zombieManager.zombies.Count >= maxZombies)
                    {
                        logger?.LogWarning($"Max active zombies reached ({maxZombies}). Only spawned {spawnedZombies.Count} out of {count} requested.");
                        break;
                    }
                }
                // insideUnitCircle is scaled into the XZ plane at the center's height; radius 50
                // and a sample (0.2,-0.6) give an offset of (10,0,-30).
                Vector2 randomCircle = UnityEngine.Random.insideUnitCircle * radius;
                Vector3 spawnPos = center + new Vector3(randomCircle.x, 0, randomCircle.y);
                // Snaps the point to the surface below it before spawning, so points over uneven
                // ground don't float or sink.
                spawnPos = FindGroundPosition(spawnPos);
                MushroomZombie zombie = SpawnZombieAt(spawnPos);
                if (zombie != null)
                    spawnedZombies.Add(zombie);
            }
            return spawnedZombies;
        }

        /// <summary>
        /// Returns the first usable prefab, looking first at spawners registered with ZombieManager
        /// and then at every spawner in the loaded scenes; the scene search is unsorted, so which
        /// spawner wins is not fixed.
        /// </summary>
        private static MushroomZombie GetZombiePrefab()
        {
            ZombieManager zm = ZombieManager.Instance;
            if (zm != null && zm.spawners.Count > 0)
                foreach (var spawner in zm.spawners)
                    if (spawner != null && spawner.mushroomZombiePrefab != null)
                        return spawner.mushroomZombiePrefab;
            MushroomZombieSpawner[] allSpawners = UnityEngine.Object.FindObjectsByType<MushroomZombieSpawner>(
                UnityEngine.FindObjectsSortMode.None);
            foreach (var spawner in allSpawners)
                if (spawner != null && spawner.mushroomZombiePrefab != null)
                    return spawner.mushroomZombiePrefab;
            return null;
        }

        /// <summary>
        /// Casts down from 10 units above the point over a length of 100, so ground from 10 above
        /// to 90 below is found; with no hit the original point is returned unchanged.
        /// </summary>
        private static Vector3 FindGroundPosition(Vector3 position)
        {
            Ray ray = new Ray(position + Vector3.up * 10f, Vector3.down);
            if (Physics.Raycast(ray, out RaycastHit hit, 100f))
                return hit.point;
            return position;
        }

        /// <summary>
        /// Static so other code can call it; does nothing without an instance, while zombies are
        /// disabled, or while a loop is already running, so repeated calls never stack loops.
        /// Interval and radius are fixed for the loop's lifetime.
        /// </summary>
        public static void StartAutoSpawning(float intervalSeconds, float spawnRadius = 50f)
        {
            if (_instance != null && !_instance.disableZombies.Value && _instance.autoSpawnCoroutine == null)
            {
                _instance.autoSpawnCoroutine = _instance.StartCoroutine(_instance.AutoSpawnCoroutine(intervalSeconds, spawnRadius));
                logger.LogInfo($"Auto-spawning started: {intervalSeconds}s interval, {spawnRadius} unit radius");
            }
        }

        /// <summary>
        /// Clearing the handle after stopping is what allows StartAutoSpawning to start a new loop
        /// later.
        /// </summary>
        public void StopAutoSpawning()
        {
            if (autoSpawnCoroutine != null)
            {
                StopCoroutine(autoSpawnCoroutine);
                autoSpawnCoroutine = null;
                logger.LogInfo("Auto-spawning stopped");
            }
        }

        /// <summary>
        /// Endless loop that waits the interval before each attempt, so the first auto-spawn comes
        /// one full interval after start. While disabled or not master it keeps running but spawns
        /// nothing, so it resumes by itself when either changes.
        /// </summary>
        private IEnumerator AutoSpawnCoroutine(float intervalSeconds, float spawnRadius)
        {
            while (true)
            {
                yield return new WaitForSeconds(intervalSeconds);
                if (disableZombies.Value)
                {
                    continue;
                }
                // Non-master clients wait one extra frame, then go back to the interval wait.
                if (!PhotonNetwork.IsMasterClient)
                {
                    yield return null;
                }
                else
                {
                    // Recomputed each tick so spawns follow the players; a zero center means no
                    // characters were found.
                    Vector3 spawnCenter = _instance != null ? _instance.GetSpawnCenter() : Vector3.zero;
                    if (spawnCenter != Vector3.zero)
                    {
                        // The configured per-cycle count is read fresh each tick; 1 is used if the
                        // instance is gone.
                        int spawnCount = _instance != null ? _instance.zombiesPerSpawn.Value : 1;
                        SpawnZombiesAround(spawnCenter, spawnRadius, spawnCount);
                        logger?.LogInfo($"Auto-spawned {spawnCount} zombie(s). Total active zombies: {(ZombieManager.Instance != null ? ZombieManager.Instance.zombies.Count : 0)}");
                    }
                    else
                    {
                        logger.LogWarning("No valid spawn center found, skipping auto-spawn");
                    }
                }
            }
        }
    }
}
