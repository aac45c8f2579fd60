// Stand-in for the game that loads the plug-in: each type and member the plug-in names, doing the
// plain thing its name says. The game's world, network, UI and simulation are not here.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public enum GlobalKeys
{
    NoWorkbench,
    NoCraftCost,
    NoBuildCost
}

public class ZoneSystem
{
    public static ZoneSystem instance = new();

    public readonly HashSet<GlobalKeys> m_globalKeys = new();

    public bool GetGlobalKey(GlobalKeys key) => m_globalKeys.Contains(key);
}

public class DLCMan
{
    public static DLCMan instance = new();

    public readonly HashSet<string> m_installed = new();

    public bool IsDLCInstalled(string name) => m_installed.Contains(name);
}

public class Localization
{
    public static Localization instance = new();

    public readonly Dictionary<string, string> m_words = new();

    /// <summary>
    /// Only a text that is a whole key gets translated, unlike the game, which replaces each $
    /// token found within a longer text.
    /// </summary>
    public string Localize(string text) => m_words.TryGetValue(text, out string? word) ? word : text;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();
        public int m_stack = 1;
        public int m_quality = 1;

        public ItemData Clone() => (ItemData)MemberwiseClone();

        public Sprite GetIcon() => m_shared.m_icon;

        public class SharedData
        {
            public string m_name = "";
            public int m_maxQuality = 1;
            public Sprite m_icon;
        }
    }
}

/// <summary>
/// A bag of item stacks, one stack a slot. A quality below zero matches every quality.
/// </summary>
public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new();
    private readonly int m_slots;

    public Inventory(int slots) => m_slots = slots;

    private List<ItemDrop.ItemData> Matching(string name, int quality) =>
        m_inventory.FindAll(i => i.m_shared.m_name == name && (quality < 0 || i.m_quality == quality));

    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true) => Matching(name, quality).Sum(i => i.m_stack);

    public ItemDrop.ItemData GetItem(string name, int quality, bool isPrefabName) => Matching(name, quality).FirstOrDefault();

    public bool HaveItem(string name, bool matchWorldLevel) => CountItems(name) > 0;

    /// <summary>
    /// Each added item takes a slot of its own and never joins a stack, unlike the game, which
    /// fills matching stacks first.
    /// </summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (m_inventory.Count >= m_slots)
        {
            return false;
        }
        m_inventory.Add(item);
        return true;
    }

    public void RemoveItem(ItemDrop.ItemData item, int amount)
    {
        item.m_stack -= amount;
        if (item.m_stack <= 0)
        {
            m_inventory.Remove(item);
        }
    }

    public void RemoveItem(string name, int amount, int itemQuality, bool worldLevelBased)
    {
        foreach (ItemDrop.ItemData item in Matching(name, itemQuality))
        {
            int taken = Mathf.Min(item.m_stack, amount);
            RemoveItem(item, taken);
            amount -= taken;
        }
    }
}

public class ZNetView : MonoBehaviour
{
    public bool m_owner;

    /// <summary>
    /// The view counts as valid here for as long as the component exists, unlike the game, where it
    /// also needs the network object behind the view.
    /// </summary>
    public bool IsValid() => this != null;

    public void ClaimOwnership() => m_owner = true;
}

public class Container : MonoBehaviour
{
    private Inventory m_inventory;

    // A chest of eight slots.
    public void Awake() => m_inventory = new Inventory(8);

    public Inventory GetInventory() => m_inventory;

    public bool IsOwner() => GetComponent<ZNetView>() is ZNetView view && view.m_owner;
}

/// <summary>
/// A ward: inside its radius only a player on its permitted list may open chests.
/// </summary>
public class PrivateArea : MonoBehaviour
{
    private static readonly List<PrivateArea> m_allAreas = new();

    public float m_radius = 10f;
    public bool m_permitted;

    private void Awake() => m_allAreas.Add(this);

    /// <summary>
    /// The flash and wardCheck arguments are ignored, and a ward blocks unless m_permitted is set,
    /// with no switched-off state, unlike the game, where a disabled ward blocks nothing.
    /// </summary>
    public static bool CheckAccess(Vector3 point, float radius, bool flash, bool wardCheck)
    {
        m_allAreas.RemoveAll(a => a == null);
        return m_allAreas.TrueForAll(a => a.m_permitted || Vector3.Distance(a.transform.position, point) > a.m_radius + radius);
    }
}

public class CraftingStation : MonoBehaviour
{
    private static readonly List<CraftingStation> m_allStations = new();

    public string m_name = "";
    public bool m_upgrader;
    public float m_rangeBuild = 20f;

    private void Awake() => m_allStations.Add(this);

    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point)
    {
        m_allStations.RemoveAll(s => s == null);
        return m_allStations.Find(s => s.m_name == name && Vector3.Distance(s.transform.position, point) <= s.m_rangeBuild);
    }
}

public class Recipe : Object
{
    public int m_amount = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
    public bool m_requireOnlyOneIngredient;
}

public class Piece : MonoBehaviour
{
    public Requirement[] m_resources = new Requirement[0];
    public CraftingStation m_craftingStation;
    public string m_dlc = "";

    public GlobalKeys FreeBuildKey() => GlobalKeys.NoBuildCost;

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public int m_extraAmountOnlyOneIngredient;
        public bool m_upgraderResource;

        // Quality 1 is the item crafted; each level above it is an upgrade.
        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }
}

public class Humanoid : MonoBehaviour
{
    public Inventory m_inventory = new(32);

    public Inventory GetInventory() => m_inventory;
}

/// <summary>
/// The requirement checks and the payment work on the player's own bag alone.
/// </summary>
public class Player : Humanoid
{
    public CraftingStation m_currentStation;

    public enum RequirementMode
    {
        CanBuild,
        IsKnown
    }

    public CraftingStation GetCurrentCraftingStation() => m_currentStation;

    private int Count(Inventory inventory, Piece.Requirement req) => inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name);

    // Discovery asks only whether the player has seen each item, so one of each is enough.
    public bool HaveRequirementItems(Recipe piece, bool discover, int qualityLevel, int amount = 1) =>
        piece.m_resources.All(r => r.m_resItem == null || Count(m_inventory, r) >= (discover ? 1 : r.GetAmount(qualityLevel) * amount));

    public ItemDrop.ItemData GetFirstRequiredItem(Inventory inventory, Recipe recipe, int qualityLevel, out int amount, out int extraAmount, int craftMultiplier = 1)
    {
        foreach (Piece.Requirement req in recipe.m_resources.Where(r => r.m_resItem != null))
        {
            amount = req.GetAmount(qualityLevel) * craftMultiplier;
            extraAmount = req.m_extraAmountOnlyOneIngredient;
            if (Count(inventory, req) >= amount)
            {
                return inventory.GetItem(req.m_resItem.m_itemData.m_shared.m_name, -1, false);
            }
        }
        amount = extraAmount = 0;
        return null;
    }

    /// <summary>
    /// The mode, the station, the global keys and the DLC are ignored, and each requirement is
    /// checked against m_amount in the bag, unlike the game, which also asks for the station in
    /// range and an installed DLC.
    /// </summary>
    public bool HaveRequirements(Piece piece, RequirementMode mode) =>
        piece.m_resources.All(r => r.m_resItem == null || Count(m_inventory, r) >= r.m_amount);

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1, int multiplier = 1)
    {
        foreach (Piece.Requirement req in requirements.Where(r => r.m_resItem != null))
        {
            m_inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, req.GetAmount(qualityLevel) * multiplier, itemQuality, true);
        }
    }
}

public class UITooltip : MonoBehaviour
{
    public string m_text = "";
}

/// <summary>
/// A requirement row is a root with a UITooltip and the children res_icon, res_name and
/// res_amount.
/// </summary>
public class InventoryGui : MonoBehaviour
{
    /// <summary>
    /// Only the amount is written, with no colour, and the icon, name and tooltip are left as they
    /// are, unlike the game, which fills them in and marks a shortfall in red.
    /// </summary>
    public static bool SetupRequirement(Transform elementRoot, Piece.Requirement req, Player player, bool craft, int quality, int craftMultiplier = 1)
    {
        int required = req.GetAmount(quality) * craftMultiplier;
        if (req.m_resItem == null || required <= 0)
        {
            HideRequirement(elementRoot);
            return false;
        }
        elementRoot.Find("res_amount").GetComponent<TMP_Text>().text = required.ToString();
        return true;
    }

    public static void HideRequirement(Transform elementRoot)
    {
        for (int i = 0; i < elementRoot.childCount; i++)
        {
            elementRoot.GetChild(i).gameObject.SetActive(false);
        }
    }
}

public class Fireplace : MonoBehaviour
{
    public bool m_infiniteFuel;

    // The fire's fuel is not simulated here; waking is what the plug-in hooks.
    public void Awake()
    {
    }
}

public class Heightmap
{
    [System.Flags]
    public enum Biome
    {
        Meadows = 1,
        AshLands = 32
    }
}

public class SpawnSystemList : MonoBehaviour
{
    public List<SpawnSystem.SpawnData> m_spawners = new();
}

public class SpawnSystem : MonoBehaviour
{
    public List<SpawnSystemList> m_spawnLists = new();

    // Spawning itself is not simulated here; waking is what the plug-in hooks.
    public void Awake()
    {
    }

    public class SpawnData
    {
        public string m_name = "";
        public GameObject m_prefab;
        public Heightmap.Biome m_biome;
        public float m_spawnChance = 100f;
    }
}

public class ObjectDB : MonoBehaviour
{
    public List<Recipe> m_recipes = new();

    // The recipe list is filled in by the host before the database wakes.
    private void Awake()
    {
    }
}

public class Demister : MonoBehaviour
{
}

/// <summary>
/// The wisplight's status effect: the first update spawns its ball, later ones keep it.
/// </summary>
public class SE_Demister
{
    public GameObject m_ballPrefab;
    public GameObject m_ballInstance;

    public void UpdateStatusEffect(float dt)
    {
        if (m_ballInstance == null)
        {
            m_ballInstance = Object.Instantiate(m_ballPrefab);
        }
    }
}

public class Smelter : MonoBehaviour
{
    public List<ItemConversion> m_conversion = new();
    public ItemDrop m_fuelItem;
    public int m_maxOre = 10;
    public int m_maxFuel = 10;
    private readonly List<string> m_queue = new();
    private float m_fuel;

    public int GetQueueSize() => m_queue.Count;

    public float GetFuel() => m_fuel;

    public bool OnAddOre(Humanoid user, ItemDrop.ItemData item)
    {
        item ??= m_conversion.Select(c => user.GetInventory().GetItem(c.m_from.m_itemData.m_shared.m_name, -1, false)).FirstOrDefault(i => i != null);
        if (item == null || GetQueueSize() >= m_maxOre)
        {
            return false;
        }
        user.GetInventory().RemoveItem(item, 1);
        m_queue.Add(item.m_shared.m_name);
        return true;
    }

    public bool OnAddFuel(Humanoid user, ItemDrop.ItemData item) => AddFuel(user, item, m_fuelItem, ref m_fuel, m_maxFuel);

    // Both kinds of station take one fuel item from the user's bag, or the given one, while it fits.
    internal static bool AddFuel(Humanoid user, ItemDrop.ItemData item, ItemDrop fuelItem, ref float fuel, int maxFuel)
    {
        item ??= fuelItem == null ? null : user.GetInventory().GetItem(fuelItem.m_itemData.m_shared.m_name, -1, false);
        if (item == null || fuel > maxFuel - 1)
        {
            return false;
        }
        user.GetInventory().RemoveItem(item, 1);
        fuel += 1f;
        return true;
    }

    public class ItemConversion
    {
        public ItemDrop m_from;
    }
}

public class CookingStation : MonoBehaviour
{
    public ItemDrop m_fuelItem;
    public int m_maxFuel = 10;
    private float m_fuel;

    public float GetFuel() => m_fuel;

    public bool OnAddFuelSwitch(Humanoid user, ItemDrop.ItemData item) => Smelter.AddFuel(user, item, m_fuelItem, ref m_fuel, m_maxFuel);
}
