/*
 * Tests of loading the plug-in and of what a scene load starts. The first load writes every
 * setting with its default and description, and a later load reads edited values. After a scene
 * load, the master client spawns three initial zombies once it is connected and in a room, then
 * two each interval. Disabling zombies or auto-spawn stops all of it, and an interval of zero
 * keeps only the initial spawn.
 */
using System.IO;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace PeakZombies.Tests
{
    public class LoadAndSceneStartTests : SceneTest
    {
        [Fact]
        public void FirstLoadWritesTheDefaultsAndAnEditedValueIsUsedOnTheNextLoad()
        {
            BuildScene();
            LoadPlugin();
            string written = File.ReadAllText(ConfigPath);
            foreach (string section in new[] { "General", "Zombie Limits", "Zombie Behavior", "Zombie Stats" })
                Assert.Contains($"[{section}]", written);
            // The stub writes lines with the platform's newline, so carriage returns are dropped
            // before matching the description line directly above the key.
            Assert.Contains("## Number of zombies to spawn each auto-spawn cycle\nZombiesPerSpawn = 2", written.Replace("\r", ""));
            Assert.Contains("PEAK Zombies mod loaded!", Log);
            Assert.Contains("Game's max active zombies: 10", Log);

            // The first plug-in is destroyed so the next load is a new instance that reads the
            // edited file.
            Object.Destroy(host);
            File.WriteAllText(ConfigPath, written.Replace("ZombiesPerSpawn = 2", "ZombiesPerSpawn = 4"));
            LoadPlugin();
            Assert.Contains("Auto-spawn settings: 4 zombie(s) every 10 seconds", Log);
        }

        [Fact]
        public void AfterTheDelayAndTheRoomTheMasterSpawnsTheInitialZombiesThenAutoSpawns()
        {
            BuildScene();
            LoadPlugin();
            PhotonNetwork.IsConnected = PhotonNetwork.InRoom = false;
            SceneManager.LoadScene("Level_1");
            // This is well past the initial delay, yet nothing may spawn while out of a room; once
            // InRoom is set, the three initial zombies follow within 2 s.
            Time.Play(20f);
            PhotonNetwork.IsConnected = true;
            Time.Play(2f);
            Assert.Empty(manager.zombies);

            PhotonNetwork.InRoom = true;
            Time.Play(2f);
            Assert.Equal(3, manager.zombies.Count);
            Time.Play(10f);
            // Three initial zombies plus one cycle of two.
            Assert.Equal(5, manager.zombies.Count);
        }

        [Fact]
        public void NothingStartsWhenZombiesAreDisabledOrAutoSpawnIsOff()
        {
            BuildScene();
            LoadPlugin("[General]\nDisableZombies = true\n");
            SceneManager.LoadScene("Level_1");
            Assert.Contains("Global zombies disabled – skipping auto spawn setup.", Log);

            Object.Destroy(host);
            LoadPlugin("[General]\nAutoSpawnEnabled = false\n");
            SceneManager.LoadScene("Level_1");
            Time.Play(40f);
            Assert.Empty(manager.zombies);
        }

        [Fact]
        public void AnIntervalOfZeroSpawnsOnlyTheInitialZombiesAndAClientNone()
        {
            BuildScene();
            LoadPlugin("[General]\nAutoSpawnInterval = 0\n");
            SceneManager.LoadScene("Level_1");
            Time.Play(40f);
            Assert.Equal(3, manager.zombies.Count);
            // With a zero interval the initial zombies still come, but no loop starts.
            Assert.DoesNotContain("Auto-spawning started", Log);

            Object.Destroy(host);
            LoadPlugin("[General]\nAutoSpawnInterval = 10\n");
            PhotonNetwork.IsMasterClient = false;
            SceneManager.LoadScene("Level_2");
            Time.Play(40f);
            Assert.Contains("Auto-spawning started", Log);
            // A client starts the loop but never tries to spawn, so the master-only refusal is
            // never logged.
            Assert.DoesNotContain("Only master client can spawn zombies!", Log);
        }
    }
}
