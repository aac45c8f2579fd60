/*
 * After each spawn system wakes, multiplies the spawn chance of every spawner whose biome mask
 * includes the Ashlands by a per-creature config value that is also registered for sync. The
 * static set makes each spawner object scale once, so repeated Awake calls or shared spawn lists
 * don't compound the multiplier.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace TelraBex;

[HarmonyPatch(typeof(SpawnSystem), nameof(SpawnSystem.Awake))]
internal static class AshlandsSpawnPatch
{
    private static readonly HashSet<SpawnSystem.SpawnData> _patched = new();
    private static readonly Regex _unsafeKeyChars = new(@"[^A-Za-z0-9_]");

    private static void Postfix(SpawnSystem __instance)
    {
        if (!Plugin.AshlandsSpawnReductionEnabled.Value)
        {
            return;
        }

        foreach (SpawnSystemList spawnList in __instance.m_spawnLists)
        {
            foreach (SpawnSystem.SpawnData spawner in spawnList.m_spawners)
            {
                if ((spawner.m_biome & Heightmap.Biome.AshLands) == 0 || !_patched.Add(spawner))
                {
                    continue;
                }

                string rawName = spawner.m_prefab != null ? spawner.m_prefab.name : spawner.m_name;
                // Characters other than letters, digits and underscore become underscores, e.g. "A
                // B(1)" gives "A_B_1_"; a null or empty name becomes "Unknown".
                string safeKey = _unsafeKeyChars.Replace(string.IsNullOrEmpty(rawName) ? "Unknown" : rawName, "_");

                ConfigEntry<float> multiplier = Plugin.ConfigFile.Bind(
                    "AshlandsSpawns",
                    "SpawnChanceMultiplier_" + safeKey,
                    DefaultMultiplierFor(rawName),
                    $"Spawn-chance multiplier for '{rawName}' in Ashlands. Vanilla base chance was {spawner.m_spawnChance}%. 1.0 = vanilla, 0.5 = half as often, 0 = never spawns.");
                Plugin.ConfigSync.AddConfigEntry(multiplier);

                // The result is clamped to 0–100, so a chance of 40 with multiplier 3 gives 100.
                spawner.m_spawnChance = Mathf.Clamp(spawner.m_spawnChance * multiplier.Value, 0f, 100f);
            }
        }
    }

    /// <summary>
    /// This only seeds the default. Bind returns any value already saved in the config.
    /// </summary>
    private static float DefaultMultiplierFor(string rawName)
    {
        if (rawName.StartsWith("Fish"))
        {
            return 1f;
        }

        if (rawName == "Morgen" || rawName == "Morgen_NonSleeping" || rawName == "FallenValkyrie")
        {
            return 0.5f;
        }

        return Plugin.AshlandsDefaultSpawnMultiplier.Value;
    }
}
