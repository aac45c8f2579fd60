/*
 * Lets recipes and build pieces draw resources from containers near the player as well as from the
 * player's inventory. Containers enter a static registry when they wake. Each query asks the
 * registry for containers within range, drops destroyed ones, skips warded ones when configured,
 * and sorts the rest nearest first. Harmony prefixes replace the requirement checks, the
 * required-item lookup, resource consumption and the requirement display with versions that add
 * container counts. Each prefix runs the original method when the feature is off. A separate patch
 * makes fireplaces burn without fuel when that option is on.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TelraBex;

// Recipe resources can be paid out of nearby containers, on top of the
// player's own inventory.

internal static class ContainerRegistry
{
    /// <summary>
    /// This list grows on every container Awake. Entries are removed only inside GetNearby, so
    /// destroyed containers stay listed until the next query.
    /// </summary>
    private static readonly List<Container> _all = new();

    // Containers announce themselves on Awake; dead references are dropped lazily
    // the next time anyone asks for nearby containers.
    internal static void Register(Container container) => _all.Add(container);

    /// <summary>
    /// Scans every registered container on each call and returns a fresh list. Cost grows with the
    /// total registered count, not the nearby count.
    /// </summary>
    internal static List<Container> GetNearby(Vector3 origin, float range)
    {
        // Unity's == treats destroyed objects as null, so this drops containers whose objects were
        // destroyed.
        _all.RemoveAll(c => c == null);

        var nearby = new List<Container>();
        foreach (Container container in _all)
        {
            // Containers without an inventory are left out, so callers can call GetInventory() on
            // the results without a null check.
            if (container.GetInventory() == null)
            {
                continue;
            }

            Vector3 position = container.transform.position;
            if (Vector3.Distance(origin, position) > range)
            {
                continue;
            }

            // With ward respect on, a container inside a ward the player can't access is excluded.
            // The check uses zero radius and both flags false.
            if (Plugin.CraftFromContainersRespectWards.Value && !PrivateArea.CheckAccess(position, 0f, false, false))
            {
                continue;
            }

            nearby.Add(container);
        }

        // The order matters. ConsumeResourcesPatch drains containers in this order, and
        // GetFirstRequiredItemPatch returns the item from the first container that holds it.
        nearby.Sort((a, b) => Vector3.Distance(origin, a.transform.position).CompareTo(Vector3.Distance(origin, b.transform.position)));
        return nearby;
    }

    /// <summary>
    /// Claims the container's network object before items are removed. If the view is missing or
    /// invalid, nothing is claimed.
    /// </summary>
    internal static void EnsureOwnership(Container container)
    {
        if (container.IsOwner())
        {
            return;
        }

        ZNetView view = container.GetComponent<ZNetView>();
        if (view != null && view.IsValid())
        {
            view.ClaimOwnership();
        }
    }
}

[HarmonyPatch(typeof(Container), nameof(Container.Awake))]
internal static class ContainerAwakePatch
{
    private static void Postfix(Container __instance) => ContainerRegistry.Register(__instance);
}

[HarmonyPatch(typeof(Player), nameof(Player.HaveRequirementItems))]
internal static class HaveRequirementItemsPatch
{
    /// <summary>
    /// Returning false skips the game's method and makes __result its answer. Discovery checks run
    /// the original method, so container stock doesn't count toward discovering recipes.
    /// </summary>
    private static bool Prefix(Player __instance, Recipe piece, bool discover, int qualityLevel, int amount, ref bool __result)
    {
        if (!Plugin.CraftFromContainersEnabled.Value || discover)
        {
            return true;
        }

        CraftingStation? station = __instance.GetCurrentCraftingStation();
        // At an upgrader station only upgrader resources are checked; elsewhere only normal ones
        // are.
        bool upgrader = station != null && station.m_upgrader;
        List<Container> nearby = ContainerRegistry.GetNearby(__instance.transform.position, Plugin.CraftFromContainersRange.Value);

        foreach (Piece.Requirement requirement in piece.m_resources)
        {
            if (requirement.m_resItem == null || upgrader != requirement.m_upgraderResource)
            {
                continue;
            }

            // For example, 3 per craft at this quality with amount 2 needs 6.
            int needed = requirement.GetAmount(qualityLevel) * amount;
            ItemDrop.ItemData.SharedData shared = requirement.m_resItem.m_itemData.m_shared;

            // Counts each quality across the player and the containers and keeps the best.
            int best = 0;
            // Qualities are not pooled. With 4 at quality 1 and 3 at quality 2, best is 4, so a
            // need of 6 fails even though 7 exist.
            for (int quality = 1; quality <= shared.m_maxQuality; quality++)
            {
                int total = __instance.GetInventory().CountItems(shared.m_name, quality, true);
                foreach (Container container in nearby)
                {
                    total += container.GetInventory().CountItems(shared.m_name, quality, true);
                }
                if (total > best)
                {
                    best = total;
                }
            }

            // For one-ingredient recipes, the first satisfied requirement returns true. For normal
            // recipes, the first shortfall returns false.
            if (piece.m_requireOnlyOneIngredient)
            {
                if (best >= needed)
                {
                    __result = true;
                    return false;
                }
            }
            else if (best < needed)
            {
                __result = false;
                return false;
            }
        }

        // Reached only without an early answer. A normal recipe then has everything, while a
        // one-ingredient recipe had no satisfied option; the same holds if every requirement was
        // skipped.
        __result = !piece.m_requireOnlyOneIngredient;
        return false;
    }
}

[HarmonyPatch(typeof(Player), nameof(Player.GetFirstRequiredItem))]
internal static class GetFirstRequiredItemPatch
{
    /// <summary>
    /// The out parameters are zeroed first because C# requires them assigned on every return path,
    /// including the early fall-through.
    /// </summary>
    private static bool Prefix(Player __instance, Inventory inventory, Recipe recipe, int qualityLevel, out int amount, out int extraAmount, int craftMultiplier, ref ItemDrop.ItemData? __result)
    {
        amount = 0;
        extraAmount = 0;
        if (!Plugin.CraftFromContainersEnabled.Value)
        {
            return true;
        }

        CraftingStation? station = __instance.GetCurrentCraftingStation();
        bool upgrader = station != null && station.m_upgrader;
        List<Container> nearby = ContainerRegistry.GetNearby(__instance.transform.position, Plugin.CraftFromContainersRange.Value);

        foreach (Piece.Requirement requirement in recipe.m_resources)
        {
            if (requirement.m_resItem == null || upgrader != requirement.m_upgraderResource)
            {
                continue;
            }

            int needed = requirement.GetAmount(qualityLevel) * craftMultiplier;
            ItemDrop.ItemData.SharedData shared = requirement.m_resItem.m_itemData.m_shared;

            for (int quality = 0; quality <= shared.m_maxQuality; quality++)
            {
                // At each quality, the passed inventory is tried alone first. Containers are added
                // only when it falls short.
                if (inventory.CountItems(shared.m_name, quality, true) >= needed)
                {
                    amount = needed;
                    extraAmount = requirement.m_extraAmountOnlyOneIngredient;
                    __result = inventory.GetItem(shared.m_name, quality, false);
                    return false;
                }

                int total = inventory.CountItems(shared.m_name, quality, true);
                Inventory? sourceInventory = null;
                foreach (Container container in nearby)
                {
                    int count = container.GetInventory().CountItems(shared.m_name, quality, true);
                    // Because the list is sorted, this is the nearest container holding any of the
                    // item at this quality.
                    if (count > 0 && sourceInventory == null)
                    {
                        sourceInventory = container.GetInventory();
                    }
                    total += count;
                }

                if (total >= needed)
                {
                    amount = needed;
                    extraAmount = requirement.m_extraAmountOnlyOneIngredient;
                    // For example, need 5, inventory 2, first container 0, second 4: the total of
                    // 6 passes and the item comes from the second container.
                    __result = (sourceInventory ?? inventory).GetItem(shared.m_name, quality, false);
                    return false;
                }
            }
        }

        // No requirement was met at any quality, so amount and extraAmount stay 0.
        __result = null;
        return false;
    }
}

[HarmonyPatch(typeof(Player), nameof(Player.HaveRequirements), new[] { typeof(Piece), typeof(Player.RequirementMode) })]
internal static class HaveRequirementsPiecePatch
{
    // Only CanBuild mode is replaced; every other mode runs the original method.
    private static bool Prefix(Player __instance, Piece piece, Player.RequirementMode mode, ref bool __result)
    {
        if (!Plugin.CraftFromContainersEnabled.Value || mode != Player.RequirementMode.CanBuild)
        {
            return true;
        }

        // The station check fails the build only when no matching station is in range and the
        // NoWorkbench key is off.
        if (piece.m_craftingStation != null &&
            CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, __instance.transform.position) == null &&
            !ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoWorkbench))
        {
            __result = false;
            return false;
        }

        if (piece.m_dlc.Length > 0 && !DLCMan.instance.IsDLCInstalled(piece.m_dlc))
        {
            __result = false;
            return false;
        }

        // When the piece's free-build global key is set, the resource check is skipped.
        if (ZoneSystem.instance.GetGlobalKey(piece.FreeBuildKey()))
        {
            __result = true;
            return false;
        }

        List<Container> nearby = ContainerRegistry.GetNearby(__instance.transform.position, Plugin.CraftFromContainersRange.Value);

        foreach (Piece.Requirement requirement in piece.m_resources)
        {
            // Unlike the recipe patches, there is no upgrader filter here, and m_amount is used
            // without quality or multiplier scaling.
            if (requirement.m_resItem == null || requirement.m_amount <= 0)
            {
                continue;
            }

            // Counts every quality, in the inventory and in every nearby container.
            string itemName = requirement.m_resItem.m_itemData.m_shared.m_name;
            int total = __instance.GetInventory().CountItems(itemName);
            foreach (Container container in nearby)
            {
                total += container.GetInventory().CountItems(itemName);
            }

            if (total < requirement.m_amount)
            {
                __result = false;
                return false;
            }
        }

        __result = true;
        return false;
    }
}

[HarmonyPatch(typeof(Player), nameof(Player.ConsumeResources))]
internal static class ConsumeResourcesPatch
{
    /// <summary>
    /// When enabled, the original consumption never runs. The upgrader filter matches
    /// HaveRequirementItemsPatch, so the requirements that were checked are the ones paid.
    /// </summary>
    private static bool Prefix(Player __instance, Piece.Requirement[] requirements, int qualityLevel, int itemQuality, int multiplier)
    {
        if (!Plugin.CraftFromContainersEnabled.Value)
        {
            return true;
        }

        CraftingStation? station = __instance.GetCurrentCraftingStation();
        bool upgrader = station != null && station.m_upgrader;
        List<Container> nearby = ContainerRegistry.GetNearby(__instance.transform.position, Plugin.CraftFromContainersRange.Value);

        foreach (Piece.Requirement requirement in requirements)
        {
            if (requirement.m_resItem == null || upgrader != requirement.m_upgraderResource)
            {
                continue;
            }

            int toUse = requirement.GetAmount(qualityLevel) * multiplier;
            if (toUse <= 0)
            {
                continue;
            }

            string itemName = requirement.m_resItem.m_itemData.m_shared.m_name;

            // Take from the player first, then from containers, nearest first.
            int remaining = RemoveUpTo(__instance.GetInventory(), itemName, toUse, itemQuality);
            foreach (Container container in nearby)
            {
                if (remaining <= 0)
                {
                    break;
                }
                // Ownership is claimed only for containers drawn from while something remains.
                ContainerRegistry.EnsureOwnership(container);
                remaining = RemoveUpTo(container.GetInventory(), itemName, remaining, itemQuality);
            }
        }

        return false;
    }

    /// <summary>
    /// Removes what the inventory holds, capped at amount, and returns the shortfall. For example,
    /// amount 5 with 3 present removes 3 and returns 2 for the next container.
    /// </summary>
    private static int RemoveUpTo(Inventory inventory, string itemName, int amount, int itemQuality)
    {
        if (amount <= 0)
        {
            return 0;
        }
        int removed = Mathf.Min(inventory.CountItems(itemName, itemQuality), amount);
        if (removed > 0)
        {
            inventory.RemoveItem(itemName, removed, itemQuality, true);
        }
        return amount - removed;
    }
}

// Shows the owned+container total in green next to the required amount.
[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.SetupRequirement))]
internal static class SetupRequirementUIPatch
{
    private const string BelmelixGreenHex = "#52DD6B";

    /// <summary>
    /// Fills in a requirement row (icon, localized name, tooltip, amount text) and returns true
    /// when the row is shown.
    /// </summary>
    private static bool Prefix(Transform elementRoot, Piece.Requirement req, Player player, bool craft, int quality, int craftMultiplier, ref bool __result)
    {
        if (!Plugin.CraftFromContainersEnabled.Value)
        {
            return true;
        }

        Image icon = elementRoot.Find("res_icon").GetComponent<Image>();
        TMP_Text name = elementRoot.Find("res_name").GetComponent<TMP_Text>();
        TMP_Text amount = elementRoot.Find("res_amount").GetComponent<TMP_Text>();
        UITooltip tooltip = elementRoot.GetComponent<UITooltip>();

        if (req.m_resItem == null)
        {
            __result = true;
            return false;
        }

        icon.gameObject.SetActive(true);
        name.gameObject.SetActive(true);
        amount.gameObject.SetActive(true);
        icon.sprite = req.m_resItem.m_itemData.GetIcon();
        icon.color = Color.white;

        string itemName = req.m_resItem.m_itemData.m_shared.m_name;
        string displayName = Localization.instance.Localize(itemName);
        tooltip.m_text = displayName;
        name.text = displayName;

        // These counts span all qualities, whereas HaveRequirementItemsPatch uses the best single
        // quality.
        int owned = player.GetInventory().CountItems(itemName);
        int fromContainers = 0;
        foreach (Container container in ContainerRegistry.GetNearby(player.transform.position, Plugin.CraftFromContainersRange.Value))
        {
            fromContainers += container.GetInventory().CountItems(itemName);
        }

        int required = req.GetAmount(quality) * craftMultiplier;
        // A zero requirement hides the row and reports false.
        if (required <= 0)
        {
            InventoryGui.HideRequirement(elementRoot);
            __result = false;
            return false;
        }

        // The amount is red only when the total is short and the matching no-cost world key, for
        // crafting or building, is off.
        bool costApplies = craft ? !ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost) : !ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoBuildCost);
        string requirementColor = (owned + fromContainers < required && costApplies) ? "#FF0000" : "#FFFFFF";

        string text = $"<color={requirementColor}>{required}</color>";
        // For example, required 10, owned 4 and containers 8 give "10" and a green "(12)". With
        // nothing in containers, only the required figure appears.
        if (fromContainers > 0)
        {
            text += $" <color={BelmelixGreenHex}>({owned + fromContainers})</color>";
        }

        amount.text = text;
        amount.color = Color.white;
        __result = true;
        return false;
    }
}

[HarmonyPatch(typeof(Fireplace), nameof(Fireplace.Awake))]
internal static class InfiniteFuelPatch
{
    /// <summary>
    /// Runs per fireplace Awake, so only fireplaces that wake while the option is on get infinite
    /// fuel. Turning it off doesn't clear the flag on them.
    /// </summary>
    private static void Postfix(Fireplace __instance)
    {
        if (Plugin.InfiniteFuelEnabled.Value)
        {
            __instance.m_infiniteFuel = true;
        }
    }
}
