/*
 * Gives cooking stations the same container fallback as smelter fuel. With no item passed, room
 * left in the fuel slot and no fuel carried, one fuel unit is pulled from a nearby container
 * before the original handler runs.
 */
using HarmonyLib;
using UnityEngine;

namespace TelraBex
{
	internal static class CookingStationContainerHelper
	{
		internal static bool IsFuelFull(CookingStation station)
		{
			return Traverse.Create(station).Method("GetFuel").GetValue<float>() > station.m_maxFuel - 1f;
		}
	}

	[HarmonyPatch(typeof(CookingStation), "OnAddFuelSwitch")]
	internal static class CookingStationOnAddFuelPatch
	{
		private static void Prefix(CookingStation __instance, Humanoid user, ItemDrop.ItemData item)
		{
			if (!Plugin.CraftFromContainersEnabled.Value || item != null || __instance.m_fuelItem == null)
			{
				return;
			}
			if (CookingStationContainerHelper.IsFuelFull(__instance))
			{
				return;
			}
			string fuelName = __instance.m_fuelItem.m_itemData.m_shared.m_name;
			if (user.GetInventory().HaveItem(fuelName, true))
			{
				return;
			}
			// Reuses the smelter helper, which needs only a position and an inventory lookup.
			SmelterContainerHelper.TryTopUpFromNearbyContainers(user, __instance.transform.position, inv => inv.GetItem(fuelName, -1, false));
		}
	}
}
