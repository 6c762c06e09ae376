/*
 * Tests of the plug-in's timed auto-spawn played through stub game time: two zombies per cycle by
 * default, one loop however often it is started, and none on a client, while disabled, or with no
 * character left.
 */
using Photon.Pun;
using UnityEngine;
using Xunit;
using Zombies_Anywhere;
using Object = UnityEngine.Object;

namespace PeakZombies.Tests
{
    public class AutoSpawnTests : SceneTest
    {
        [Fact]
        public void EveryIntervalTheMasterSpawnsOneLoopOnlyUntilStopped()
        {
            BuildScene();
            LoadPlugin();
            ZombiesAnywhereMod.StartAutoSpawning(5f, 10f);
            // A second start must replace the first: with two loops running, 5.5 s would already
            // give four zombies, not two.
            ZombiesAnywhereMod.StartAutoSpawning(5f, 10f);
            Time.Play(5.5f);
            Assert.Equal(2, manager.zombies.Count);
            Assert.Contains("Auto-spawned 2 zombie(s). Total active zombies: 2", Log);
            Time.Play(5f);
            Assert.Equal(4, manager.zombies.Count);

            mod.StopAutoSpawning();
            Time.Play(20f);
            Assert.Equal(4, manager.zombies.Count);
        }

        [Fact]
        public void NothingSpawnsOnAClientWhileDisabledOrWithoutCharacters()
        {
            BuildScene();
            LoadPlugin();
            ZombiesAnywhereMod.StartAutoSpawning(5f, 10f);
            PhotonNetwork.IsMasterClient = false;
            Time.Play(6f);
            PhotonNetwork.IsMasterClient = true;
            Setting<bool>("disableZombies").Value = true;
            Time.Play(5f);
            Assert.DoesNotContain("Auto-spawned", Log);

            Setting<bool>("disableZombies").Value = false;
            foreach (Character character in Character.AllCharacters.ToArray())
                Object.Destroy(character.gameObject);
            // Spawns fall due at 5 s, 10 s and 15 s. Only the third comes with the master role and
            // the setting back on, and it finds no characters.
            Time.Play(5f);
            Assert.Contains("No valid spawn center found, skipping auto-spawn", Log);
            Assert.Empty(manager.zombies);
        }
    }
}
