/*
 * Covers the world tweaks: the wisplight ball's force-field ranges, fires that never run out,
 * Ashlands spawn-chance scaling with one config entry per spawner, and recipe amounts set when the
 * object database wakes. Objects that hold lists are built through Wake so their Awake patches see
 * the lists already filled in, and most scenarios repeat their trigger to show that values are
 * changed once and not compounded.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace TelraBex.Tests;

public class WorldTweaksTests : GameTest
{
    /// <summary>
    /// Goes through Spawn so Dispose destroys the child along with the other objects.
    /// </summary>
    private T Child<T>(GameObject parent, string name) where T : Component, new()
    {
        T child = Spawn<T>(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    [Fact]
    public void TheWisplightBallSpawnedByAnUpdateGetsItsRangesMultipliedOnce()
    {
        GameObject ball = Spawn<Demister>("demister_ball").gameObject;
        ParticleSystemForceField field = Child<ParticleSystemForceField>(ball, "effects");
        field.startRange = 6f;
        field.endRange = 8f;
        var wisplight = new SE_Demister { m_ballPrefab = ball };
        // Both passes expect 18 and 24, which is 6 and 8 times the default 3; a second update must
        // not turn them into 54 and 72.
        for (int update = 0; update < 2; update++)
        {
            wisplight.UpdateStatusEffect(0.02f);
            ParticleSystemForceField spawned = wisplight.m_ballInstance.GetComponentInChildren<ParticleSystemForceField>();
            Assert.Equal((18f, 24f), (spawned.startRange, spawned.endRange));
        }

        // This ball has a force field but no Demister, so the patch logs a warning with a dump of
        // each object and its components and leaves the range at 6.
        var bare = new GameObject("bare_ball");
        Child<ParticleSystemForceField>(bare, "effects").startRange = 6f;
        var plain = new SE_Demister { m_ballPrefab = bare };
        string log = Capture(() => plain.UpdateStatusEffect(0.02f));
        Assert.Contains("[Wisplight] demister ball spawned without a Demister/ForceField", log);
        Assert.Contains("Hierarchy dump: \n- bare_ball [Transform]\n  - effects [Transform, ParticleSystemForceField]", log);
        Assert.Equal(6f, plain.m_ballInstance.GetComponentInChildren<ParticleSystemForceField>().startRange);
    }

    [Fact]
    public void FiresWokenWithTheOptionOnNeverRunOut()
    {
        // Spawn wakes the fire at once; the torch woken with the switch on gets infinite fuel, and
        // the fire pit woken after the switch is turned off does not.
        Assert.True(Spawn<Fireplace>("piece_groundtorch").m_infiniteFuel);
        Plugin.InfiniteFuelEnabled.Value = false;
        Assert.False(Spawn<Fireplace>("fire_pit").m_infiniteFuel);
    }

    /// <summary>
    /// A null name gives a spawner with no prefab, which is the case that produces the Unknown
    /// entry.
    /// </summary>
    private static SpawnSystem.SpawnData Spawner(string prefab, float chance, Heightmap.Biome biome = Heightmap.Biome.AshLands) =>
        new() { m_prefab = prefab == null ? null : new GameObject(prefab), m_biome = biome, m_spawnChance = chance };

    private SpawnSystem WakeSpawnSystem(params SpawnSystem.SpawnData[] spawners)
    {
        SpawnSystemList list = Spawn<SpawnSystemList>("spawnlist");
        list.m_spawners.AddRange(spawners);
        // The list is added before the system wakes, as it would be in a prefab.
        return Wake<SpawnSystem>(system => system.m_spawnLists.Add(list));
    }

    [Fact]
    public void EachAshlandsSpawnerGetsItsOwnEntryAndIsScaledOnce()
    {
        SpawnSystem.SpawnData charred = Spawner("Charred-Melee", 20f), unnamed = Spawner(null, 40f), fish = Spawner("Fish4_cave", 50f),
            morgen = Spawner("Morgen_NonSleeping", 10f), asksvin = Spawner("Asksvin", 50f), greyling = Spawner("Greyling", 30f, Heightmap.Biome.Meadows);
        WakeSpawnSystem(charred, unnamed, fish, morgen, asksvin, greyling);
        // The charred spawner sits in two systems, yet its expected 5 is 20 × 0.25 taken once, not
        // 1.25.
        WakeSpawnSystem(charred);

        // The default 0.25, the Unknown name, Fish* and Morgen's own defaults, and the file's 4, capped at 100.
        Assert.Equal(new[] { 5f, 10f, 50f, 5f, 100f, 30f }, new[] { charred, unnamed, fish, morgen, asksvin, greyling }.Select(s => s.m_spawnChance));
        string file = File.ReadAllText(ConfigPath);
        // The description records the base chance before scaling, and the hyphen in the name
        // becomes an underscore in the key.
        Assert.Contains("## Spawn-chance multiplier for 'Charred-Melee' in Ashlands. Vanilla base chance was 20%.", file);
        foreach (string entry in new[] { "Charred_Melee = 0.25", "Unknown = 0.25", "Fish4_cave = 1", "Morgen_NonSleeping = 0.5", "Asksvin = 4" })
        {
            Assert.Contains("\nSpawnChanceMultiplier_" + entry + "\n", file);
        }
        // Spawners outside Ashlands get no config entry.
        Assert.DoesNotContain("Greyling", file);

        // With the switch off, a newly woken system leaves its 20 unchanged.
        Plugin.AshlandsSpawnReductionEnabled.Value = false;
        SpawnSystem.SpawnData later = Spawner("Volture", 20f);
        WakeSpawnSystem(later);
        Assert.Equal(20f, later.m_spawnChance);
    }

    [Fact]
    public void TheObjectDatabaseWakesWithTheTablesAmounts()
    {
        Piece.Requirement Needs(ItemDrop item, int amount, int perLevel) => new() { m_resItem = item, m_amount = amount, m_amountPerLevel = perLevel };
        ItemDrop wood = Item("Wood");
        // The first requirement has no item and has to be passed over without error.
        var sword = new Recipe { name = "Recipe_SwordIron", m_resources = new[] { new Piece.Requirement { m_resItem = null }, Needs(Item("Iron"), 20, 10), Needs(wood, 2, 1) } };
        var cape = new Recipe { name = "Recipe_CapeLox", m_resources = new[] { Needs(Item("Silver"), 20, 5) } };
        var jerky = new Recipe { name = "Recipe_BoarJerky" };
        var club = new Recipe { name = "Recipe_Club", m_resources = new[] { Needs(wood, 6, 3) } };
        // The same recipe objects are woken twice, and the second pass expects the same values, so
        // the changed amounts are not changed again: iron goes from 20/10 to 5/3, silver from 20/5
        // to 1/5, the wood entries stay as they are, and the sword and jerky yield 1 and 4.
        for (int wake = 0; wake < 2; wake++)
        {
            Wake<ObjectDB>(db => db.m_recipes.AddRange(new[] { sword, cape, jerky, club }));
            Assert.Equal((5, 3), (sword.m_resources[1].m_amount, sword.m_resources[1].m_amountPerLevel));
            Assert.Equal((2, 1), (sword.m_resources[2].m_amount, sword.m_resources[2].m_amountPerLevel));
            Assert.Equal((1, 5), (cape.m_resources[0].m_amount, cape.m_resources[0].m_amountPerLevel));
            Assert.Equal((6, 3), (club.m_resources[0].m_amount, club.m_resources[0].m_amountPerLevel));
            Assert.Equal((1, 4), (sword.m_amount, jerky.m_amount));
        }
    }
}
