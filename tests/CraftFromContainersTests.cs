/*
 * Exercises the plug-in through the game's own calls. The tests check whether crafting and
 * building see ingredients kept in nearby chests, how payment splits between the bag and the
 * chests, which chests are left out by range, destruction, wards or the switch, and what a
 * requirement row shows. xUnit builds a new instance for each test, so the player and both items
 * are fresh each time.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TelraBex.Tests;

public class CraftFromContainersTests : GameTest
{
    private readonly ItemDrop _wood;
    private readonly ItemDrop _iron;
    private readonly Player _player;

    public CraftFromContainersTests()
    {
        _wood = Item("Wood");
        _iron = Item("Iron");
        _player = Spawn<Player>("Player");
    }

    private Recipe Needs(params Piece.Requirement[] requirements) => new() { name = "Recipe_Test", m_resources = requirements };

    /// <summary>
    /// Both fields get the same number, so GetAmount gives it at quality 1 and, as (2 - 1) *
    /// amount, again at quality 2.
    /// </summary>
    private Piece.Requirement Wood(int amount) => new() { m_resItem = _wood, m_amount = amount, m_amountPerLevel = amount };

    [Fact]
    public void CraftingCountsTheChestsAndTakesFromTheBagThenTheNearestChest()
    {
        Put(_player.GetInventory(), _wood, 4);
        Container far = Chest(20f, _wood, 5);
        Container near = Chest(10f, _wood, 7);
        ZNetView view = near.gameObject.AddComponent<ZNetView>();
        Recipe recipe = Needs(Wood(10));

        // The bag's 4 and the nearer chest's 7 already make 11 of the 10 needed.
        Assert.True(_player.HaveRequirementItems(recipe, false, 1, 1));
        _player.ConsumeResources(recipe.m_resources, 1, -1, 1);

        // Payment takes the bag's 4 first and then the other 6 from the nearer chest, leaving 7 -
        // 6 = 1 there and the farther chest's 5 untouched; the nearer chest's view is expected to
        // have claimed ownership.
        Assert.Equal(0, Count(_player.GetInventory(), _wood));
        Assert.Equal(1, Count(near.GetInventory(), _wood));
        Assert.Equal(5, Count(far.GetInventory(), _wood));
        Assert.True(view.m_owner);
    }

    [Fact]
    public void ChestsOutOfRangeDestroyedOrInAForbiddenWardDoNotCount()
    {
        Put(_player.GetInventory(), _wood, 4);
        Recipe recipe = Needs(Wood(10));
        // The chest at 40 m and the destroyed one at 10 m are both expected to add nothing,
        // leaving only the bag's 4 of the 10.
        Chest(40f, _wood, 7);
        Object.Destroy(Chest(10f, _wood, 7).gameObject);
        Assert.False(_player.HaveRequirementItems(recipe, false, 1, 1));

        Chest(15f, _wood, 7);
        // A ward on the chest's own spot, with the default radius of 10 and no permission for the
        // player, keeps that chest out until ward checks are switched off.
        Spawn<PrivateArea>("guard_stone", 15f);
        Assert.False(_player.HaveRequirementItems(recipe, false, 1, 1));
        Plugin.CraftFromContainersRespectWards.Value = false;
        Assert.True(_player.HaveRequirementItems(recipe, false, 1, 1));
    }

    [Fact]
    public void WithTheSwitchOffOnlyTheBagCounts()
    {
        Plugin.CraftFromContainersEnabled.Value = false;
        Put(_player.GetInventory(), _wood, 4);
        Container chest = Chest(10f, _wood, 7);
        Recipe recipe = Needs(Wood(10));

        // With the switch off only the bag's 4 count, and paying leaves the chest's 7 alone.
        Assert.False(_player.HaveRequirementItems(recipe, false, 1, 1));
        _player.ConsumeResources(recipe.m_resources, 1, -1, 1);
        Assert.Equal(7, Count(chest.GetInventory(), _wood));
    }

    [Fact]
    public void UpgradersCountOnlyUpgradeRequirementsAndOneMetIngredientCanBeEnough()
    {
        Put(_player.GetInventory(), _iron, 5);
        Chest(10f, _wood, 2);
        Recipe recipe = Needs(Wood(10), new Piece.Requirement { m_resItem = _iron, m_amountPerLevel = 5, m_upgraderResource = true });

        // At quality 2 Wood(10) asks (2 - 1) * 10 = 10 wood against the chest's 2, so the recipe
        // fails; the iron row asks 5, and the bag has 5.
        Assert.False(_player.HaveRequirementItems(recipe, false, 2, 1));
        _player.m_currentStation = Spawn<CraftingStation>("forge_ext", 5f);
        _player.m_currentStation.m_upgrader = true;
        // At an upgrade station only the row marked m_upgraderResource is expected to count, and
        // its 5 iron are met.
        Assert.True(_player.HaveRequirementItems(recipe, false, 2, 1));

        _player.m_currentStation = null;
        Recipe either = Needs(Wood(10), Wood(2));
        either.m_requireOnlyOneIngredient = true;
        // With m_requireOnlyOneIngredient set, the met Wood(2) row is enough even though Wood(10)
        // is not; once that row is gone, the recipe fails.
        Assert.True(_player.HaveRequirementItems(either, false, 1, 1));
        either.m_resources = new[] { Wood(10) };
        Assert.False(_player.HaveRequirementItems(either, false, 1, 1));
    }

    [Fact]
    public void TheFirstRequiredItemComesFromTheBagWhenItCoversElseFromTheNearestChest()
    {
        ItemDrop.ItemData inBag = Put(_player.GetInventory(), _wood, 4);
        Container far = Chest(20f, _wood, 5);
        Container near = Chest(10f, _wood, 3);
        Recipe recipe = Needs(Wood(10));

        // The bag's 4 and the chests' 3 and 5 make 12: the bag can't cover 10, so that item comes
        // from the nearer chest with amount 10; the bag covers 4 and gives its own stack; 13
        // exceeds all 12 and gives null.
        Assert.Same(near.GetInventory().GetItem(_wood.m_itemData.m_shared.m_name, 1, false),
            _player.GetFirstRequiredItem(_player.GetInventory(), recipe, 1, out int amount, out _, 1));
        Assert.Equal(10, amount);
        Assert.Same(inBag, _player.GetFirstRequiredItem(_player.GetInventory(), Needs(Wood(4)), 1, out amount, out _, 1));
        Assert.Null(_player.GetFirstRequiredItem(_player.GetInventory(), Needs(Wood(13)), 1, out _, out _, 1));
    }

    [Fact]
    public void BuildingNeedsTheStationAndTheDlcThenFreeOrTheBagAndChestsTogether()
    {
        Put(_player.GetInventory(), _wood, 4);
        Chest(10f, _wood, 7);
        Piece piece = Spawn<Piece>("piece_workbench_thing");
        piece.m_resources = new[] { Wood(10) };
        // The station at 100 m lies beyond its default 20 m build range, so the first check fails
        // until NoWorkbench is set.
        piece.m_craftingStation = Spawn<CraftingStation>("piece_workbench", 100f);
        piece.m_craftingStation.m_name = "$piece_workbench";

        Assert.False(_player.HaveRequirements(piece, Player.RequirementMode.CanBuild));
        ZoneSystem.instance.m_globalKeys.Add(GlobalKeys.NoWorkbench);
        Assert.True(_player.HaveRequirements(piece, Player.RequirementMode.CanBuild));
        Assert.False(_player.HaveRequirements(piece, Player.RequirementMode.IsKnown));
        // 12 is more than the 4 + 7 = 11 on hand, so only the free-build key lets it through, and
        // a DLC that isn't installed blocks even then.
        piece.m_resources = new[] { Wood(12) };
        Assert.False(_player.HaveRequirements(piece, Player.RequirementMode.CanBuild));
        ZoneSystem.instance.m_globalKeys.Add(piece.FreeBuildKey());
        Assert.True(_player.HaveRequirements(piece, Player.RequirementMode.CanBuild));
        piece.m_dlc = "beta";
        Assert.False(_player.HaveRequirements(piece, Player.RequirementMode.CanBuild));
        DLCMan.instance.m_installed.Add("beta");
        Assert.True(_player.HaveRequirements(piece, Player.RequirementMode.CanBuild));
    }

    [Fact]
    public void TheRequirementRowShowsTheChestsShareInGreenAndAShortfallInRed()
    {
        Transform row = Spawn<UITooltip>("res_row").transform;
        Spawn<Image>("res_icon").transform.SetParent(row);
        Spawn<TMP_Text>("res_name").transform.SetParent(row);
        TMP_Text amount = Spawn<TMP_Text>("res_amount");
        amount.transform.SetParent(row);
        string Show(int required, bool craft = true)
        {
            // SetupRequirement is expected to return true exactly when something is required.
            Assert.Equal(required > 0, InventoryGui.SetupRequirement(row, Wood(required), _player, craft, 1, 1));
            return amount.text;
        }
        Put(_player.GetInventory(), _wood, 4);
        // With the bag alone, 4 of the 4 held shows white and 5 shows red.
        Assert.Equal("<color=#FFFFFF>4</color>", Show(4));
        Assert.Equal("<color=#FF0000>5</color>", Show(5));

        Chest(10f, _wood, 7);
        // Once the chest adds 7, the 11 on hand follows in green: 10 is covered, 12 is not.
        Assert.Equal("<color=#FFFFFF>10</color> <color=#52DD6B>(11)</color>", Show(10));
        Assert.Equal("<color=#FF0000>12</color> <color=#52DD6B>(11)</color>", Show(12));
        ZoneSystem.instance.m_globalKeys.Add(GlobalKeys.NoCraftCost);
        // NoCraftCost turns a crafting shortfall white but leaves a non-crafting row red.
        Assert.Equal("<color=#FFFFFF>12</color> <color=#52DD6B>(11)</color>", Show(12));
        Assert.Equal("<color=#FF0000>12</color> <color=#52DD6B>(11)</color>", Show(12, craft: false));

        // A zero amount hides the row by deactivating each child, the amount's included.
        Show(0);
        Assert.False(amount.gameObject.activeSelf);
    }
}
