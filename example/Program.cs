// The host's part, and no more: the game's scene, BepInEx loading the plug-in, a Photon room, and game time played
// through the stand-ins in stubs/. Settings come from BepInEx/config/zennolor.PEAK_Zombies.cfg in the current folder.
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zombies_Anywhere;

new GameObject("ZombieManager").AddComponent<ZombieManager>();
MushroomZombie prefab = new GameObject("MushroomZombie").AddComponent<MushroomZombie>();
prefab.isNPCZombie = true;
// Its Start runs on the first played frame and registers it with ZombieManager, whose Awake has
// already set Instance.
new GameObject("MushroomZombieSpawner").AddComponent<MushroomZombieSpawner>().mushroomZombiePrefab = prefab;
new GameObject("Player 1").AddComponent<Character>().transform.position = new Vector3(0, 0, 0);
new GameObject("Player 2").AddComponent<Character>().transform.position = new Vector3(20, 0, 10);

// BepInEx's chainloader: a GameObject gets the plug-in's component, and Unity calls its Awake.
GameObject plugin = new GameObject("BepInEx_Manager");
// Loaded before LoadScene, since sceneLoaded reaches only the handlers attached by then.
plugin.AddComponent<ZombiesAnywhereMod>();

SceneManager.LoadScene("Level_1");
PhotonNetwork.IsConnected = PhotonNetwork.InRoom = PhotonNetwork.IsMasterClient = true;
// With the default settings: the initial spawn after 15 s, then an auto-spawn every 10 s.
Time.Play(40f);

foreach (MushroomZombie zombie in ZombieManager.Instance.zombies)
    System.Console.WriteLine($"{zombie.gameObject.name} at {zombie.transform.position}");
System.Console.WriteLine($"{ZombieManager.Instance.zombies.Count} zombies");
Object.Destroy(plugin);
