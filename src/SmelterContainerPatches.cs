/*
 * Harmony prefixes that run before the smelter's ore and fuel handlers. When no item was passed
 * and the player carries none that fits, they move one matching unit from a nearby container into
 * the player's inventory, so the original handler can then use it.
 */
using HarmonyLib;

namespace TelraBex
{
	[HarmonyPatch(typeof(Smelter), "OnAddOre")]
	internal static class SmelterOnAddOrePatch
	{
		private static void Prefix(Smelter __instance, Humanoid user, ItemDrop.ItemData item)
		{
			// A non-null item means a specific item was chosen, so nothing is fetched.
			if (!Plugin.CraftFromContainersEnabled.Value || item != null)
			{
				return;
			}
			if (SmelterContainerHelper.FindMatchingOre(__instance, user.GetInventory()) != null)
			{
				return;
			}
			// With the queue already full, fetching would only pull ore that cannot be added.
			if (SmelterContainerHelper.IsOreQueueFull(__instance))
			{
				return;
			}
			SmelterContainerHelper.TryTopUpFromNearbyContainers(user, __instance.transform.position, inv => SmelterContainerHelper.FindMatchingOre(__instance, inv));
		}
	}

	[HarmonyPatch(typeof(Smelter), "OnAddFuel")]
	internal static class SmelterOnAddFuelPatch
	{
		private static void Prefix(Smelter __instance, Humanoid user, ItemDrop.ItemData item)
		{
			if (!Plugin.CraftFromContainersEnabled.Value || item != null || __instance.m_fuelItem == null)
			{
				return;
			}
			if (SmelterContainerHelper.IsFuelFull(__instance))
			{
				return;
			}
			string fuelName = __instance.m_fuelItem.m_itemData.m_shared.m_name;
			if (user.GetInventory().HaveItem(fuelName, true))
			{
				return;
			}
			SmelterContainerHelper.TryTopUpFromNearbyContainers(user, __instance.transform.position, inv => inv.GetItem(fuelName, -1, false));
		}
	}
}
