using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using Photon.Pun;
using UnityEngine;
using Xunit;
using Zombies_Anywhere;
using Object = UnityEngine.Object;

// The plug-in, Harmony, Photon and the scene are static: every test runs in one collection, one at a time.
[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly)]

namespace PeakZombies.Tests
{
    // The host's part: the game's scene, BepInEx loading the plug-in, a Photon room. Unloads everything after each test.
    public abstract class SceneTest : IDisposable
    {
        /// <summary>
        /// Relative, so it names the same file that BaseUnityPlugin builds from the current folder.
        /// </summary>
        protected static readonly string ConfigPath = Path.Combine("BepInEx", "config", "zennolor.PEAK_Zombies.cfg");
        private readonly TextWriter console = Console.Out;
        private readonly StringWriter log = new StringWriter();
        protected GameObject host;
        protected ZombiesAnywhereMod mod;
        protected ZombieManager manager;
        protected MushroomZombie prefab;
        protected MushroomZombieSpawner spawner;

        protected SceneTest()
        {
            // Each test starts from the defaults, which the plug-in's first Bind writes back.
            if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
            // Redirected before the plug-in loads, since its log goes to Console and Log reads all
            // of it.
            Console.SetOut(log);
            // A fixed seed repeats spawn offsets, grow times and random culling.
            UnityEngine.Random.InitState(7);
            // Not -1: on that ascent spawners destroy themselves at Start.
            Ascents.currentAscent = 0;
            PhotonNetwork.IsConnected = PhotonNetwork.InRoom = PhotonNetwork.IsMasterClient = true;
        }

        protected string Log => log.ToString();

        // A ZombieManager, a spawner holding an NPC zombie prefab (started on the first frame) and two characters.
        protected void BuildScene()
        {
            manager = new GameObject("ZombieManager").AddComponent<ZombieManager>();
            prefab = new GameObject("MushroomZombie").AddComponent<MushroomZombie>();
            prefab.isNPCZombie = true;
            spawner = NewSpawner(false);
            new GameObject("Player 1").AddComponent<Character>().transform.position = new Vector3(10, 0, 0);
            new GameObject("Player 2").AddComponent<Character>().transform.position = new Vector3(-4, 0, 6);
            // One 0.02 s frame runs the spawner's Start, putting it in manager.spawners.
            Time.Play(0.02f);
        }

        protected MushroomZombieSpawner NewSpawner(bool cullRandomly)
        {
            MushroomZombieSpawner newSpawner = new GameObject("Spawner").AddComponent<MushroomZombieSpawner>();
            newSpawner.mushroomZombiePrefab = prefab;
            newSpawner.cullRandomly = cullRandomly;
            return newSpawner;
        }

        // As BepInEx's chainloader loads it; `settings`, when given, is the config file as a user has edited it.
        protected void LoadPlugin(string settings = null)
        {
            if (settings != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
                File.WriteAllText(ConfigPath, settings);
            }
            host = new GameObject("BepInEx_Manager");
            mod = host.AddComponent<ZombiesAnywhereMod>();
        }

        // A setting changed while the game runs.
        protected ConfigEntry<T> Setting<T>(string field) =>
            (ConfigEntry<T>)typeof(ZombiesAnywhereMod).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mod);

        public void Dispose()
        {
            // Scene objects and coroutines are static and would carry into the next test;
            // OnDestroy also empties Character.AllCharacters.
            foreach (Transform transform in Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
                Object.Destroy(transform.gameObject);
            Console.SetOut(console);
        }
    }
}
