/*
 * Helpers that move one ore or fuel item from a nearby container into the player's inventory when
 * a station needs it. The fullness checks read private counts through reflection. The top-up moves
 * a single unit.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace TelraBex
{
	internal static class SmelterContainerHelper
	{
		internal static bool IsOreQueueFull(Smelter smelter)
		{
			// Full once the queued count reaches m_maxOre, so with a limit of 10, a queue of 10
			// blocks more ore.
			return Traverse.Create(smelter).Method("GetQueueSize").GetValue<int>() >= smelter.m_maxOre;
		}

		internal static bool IsFuelFull(Smelter smelter)
		{
			// Counts as full when less than one unit of room remains, e.g. 9.5 fuel with a maximum
			// of 10.
			return Traverse.Create(smelter).Method("GetFuel").GetValue<float>() > smelter.m_maxFuel - 1f;
		}

		internal static ItemDrop.ItemData FindMatchingOre(Smelter smelter, Inventory inventory)
		{
			foreach (Smelter.ItemConversion itemConversion in smelter.m_conversion)
			{
				ItemDrop.ItemData item = inventory.GetItem(itemConversion.m_from.m_itemData.m_shared.m_name, -1, false);
				if (item != null)
				{
					return item;
				}
			}
			return null;
		}

		internal static bool TryTopUpFromNearbyContainers(Humanoid user, Vector3 stationPosition, Func<Inventory, ItemDrop.ItemData> findInInventory)
		{
			foreach (Container container in ContainerRegistry.GetNearby(stationPosition, Plugin.CraftFromContainersRange.Value))
			{
				ItemDrop.ItemData itemData = findInInventory(container.GetInventory());
				if (itemData != null)
				{
					// A one-unit copy is added first, and the container loses its unit only if the
					// add succeeds, so a full player inventory leaves the container untouched.
					ItemDrop.ItemData singleItem = itemData.Clone();
					singleItem.m_stack = 1;
					if (user.GetInventory().AddItem(singleItem))
					{
						ContainerRegistry.EnsureOwnership(container);
						container.GetInventory().RemoveItem(itemData, 1);
						return true;
					}
				}
			}
			return false;
		}
	}
}
