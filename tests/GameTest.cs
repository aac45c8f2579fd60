using System;
using System.Collections.Generic;
using System.IO;
using TelraBex;
using UnityEngine;
using Xunit;

// The plug-in patches once per process and keeps static state, so every test shares one load.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelraBex.Tests;

/// <summary>
/// Loads the plug-in once, as the loader does, in a new working directory whose config file
/// already holds one Ashlands entry; each test's objects are destroyed and the switches reset after it.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected const string ConfigPath = "BepInEx/config/com.belmelix.tweaksmod.cfg";
    protected static readonly string LoadOutput;
    private readonly List<GameObject> _spawned = new();

    static GameTest()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("telrabex").FullName);
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText(ConfigPath, "[AshlandsSpawns]\n\nSpawnChanceMultiplier_Asksvin = 4\n");
        LoadOutput = Capture(() => new GameObject("BepInEx_Manager").AddComponent<Plugin>());
    }

    protected static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    protected T Spawn<T>(string name, float x = 0f) where T : Component, new()
    {
        var gameObject = new GameObject(name);
        gameObject.transform.position = new Vector3(x, 0f, 0f);
        _spawned.Add(gameObject);
        return gameObject.AddComponent<T>();
    }

    /// <summary>Adds a T that wakes only after setup has filled it in, as a prefab's does.</summary>
    protected T Wake<T>(Action<T> setup) where T : Component, new()
    {
        var gameObject = new GameObject(typeof(T).Name);
        gameObject.SetActive(false);
        _spawned.Add(gameObject);
        T component = gameObject.AddComponent<T>();
        setup(component);
        gameObject.SetActive(true);
        return component;
    }

    protected ItemDrop Item(string name)
    {
        ItemDrop drop = Spawn<ItemDrop>(name, 1000f);
        drop.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
        return drop;
    }

    protected static ItemDrop.ItemData Put(Inventory inventory, ItemDrop drop, int count)
    {
        ItemDrop.ItemData item = drop.m_itemData.Clone();
        item.m_stack = count;
        Assert.True(inventory.AddItem(item));
        return item;
    }

    protected static int Count(Inventory inventory, ItemDrop drop) => inventory.CountItems(drop.m_itemData.m_shared.m_name);

    protected Container Chest(float x, ItemDrop drop, int count)
    {
        Container chest = Spawn<Container>("piece_chest_wood", x);
        Put(chest.GetInventory(), drop, count);
        return chest;
    }

    public void Dispose()
    {
        _spawned.ForEach(UnityEngine.Object.Destroy);
        Plugin.InfiniteFuelEnabled.Value = true;
        Plugin.AshlandsSpawnReductionEnabled.Value = true;
        Plugin.CraftFromContainersEnabled.Value = true;
        Plugin.CraftFromContainersRespectWards.Value = true;
        ZoneSystem.instance.m_globalKeys.Clear();
        DLCMan.instance.m_installed.Clear();
    }
}
