/*
 * Tests how the plugin treats mushroom zombie spawners. Each test builds a scene, loads the plugin
 * (optionally with config text), sets the ascent, creates spawners and advances time. It then
 * checks whether each spawner survived and whether the manager registered it. The last test
 * repeats this after the plugin's host is destroyed.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zombies_Anywhere;
using Object = UnityEngine.Object;

namespace PeakZombies.Tests
{
    public class SpawnerPatchTests : SceneTest
    {
        [Fact]
        public void OnTenderfootAnAllowedSpawnerRegistersInsteadOfBeingDestroyed()
        {
            BuildScene();
            LoadPlugin();
            Ascents.currentAscent = -1;
            MushroomZombieSpawner tenderfoot = NewSpawner(false);
            Time.Play(0.1f);
            // Unity's overloaded equality makes a destroyed object compare equal to null.
            Assert.True(tenderfoot != null);
            Assert.Contains(tenderfoot, manager.spawners);
        }

        [Fact]
        public void OnTenderfootASpawnerThatCullsRandomlyIsCulledAboutTwoInThree()
        {
            BuildScene();
            LoadPlugin();
            Ascents.currentAscent = -1;
            MushroomZombieSpawner[] spawners = Enumerable.Range(0, 60).Select(_ => NewSpawner(true)).ToArray();
            Time.Play(0.1f);
            MushroomZombieSpawner[] kept = spawners.Where(s => s != null).ToArray();
            // Culling about two in three of 60 leaves roughly 20, and the range allows for
            // randomness.
            Assert.InRange(kept.Length, 10, 30);
            // The manager's first entry is skipped, and the survivors must match the rest in
            // order.
            Assert.Equal(kept, manager.spawners.Skip(1));
        }

        [Theory]
        [InlineData("DisableZombies = true", 2, false)]
        [InlineData("AllowTenderfootZombies = false", -1, false)]
        [InlineData("AllowTenderfootZombies = true", 2, true)]
        public void DisabledDestroysTheSpawnerElseTheGamesOwnStartRuns(string general, int ascent, bool registered)
        {
            BuildScene();
            LoadPlugin("[General]\n" + general + "\n");
            Ascents.currentAscent = ascent;
            MushroomZombieSpawner started = NewSpawner(false);
            Time.Play(0.1f);
            Assert.Equal(registered, started != null);
            Assert.Equal(registered, manager.spawners.Contains(started));
            // The log line is absent in all three cases, even when the spawner is registered at
            // ascent 2.
            Assert.DoesNotContain("Registered Tenderfoot zombie spawner", Log);
        }

        [Fact]
        public void AfterUnloadNothingSpawnsAndASpawnerGetsTheGamesOwnStart()
        {
            BuildScene();
            LoadPlugin();
            SceneManager.LoadScene("Level_1");
            ZombiesAnywhereMod.StartAutoSpawning(5f, 10f);
            // Destroying the host unloads the plugin; this stops auto-spawning and removes the
            // Start prefix.
            Object.Destroy(host);
            Assert.Contains("Auto-spawning stopped", Log);
            Assert.Null(Harmony.GetPatchInfo(typeof(MushroomZombieSpawner).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic))?.Prefixes.FirstOrDefault());

            Ascents.currentAscent = -1;
            MushroomZombieSpawner started = NewSpawner(false);
            SceneManager.LoadScene("Level_2");
            Time.Play(30f);
            Assert.True(started == null);
            Assert.Empty(manager.zombies);
            // No zombies after 30 seconds and no scene-load log show that no spawning or scene
            // handler is left.
            Assert.DoesNotContain("Scene loaded: Level_2", Log);
        }
    }
}
