/*
 * Tests fetching ore and fuel from a nearby chest when a station is used with nothing in hand. The
 * constructor builds a fresh scene for each test: a smelter at x 100 that converts copper ore and
 * burns coal, and a chest 5 m away at x 105 holding three of each, well inside the 30 m default
 * range, while the player stands at x -50.
 */
using Xunit;

namespace TelraBex.Tests;

public class StationTests : GameTest
{
    private readonly ItemDrop _copper;
    private readonly ItemDrop _coal;
    private readonly Player _player;
    private readonly Smelter _smelter;
    private readonly Container _chest;

    public StationTests()
    {
        _copper = Item("CopperOre");
        _coal = Item("Coal");
        _player = Spawn<Player>("Player", -50f);
        _smelter = Spawn<Smelter>("smelter", 100f);
        _smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = _copper });
        _smelter.m_fuelItem = _coal;
        _chest = Chest(105f, _copper, 3);
        Put(_chest.GetInventory(), _coal, 3);
    }

    [Fact]
    public void UsingTheSmelterWithAnEmptyBagFetchesOneOreOrFuelFromANearbyChest()
    {
        // Empty bag, no item handed: one ore leaves the chest (3 to 2) and enters the smelter's
        // queue directly, and the bag stays empty.
        Assert.True(_smelter.OnAddOre(_player, null));
        Assert.Equal(2, Count(_chest.GetInventory(), _copper));
        Assert.Equal(1, _smelter.GetQueueSize());
        Assert.Equal(0, Count(_player.GetInventory(), _copper));

        // Fuel works the same way: the smelter holds 1 fuel and the chest's coal drops from 3 to
        // 2.
        Assert.True(_smelter.OnAddFuel(_player, null));
        Assert.Equal(1f, _smelter.GetFuel());
        Assert.Equal(2, Count(_chest.GetInventory(), _coal));
    }

    [Fact]
    public void NothingIsFetchedWhenTheBagHasSomeTheStationIsFullTheBagIsFullAnItemIsHandedOrTheSwitchIsOff()
    {
        Put(_player.GetInventory(), _copper, 1);
        // Both calls still succeed from the bag's copper or the handed coal, and both chest counts
        // stay at 3.
        Assert.True(_smelter.OnAddOre(_player, null));
        Assert.True(_smelter.OnAddFuel(_player, _coal.m_itemData.Clone()));
        Assert.Equal(3, Count(_chest.GetInventory(), _copper));
        Assert.Equal(3, Count(_chest.GetInventory(), _coal));

        // The calls above already put one ore and one fuel in, so caps of 1 make the station full
        // and both calls fail.
        _smelter.m_maxOre = 1;
        _smelter.m_maxFuel = 1;
        Assert.False(_smelter.OnAddOre(_player, null));
        Assert.False(_smelter.OnAddFuel(_player, null));
        _smelter.m_maxOre = _smelter.m_maxFuel = 10;

        // A one-slot bag holding a stone has no free slot, so nothing is fetched.
        _player.m_inventory = new Inventory(1);
        Put(_player.GetInventory(), Item("Stone"), 1);
        Assert.False(_smelter.OnAddOre(_player, null));
        Assert.False(_smelter.OnAddFuel(_player, null));

        // With the switch off and an empty 32-slot bag, both calls fail, and the unchanged counts
        // show that none of the refused calls took anything from the chest.
        Plugin.CraftFromContainersEnabled.Value = false;
        _player.m_inventory = new Inventory(32);
        Assert.False(_smelter.OnAddOre(_player, null));
        Assert.False(_smelter.OnAddFuel(_player, null));
        Assert.Equal(3, Count(_chest.GetInventory(), _copper));
        Assert.Equal(3, Count(_chest.GetInventory(), _coal));
    }

    [Fact]
    public void ACookingStationFetchesFuelOnlyWhenItHasAFuelItem()
    {
        CookingStation station = Spawn<CookingStation>("piece_cookingstation", 100f);
        // Without a fuel item the call fails; once coal is set, one coal moves from the chest into
        // the station.
        Assert.False(station.OnAddFuelSwitch(_player, null));
        station.m_fuelItem = _coal;
        Assert.True(station.OnAddFuelSwitch(_player, null));
        Assert.Equal(1f, station.GetFuel());
        Assert.Equal(2, Count(_chest.GetInventory(), _coal));
    }
}
