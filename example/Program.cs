// Does the loader's part and the game's: starts the plug-in as BepInEx does, then builds a small
// world and calls the game's own methods that the plug-in patches, printing what they give.
using System;
using TelraBex;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// AddComponent on a new, active object wakes the component at once, so the plug-in is built, given
// its config file and woken here, before any of the game objects below exist.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();
// The config entries are static on Plugin, so they are read through the class and not through the
// component created above.
Console.WriteLine($"Chests count within {Plugin.CraftFromContainersRange.Value} m");

// Crafting, building and the requirement list, with 4 wood in the bag and 7 in a chest 10 m away.
ItemDrop wood = Item("Wood", "$item_wood");
// Inventories match items by this token, while Localize turns it into the display name; a token
// with no entry comes back unchanged.
Localization.instance.m_words["$item_wood"] = "Wood";
// Everything sits on the x axis, so distances are plain differences: the player at 0 and the chest
// at 10 are 10 m apart.
Player player = Spawn<Player>("Player", 0f);
// Stack copies the prefab's item data, and the copies share its shared data, so they share the
// name the inventory counts by.
player.GetInventory().AddItem(Stack(wood, 4));
// The chest's Awake runs inside Spawn and creates its eight-slot inventory, so GetInventory is
// ready at once.
Container chest = Spawn<Container>("piece_chest_wood", 10f);
chest.GetInventory().AddItem(Stack(wood, 7));
var recipe = new Recipe { name = "Recipe_ArrowWood", m_resources = new[] { new Piece.Requirement { m_resItem = wood, m_amount = 10 } } };
// For quality 1 and one craft GetAmount gives m_amount, so 10 wood are needed: the bag's 4 fall
// short, and only with the chest's 7 does the total reach 11.
Console.WriteLine($"Can craft {recipe.name} (10 wood): {player.HaveRequirementItems(recipe, false, 1, 1)}");

var row = new GameObject("res_row");
row.AddComponent<UITooltip>();
Child<Image>(row, "res_icon");
TMP_Text rowName = Child<TMP_Text>(row, "res_name");
TMP_Text rowAmount = Child<TMP_Text>(row, "res_amount");
// With craft true, quality 1 and multiplier 1 the row asks for 10; the game's own method only
// writes that number into res_amount, which it finds by name under the row.
InventoryGui.SetupRequirement(row.transform, recipe.m_resources[0], player, true, 1, 1);
Console.WriteLine($"Requirement row: {rowName.text} {rowAmount.text}");

// An itemQuality of -1 removes wood of any quality; of the 10, the bag's 4 can cover only part.
player.ConsumeResources(recipe.m_resources, 1, -1, 1);
Console.WriteLine($"Crafted: wood left in the bag {player.GetInventory().CountItems("$item_wood")}, in the chest {chest.GetInventory().CountItems("$item_wood")}");
Piece fence = Spawn<Piece>("wood_fence", 0f);
// The fence has no crafting station or DLC set and needs 1 wood.
fence.m_resources = new[] { new Piece.Requirement { m_resItem = wood, m_amount = 1 } };
Console.WriteLine($"Can build {fence.name} (1 wood): {player.HaveRequirements(fence, Player.RequirementMode.CanBuild)}");

// A smelter and a cooking station, with ore and coal in a chest 5 m away and none in the bag.
ItemDrop copper = Item("CopperOre", "$item_copperore");
ItemDrop coal = Item("Coal", "$item_coal");
Smelter smelter = Spawn<Smelter>("smelter", 100f);
// OnAddOre takes the first conversion whose source item the user carries; this one takes copper
// ore.
smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = copper });
smelter.m_fuelItem = coal;
CookingStation cooking = Spawn<CookingStation>("piece_cookingstation", 102f);
cooking.m_fuelItem = coal;
// The smelter at 100, the cooking station at 102 and this chest at 105 put the chest 5 and 3 m
// from them and at least 100 m from the player at 0.
Container oreChest = Spawn<Container>("piece_chest", 105f);
oreChest.GetInventory().AddItem(Stack(copper, 3));
oreChest.GetInventory().AddItem(Stack(coal, 3));
// Every count is read at call time, so each report shows the state left by the step before it.
void Report(string use) => Console.WriteLine($"{use}: smelter queue {smelter.GetQueueSize()}, smelter fuel {smelter.GetFuel()}, cooking fuel {cooking.GetFuel()}; " +
    $"bag {player.GetInventory().CountItems("$item_copperore")} ore {player.GetInventory().CountItems("$item_coal")} coal; " +
    $"chest {oreChest.GetInventory().CountItems("$item_copperore")} ore {oreChest.GetInventory().CountItems("$item_coal")} coal");
// A null item makes OnAddOre search the user's bag, which has no ore, so the game's method alone
// adds nothing and the queue stays at 0.
smelter.OnAddOre(player, null);
Report("Smelter, add ore");
smelter.OnAddFuel(player, null);
Report("Smelter, add fuel");
// The cooking station pays its fuel through the smelter's shared AddFuel: one item a call, up to
// its limit of 10.
cooking.OnAddFuelSwitch(player, null);
Report("Cooking station, add fuel");

// The wisplight's ball, a standing torch, a spawn system and an object database.
var ballPrefab = new GameObject("demister_ball");
// The force field and the Demister sit on the prefab's child named effects, not on its root.
ParticleSystemForceField field = Child<ParticleSystemForceField>(ballPrefab, "effects");
field.gameObject.AddComponent<Demister>();
field.startRange = 6f;
field.endRange = 8f;
var wisplight = new SE_Demister { m_ballPrefab = ballPrefab };
// The first update instantiates the ball from the prefab, copying the child and both of its
// components; the second finds the ball already there and keeps it.
wisplight.UpdateStatusEffect(0.02f);
wisplight.UpdateStatusEffect(0.02f);
// GetComponentInChildren tries the copy's root first and then its children, so it finds the copied
// field; an unchanged copy keeps 6 to 8.
ParticleSystemForceField ballField = wisplight.m_ballInstance.GetComponentInChildren<ParticleSystemForceField>();
Console.WriteLine($"Wisplight mist range: {ballField.startRange} to {ballField.endRange} (prefab 6 to 8)");
// Fireplace's own Awake is empty, so m_infiniteFuel stays false unless something hooked on waking
// sets it.
Console.WriteLine($"Standing torch never runs out: {Spawn<Fireplace>("piece_groundtorch", 0f).m_infiniteFuel}");

var world = new GameObject("_ZoneCtrl");
// The object stays inactive so that the SpawnSystem and ObjectDB added below don't wake until
// their lists are filled; SetActive(true) then wakes them in the order they were added.
world.SetActive(false);
SpawnSystem spawnSystem = world.AddComponent<SpawnSystem>();
SpawnSystemList spawnList = world.AddComponent<SpawnSystemList>();
spawnSystem.m_spawnLists.Add(spawnList);
// The three AshLands entries share one list with a Meadows one, and each chance is in percent.
spawnList.m_spawners.Add(new SpawnSystem.SpawnData { m_prefab = new GameObject("Charred_Melee"), m_biome = Heightmap.Biome.AshLands, m_spawnChance = 20f });
spawnList.m_spawners.Add(new SpawnSystem.SpawnData { m_prefab = new GameObject("Morgen"), m_biome = Heightmap.Biome.AshLands, m_spawnChance = 10f });
spawnList.m_spawners.Add(new SpawnSystem.SpawnData { m_prefab = new GameObject("Fish12"), m_biome = Heightmap.Biome.AshLands, m_spawnChance = 50f });
spawnList.m_spawners.Add(new SpawnSystem.SpawnData { m_prefab = new GameObject("Greyling"), m_biome = Heightmap.Biome.Meadows, m_spawnChance = 30f });
ObjectDB objectDB = world.AddComponent<ObjectDB>();
ItemDrop iron = Item("Iron", "$item_iron");
// Quality 1 needs 20 iron and 2 wood; by GetAmount an upgrade to quality 2 asks (2 - 1) * 10 = 10
// iron.
var swordIron = new Recipe { name = "Recipe_SwordIron", m_resources = new[] { new Piece.Requirement { m_resItem = iron, m_amount = 20, m_amountPerLevel = 10 }, new Piece.Requirement { m_resItem = wood, m_amount = 2 } } };
// No resources and the default yield of 1.
var jerky = new Recipe { name = "Recipe_BoarJerky" };
objectDB.m_recipes.AddRange(new[] { swordIron, jerky });
world.SetActive(true);
foreach (SpawnSystem.SpawnData spawner in spawnList.m_spawners)
{
    Console.WriteLine($"Spawn chance of {spawner.m_prefab.name} ({spawner.m_biome}): {spawner.m_spawnChance}%");
}
Console.WriteLine($"{swordIron.name}: {swordIron.m_resources[0].m_amount} iron (+{swordIron.m_resources[0].m_amountPerLevel} a level), {swordIron.m_resources[1].m_amount} wood");
Console.WriteLine($"{jerky.name} yields {jerky.m_amount}");

// The position is set before AddComponent, so the component's Awake, which runs inside
// AddComponent on this active object, already sees it.
static T Spawn<T>(string name, float x) where T : Component, new()
{
    var gameObject = new GameObject(name);
    gameObject.transform.position = new Vector3(x, 0f, 0f);
    return gameObject.AddComponent<T>();
}

// The child is parented before its component is added, so the component wakes already under the
// parent.
static T Child<T>(GameObject parent, string name) where T : Component, new()
{
    var child = new GameObject(name);
    child.transform.SetParent(parent.transform);
    return child.AddComponent<T>();
}

static ItemDrop Item(string prefab, string name)
{
    ItemDrop drop = new GameObject(prefab).AddComponent<ItemDrop>();
    drop.m_itemData.m_shared.m_name = name;
    return drop;
}

// Clone copies member by member: the stack count belongs to the copy, while the shared data stays
// shared with the prefab.
static ItemDrop.ItemData Stack(ItemDrop drop, int count)
{
    ItemDrop.ItemData item = drop.m_itemData.Clone();
    item.m_stack = count;
    return item;
}
