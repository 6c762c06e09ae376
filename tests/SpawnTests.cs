/*
 * Tests of the plug-in's spawn calls against a stub scene whose ZombieManager allows ten zombies
 * and holds one spawner with an NPC zombie prefab. A spawn clones the prefab, registers the clone
 * with the manager and applies the configured lifetime, mushroom and stat settings. It returns
 * null when zombies are disabled, off the master client or with no prefab found, and spawns stop
 * at the active limit. Group spawns drop each zombie onto the stub's ground at y = 0.
 */
using System.Collections.Generic;
using System.Reflection;
using Photon.Pun;
using UnityEngine;
using Xunit;
using Zombies_Anywhere;
using Object = UnityEngine.Object;

namespace PeakZombies.Tests
{
    public class SpawnTests : SceneTest
    {
        /// <summary>
        /// Reads a private field of the zombie by reflection, for growth state that has no public
        /// member.
        /// </summary>
        private static object Private(MushroomZombie zombie, string field) =>
            typeof(MushroomZombie).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(zombie);

        [Fact]
        public void SpawnsTheSpawnersPrefabAtThePointRegisteredAndTuned()
        {
            BuildScene();
            // Set before loading so the test can see that a stat left at its default keeps the
            // prefab's value.
            prefab.reachForce = 7f;
            LoadPlugin();
            MushroomZombie zombie = ZombiesAnywhereMod.SpawnZombieAt(new Vector3(3, 0, 4));
            Assert.Equal("MushroomZombie(Clone)", zombie.gameObject.name);
            Assert.Equal(new Vector3(3, 0, 4), zombie.transform.position);
            // Assert.Equal uses Equals, which compares components exactly, unlike the dot-product
            // ==.
            Assert.Equal(Quaternion.identity, zombie.transform.rotation);
            Assert.Same(zombie, Assert.Single(manager.zombies));
            Assert.Equal(3.1536e9f, zombie.lifetime);
            Assert.Equal(7f, zombie.reachForce);
            Assert.Equal(30f, zombie.distanceBeforeWakeup);
            Assert.Equal(100f, zombie.attackHeightDelta);
            Assert.Equal(new Vector2(10, 20), zombie.zombieGruntWaitTimeMinMax);
            // Growth stays as the prefab's Awake left it: growing, with every mushroom at scale 0.
            Assert.True((bool)Private(zombie, "mushroomsGrowing"));
            Assert.All(zombie.mushroomVisuals, m => Assert.Equal(Vector3.zero, m.transform.localScale));
        }

        [Fact]
        public void RefusesWhenDisabledOrNotMaster()
        {
            BuildScene();
            LoadPlugin("[General]\nDisableZombies = true\n");
            Assert.Null(ZombiesAnywhereMod.SpawnZombieAt(Vector3.zero));
            Assert.Contains("Attempted to spawn zombie while global zombies are disabled.", Log);

            Object.Destroy(host);
            LoadPlugin("[General]\nDisableZombies = false\n");
            PhotonNetwork.IsMasterClient = false;
            Assert.Null(ZombiesAnywhereMod.SpawnZombieAt(Vector3.zero));
            Assert.Contains("Only master client can spawn zombies!", Log);
            Assert.Empty(manager.zombies);
        }

        [Fact]
        public void TakesThePrefabFromTheManagersSpawnersElseTheScenesElseRefuses()
        {
            BuildScene();
            LoadPlugin();
            MushroomZombieSpawner registered = NewSpawner(false);
            registered.mushroomZombiePrefab = new GameObject("OtherZombie").AddComponent<MushroomZombie>();
            // The manager's registered spawners come first, so this prefab wins over the scene's
            // original spawner.
            manager.spawners[0] = registered;
            Assert.Equal("OtherZombie(Clone)", ZombiesAnywhereMod.SpawnZombieAt(Vector3.zero).gameObject.name);

            manager.spawners.Clear();
            // With the manager's list empty, the scene's spawners are searched; the stub lists
            // them in creation order, so the BuildScene spawner comes first.
            Assert.Equal("MushroomZombie(Clone)", ZombiesAnywhereMod.SpawnZombieAt(Vector3.zero).gameObject.name);

            Object.Destroy(spawner.gameObject);
            Object.Destroy(registered.gameObject);
            // Destroyed objects drop out of the stub scene, so no prefab remains.
            Assert.Null(ZombiesAnywhereMod.SpawnZombieAt(Vector3.zero));
            Assert.Contains("Could not find MushroomZombie prefab! Make sure spawners exist in the scene.", Log);
        }

        [Theory]
        [InlineData("BypassMaxZombieLimit = true\nCustomMaxZombies = 1", 3)]
        [InlineData("BypassMaxZombieLimit = false\nCustomMaxZombies = 1", 1)]
        [InlineData("BypassMaxZombieLimit = false\nCustomMaxZombies = -1", 2)]
        public void TheMaxLimitIsBypassedElseCustomElseTheGames(string limits, int spawned)
        {
            BuildScene();
            manager.maxActiveZombies = 2;
            LoadPlugin("[Zombie Limits]\n" + limits + "\n");
            // The game's limit is 2: bypassing lets all three through, a custom limit of 1 stops
            // after one, and -1 falls back to the game's 2.
            for (int i = 0; i < 3; i++)
                ZombiesAnywhereMod.SpawnZombieAt(Vector3.zero);
            Assert.Equal(spawned, manager.zombies.Count);
            // The limit message, naming the limit in effect, appears only when a spawn was
            // stopped.
            Assert.Equal(spawned < 3, Log.Contains($"Max active zombies reached ({spawned})."));
        }

        [Theory]
        [InlineData("RemoveZombieLifetime = false\nZombieLifetimeOverride = 45", 45f)]
        [InlineData("RemoveZombieLifetime = false", 120f)]
        public void TheLifetimeIsOverriddenOrKept(string behavior, float lifetime)
        {
            BuildScene();
            LoadPlugin("[Zombie Behavior]\n" + behavior + "\n");
            Assert.Equal(lifetime, ZombiesAnywhereMod.SpawnZombieAt(Vector3.zero).lifetime);
        }

        [Fact]
        public void MushroomsAreHiddenOrShownFullGrownWithGrowthStopped()
        {
            BuildScene();
            LoadPlugin("[Zombie Behavior]\nHideMushroomVisuals = true\n");
            MushroomZombie hidden = ZombiesAnywhereMod.SpawnZombieAt(Vector3.zero);
            Assert.All(hidden.mushroomVisuals, m => Assert.False(m.activeSelf));

            Object.Destroy(host);
            LoadPlugin("[Zombie Behavior]\nEnableMushroomGrowth = false\n");
            MushroomZombie grown = ZombiesAnywhereMod.SpawnZombieAt(Vector3.zero);
            // With growth off, each mushroom is shown at full size, growth stops and every grow
            // time is zeroed.
            Assert.All(grown.mushroomVisuals, m => Assert.True(m.activeSelf && m.transform.localScale == Vector3.one));
            Assert.False((bool)Private(grown, "mushroomsGrowing"));
            Assert.All((List<float>)Private(grown, "mushroomGrowTimes"), t => Assert.Equal(0f, t));
        }

        [Fact]
        public void AStatSetOverridesAMinusOneKeepsThePrefabsAndGruntWaitIsPutInOrder()
        {
            BuildScene();
            prefab.biteInitialInjury = 0.3f;
            LoadPlugin("[Zombie Stats]\nReachForce = 9\nMushroomGrowTimeMax = 6\nZombieGruntWaitMin = 25\nZombieGruntWaitMax = 5\n");
            MushroomZombie zombie = ZombiesAnywhereMod.SpawnZombieAt(Vector3.zero);
            Assert.Equal(9f, zombie.reachForce);
            // biteInitialInjury is not in the file, so the prefab's 0.3 is kept.
            Assert.Equal(0.3f, zombie.biteInitialInjury);
            // Only the maximum is set, so the prefab's minimum of 2 stays: (2, 6).
            Assert.Equal(new Vector2(2, 6), zombie.minMaxMushroomGrowTime);
            // The minimum of 25 and maximum of 5 are swapped into order: (5, 25).
            Assert.Equal(new Vector2(5, 25), zombie.zombieGruntWaitTimeMinMax);
        }

        [Fact]
        public void NearACharacterIsFiveUnitsAlongWhereTheHeadLooksAndNoCharacterIsAnError()
        {
            BuildScene();
            LoadPlugin();
            Character character = Character.AllCharacters[0];
            // Character's Awake made the head its own transform, so this sets where the character
            // faces.
            character.refs.head.forward = new Vector3(1, 0, 0);
            MushroomZombie zombie = ZombiesAnywhereMod.SpawnZombieNearCharacter(character);
            Assert.Equal(character.Center + new Vector3(5, 0, 0), zombie.transform.position);

            Assert.Null(ZombiesAnywhereMod.SpawnZombieNearCharacter(null));
            // The stub logger pads the level to seven characters and names the plug-in.
            Assert.Contains("[Error  :PEAK Zombies] Character is null!", Log);
        }

        [Fact]
        public void AGroupLandsOnTheGroundWithinTheRadius()
        {
            BuildScene();
            LoadPlugin();
            // The centre is 3 above the ground; with Random seeded to 7 in SceneTest, the points
            // are repeatable.
            List<MushroomZombie> zombies = ZombiesAnywhereMod.SpawnZombiesAround(new Vector3(100, 3, -50), 8f, 4);
            Assert.Equal(4, zombies.Count);
            Assert.All(zombies, z => Assert.Equal(0f, z.transform.position.y));
            // Every zombie is on y = 0, so this is the horizontal distance from the centre.
            Assert.All(zombies, z => Assert.InRange((z.transform.position - new Vector3(100, 0, -50)).magnitude, 0f, 8f));
        }

        [Fact]
        public void AGroupWithoutGroundKeepsItsPointAndStopsAtTheMaxLimit()
        {
            BuildScene();
            manager.maxActiveZombies = 2;
            LoadPlugin("[Zombie Limits]\nBypassMaxZombieLimit = false\n");
            // Radius 0 puts every point at the centre; the test expects no ground hit from 500 up,
            // so each zombie keeps the point.
            List<MushroomZombie> zombies = ZombiesAnywhereMod.SpawnZombiesAround(new Vector3(0, 500, 0), 0f, 5);
            Assert.Equal(2, zombies.Count);
            Assert.All(zombies, z => Assert.Equal(new Vector3(0, 500, 0), z.transform.position));
            // The limit cuts the group short, and the log gives the number spawned against the
            // number requested.
            Assert.Contains("Max active zombies reached (2). Only spawned 2 out of 5 requested.", Log);
        }
    }
}
