/*
 * Scales the wisplight's particle force field range by a configured multiplier once, just after
 * the ball spawns. The prefix records whether the ball was absent before the update. The postfix
 * scales only on the update that creates it, so later updates do not multiply the range again.
 */
using HarmonyLib;
using UnityEngine;

namespace TelraBex
{
	[HarmonyPatch(typeof(SE_Demister), "UpdateStatusEffect")]
	internal static class WisplightRangePatch
	{
		private static void Prefix(GameObject ___m_ballInstance, out bool __state)
		{
			__state = ___m_ballInstance == null;
		}

		private static void Postfix(bool __state, GameObject ___m_ballInstance)
		{
			if (!__state || ___m_ballInstance == null)
			{
				return;
			}
			Demister demister = ___m_ballInstance.GetComponentInChildren<Demister>();
			ParticleSystemForceField forceField = ___m_ballInstance.GetComponentInChildren<ParticleSystemForceField>();
			if (demister == null || forceField == null)
			{
				// Logs the ball's component tree instead of throwing when either component is
				// missing.
				Plugin.Log.LogWarning("[Wisplight] demister ball spawned without a Demister/ForceField anywhere in its hierarchy - prefab may have changed, skipping range scale. Hierarchy dump: " + DescribeHierarchy(___m_ballInstance.transform));
				return;
			}
			float multiplier = Plugin.WisplightRangeMultiplier.Value;
			forceField.startRange *= multiplier;
			forceField.endRange *= multiplier;
		}

		private static string DescribeHierarchy(Transform root, int depth = 0)
		{
			Component[] components = root.GetComponents<Component>();
			string[] componentNames = new string[components.Length];
			for (int i = 0; i < components.Length; i++)
			{
				componentNames[i] = components[i] == null ? "null" : components[i].GetType().Name;
			}
			// Each level indents two spaces, so a child at depth 1 prints as two spaces, then "-
			// name [components]".
			string description = "\n" + new string(' ', depth * 2) + "- " + root.name + " [" + string.Join(", ", componentNames) + "]";
			for (int j = 0; j < root.childCount; j++)
			{
				description += DescribeHierarchy(root.GetChild(j), depth + 1);
			}
			return description;
		}
	}
}
