/*
 * Checks what the single shared load left behind: its console message, each switch's default, the
 * order the first entries were registered for syncing, the text added to the config file, and the
 * exact set of game methods Harmony patched.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

namespace TelraBex.Tests;

public class PluginTests : GameTest
{
    [Fact]
    public void LoadBindsEveryEntryWithItsDefaultRegistersItAndPatchesTheGame()
    {
        // LoadOutput was captured once by the static constructor, so this reads the console text
        // of the load itself, not of this test.
        Assert.Contains("TelraBex 0.5.7 loaded", LoadOutput);
        Assert.Equal(3f, Plugin.WisplightRangeMultiplier.Value);
        Assert.True(Plugin.InfiniteFuelEnabled.Value);
        Assert.True(Plugin.AshlandsSpawnReductionEnabled.Value);
        Assert.Equal(0.25f, Plugin.AshlandsDefaultSpawnMultiplier.Value);
        Assert.True(Plugin.CraftFromContainersEnabled.Value);
        Assert.Equal(30f, Plugin.CraftFromContainersRange.Value);
        Assert.True(Plugin.CraftFromContainersRespectWards.Value);
        // Only the first seven registered entries are compared, in order, so entries registered
        // afterwards by other tests cannot break this check.
        Assert.Equal(
            new object[] { Plugin.WisplightRangeMultiplier, Plugin.InfiniteFuelEnabled, Plugin.AshlandsSpawnReductionEnabled, Plugin.AshlandsDefaultSpawnMultiplier, Plugin.CraftFromContainersEnabled, Plugin.CraftFromContainersRange, Plugin.CraftFromContainersRespectWards },
            Plugin.ConfigSync.Entries.Take(7));

        // The file keeps each new entry with its description, and the entry it already held.
        string file = File.ReadAllText(ConfigPath);
        Assert.Contains("[CraftFromContainers]\n\n## Let recipe crafting AND the building hammer", file);
        Assert.Contains("## Max distance in meters to a chest for its contents to count toward crafting.\nRange = 30\n", file);
        // The wisplight multiplier is written under the key MistRangeMultiplier with its default
        // of 3.
        Assert.Contains("MistRangeMultiplier = 3\n", file);
        // The Asksvin line seeded before the load is still there, so binding the new entries did
        // not drop what the file already held.
        Assert.Contains("SpawnChanceMultiplier_Asksvin = 4\n", file);

        // Names are sorted ordinally so the expected list is fixed; adding or dropping any of
        // these thirteen patches fails the test.
        Assert.Equal(
            new[] { "Container.Awake", "CookingStation.OnAddFuelSwitch", "Fireplace.Awake", "InventoryGui.SetupRequirement", "ObjectDB.Awake", "Player.ConsumeResources",
                "Player.GetFirstRequiredItem", "Player.HaveRequirementItems", "Player.HaveRequirements", "SE_Demister.UpdateStatusEffect", "Smelter.OnAddFuel", "Smelter.OnAddOre", "SpawnSystem.Awake" },
            Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType!.Name + "." + m.Name).OrderBy(n => n, System.StringComparer.Ordinal));
    }
}
