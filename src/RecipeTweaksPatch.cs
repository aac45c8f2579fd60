/*
 * Adjusts crafting recipes once the game's object database has run its Awake method, through a
 * Harmony postfix. Two static tables drive the changes: per-ingredient amounts keyed by recipe and
 * item name, and whole-recipe output amounts keyed by recipe name. The postfix first groups the
 * ingredient table by recipe name. It then walks every loaded recipe, applies any output amount,
 * and rewrites the matching requirement entries in place. Nothing is added or removed, so an entry
 * whose recipe or ingredient is not already present has no effect.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace TelraBex
{
    /// <summary>
    /// Harmony attaches Postfix to ObjectDB.Awake by its method name, so it runs after Awake each
    /// time Awake runs. It edits the recipe objects that Awake has just set up.
    /// </summary>
    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    internal static class RecipeTweaksPatch
    {
        /// <summary>
        /// One row of the ingredient table, naming a recipe, one of its ingredients, and the
        /// amounts to write into that ingredient's requirement.
        /// </summary>
        private readonly struct IngredientOverride
        {
            /// <summary>
            /// Compared with the recipe's name using ordinal, case-sensitive equality, because it
            /// is used as a Dictionary&lt;string, ...&gt; key with the default comparer.
            /// </summary>
            public readonly string Recipe;
            /// <summary>
            /// Matched against the name of the requirement's item, not against any display name. A
            /// value that fits no requirement in the recipe is skipped without any error.
            /// </summary>
            public readonly string Ingredient;
            /// <summary>
            /// Written to the requirement's m_amount.
            /// </summary>
            public readonly int Craft;
            /// <summary>
            /// Written to the requirement's m_amountPerLevel only when it has a value. Null leaves
            /// the game's existing per-level amount untouched, which the mead base and trinket rows
            /// rely on.
            /// </summary>
            public readonly int? Upgrade;

            public IngredientOverride(string recipe, string ingredient, int craft, int? upgrade)
            {
                Recipe = recipe;
                Ingredient = ingredient;
                Craft = craft;
                Upgrade = upgrade;
            }
        }

        /// <summary>
        /// Table of ingredient overrides. A recipe may appear on several rows, one per ingredient,
        /// such as the three Recipe_HelmetMage rows. Rows for the same recipe are applied in table
        /// order. If two rows named the same recipe and ingredient, the later row would win.
        /// </summary>
        private static readonly IngredientOverride[] IngredientOverrides =
        {
            new("Recipe_ArmorBronzeChest", "Bronze", 3, 2),
            new("Recipe_ArmorBronzeLegs", "Bronze", 3, 2),
            new("Recipe_ArmorCarapaceChest", "Carapace", 10, 3),
            new("Recipe_ArmorCarapaceChest", "Iron", 1, null),
            new("Recipe_ArmorCarapaceLegs", "Carapace", 10, 3),
            new("Recipe_ArmorCarapaceLegs", "Iron", 1, null),
            new("Recipe_ArmorFenrirChest", "WolfHairBundle", 10, 3),
            new("Recipe_ArmorFenrirLegs", "WolfHairBundle", 10, 3),
            new("Recipe_ArmorFlametalChest", "FlametalNew", 5, 2),
            new("Recipe_ArmorFlametalLegs", "FlametalNew", 5, 2),
            new("Recipe_ArmorIronChest", "Iron", 5, 3),
            new("Recipe_ArmorIronLegs", "Iron", 5, 3),
            new("Recipe_ArmorMageChest", "Eitr", 10, 3),
            new("Recipe_ArmorMageChest", "LinenThread", 10, 3),
            new("Recipe_ArmorMageChest_Ashlands", "Eitr", 10, 3),
            new("Recipe_ArmorMageChest_Ashlands", "FlametalNew", 3, 2),
            new("Recipe_ArmorMageChest_Ashlands", "LinenThread", 10, 3),
            new("Recipe_ArmorMageLegs", "Eitr", 10, 3),
            new("Recipe_ArmorMageLegs", "LinenThread", 10, 3),
            new("Recipe_ArmorMageLegs_Ashlands", "Eitr", 10, 3),
            new("Recipe_ArmorMageLegs_Ashlands", "LinenThread", 10, 3),
            new("Recipe_ArmorMediumChest_Ashlands", "LinenThread", 10, 3),
            new("Recipe_ArmorMediumLegs_Ashlands", "LinenThread", 10, 3),
            new("Recipe_ArmorPaddedCuirass", "Iron", 2, 1),
            new("Recipe_ArmorPaddedCuirass", "LinenThread", 10, 3),
            new("Recipe_ArmorPaddedGreaves", "Iron", 2, 1),
            new("Recipe_ArmorPaddedGreaves", "LinenThread", 10, 3),
            new("Recipe_ArmorWolfChest", "Silver", 5, 3),
            new("Recipe_ArmorWolfLegs", "Silver", 5, 3),
            new("Recipe_ArrowBronze", "Bronze", 1, 1),
            new("Recipe_ArrowIron", "Iron", 1, 1),
            new("Recipe_ArrowSilver", "Silver", 1, 1),
            new("Recipe_AtgeirBlackmetal", "BlackMetal", 5, 3),
            new("Recipe_AtgeirBronze", "Bronze", 4, 2),
            new("Recipe_AtgeirHimminAfl", "Eitr", 10, 3),
            new("Recipe_AtgeirHimminAfl", "Silver", 1, 1),
            new("Recipe_AtgeirIron", "Iron", 5, 3),
            new("Recipe_AxeBerzerkr", "CharredBone", 10, null),
            new("Recipe_AxeBerzerkr", "FlametalNew", 4, 2),
            new("Recipe_AxeBerzerkr_Blood", "FlametalNew", 4, 2),
            new("Recipe_AxeBerzerkr_Lightning", "FlametalNew", 4, 2),
            new("Recipe_AxeBerzerkr_Nature", "FlametalNew", 4, 2),
            new("Recipe_AxeBlackMetal", "BlackMetal", 5, 3),
            new("Recipe_AxeBronze", "Bronze", 4, 2),
            new("Recipe_AxeIron", "Iron", 5, 3),
            new("Recipe_AxeJotunBane", "Iron", 3, 2),
            new("Recipe_Battleaxe", "ElderBark", 10, 3),
            new("Recipe_Battleaxe", "Iron", 5, 3),
            new("Recipe_Battleaxe_Blackmetal", "BlackMetal", 5, 3),
            new("Recipe_Battleaxe_Crystal", "ElderBark", 10, 3),
            new("Recipe_Battleaxe_Crystal", "Silver", 5, 3),
            new("Recipe_Battleaxe_SkullSplittur", "Iron", 5, 3),
            new("Recipe_Battleaxe_SkullSplittur", "YggdrasilWood", 10, 3),
            new("Recipe_BoltBlackmetal", "BlackMetal", 1, 1),
            new("Recipe_BoltIron", "Iron", 1, 1),
            new("Recipe_BowAshlands", "CharredBone", 10, 3),
            new("Recipe_BowAshlands", "FlametalNew", 3, 2),
            new("Recipe_BowAshlands_Blood", "FlametalNew", 3, 2),
            new("Recipe_BowAshlands_Lightning", "FlametalNew", 3, 2),
            new("Recipe_BowAshlands_Nature", "FlametalNew", 3, 2),
            new("Recipe_BowDraugrFang", "Silver", 5, 3),
            new("Recipe_BowHuntsman", "Iron", 5, 3),
            new("Recipe_BowSpineSnap", "BoneFragments", 10, 3),
            new("Recipe_BronzeNails", "Bronze", 1, 1),
            new("Recipe_CapeAsh", "FlametalNew", 1, null),
            new("Recipe_CapeFeather", "Eitr", 10, 3),
            new("Recipe_CapeLinen", "LinenThread", 10, 3),
            new("Recipe_CapeLinen", "Silver", 1, null),
            new("Recipe_CapeLox", "Silver", 1, null),
            new("Recipe_CapeWolf", "Silver", 1, 1),
            new("Recipe_Chisel", "Iron", 1, 1),
            new("Recipe_CrossbowArbalest", "Iron", 2, 1),
            new("Recipe_CrossbowRipper", "FlametalNew", 4, 2),
            new("Recipe_CrossbowRipper_Blood", "FlametalNew", 4, 2),
            new("Recipe_CrossbowRipper_Lightning", "FlametalNew", 4, 2),
            new("Recipe_CrossbowRipper_Nature", "FlametalNew", 4, 2),
            new("Recipe_Cultivator", "Bronze", 3, 2),
            new("Recipe_Demister", "Silver", 1, 1),
            new("Recipe_FeastOceans", "SerpentMeatCooked", 1, 1),
            new("Recipe_FishingBaitAshlands", "FishingBait", 10, 3),
            new("Recipe_FishingBaitCave", "FishingBait", 10, 3),
            new("Recipe_FishingBaitDeepNorth", "FishingBait", 10, 3),
            new("Recipe_FishingBaitForest", "FishingBait", 10, 3),
            new("Recipe_FishingBaitMistlands", "FishingBait", 10, 3),
            new("Recipe_FishingBaitOcean", "FishingBait", 10, 3),
            new("Recipe_FishingBaitPlains", "FishingBait", 10, 3),
            new("Recipe_FishingBaitSwamp", "FishingBait", 10, 3),
            new("Recipe_FistFenrirClaw", "Silver", 2, 1),
            new("Recipe_FistUnbjornClaw", "BlackMetal", 1, 1),
            new("Recipe_HelmetBronze", "Bronze", 3, 2),
            new("Recipe_HelmetCarapace", "Carapace", 10, 3),
            new("Recipe_HelmetCelebration", "Bronze", 1, 1),
            new("Recipe_HelmetDrake", "Silver", 5, 3),
            new("Recipe_HelmetFenrir", "WolfHairBundle", 10, 3),
            new("Recipe_HelmetFlametal", "FlametalNew", 4, 1),
            new("Recipe_HelmetIron", "Iron", 5, 3),
            new("Recipe_HelmetMage", "Eitr", 10, 3),
            new("Recipe_HelmetMage", "Iron", 1, 1),
            new("Recipe_HelmetMage", "LinenThread", 10, 3),
            new("Recipe_HelmetMage_Ashlands", "Eitr", 10, 3),
            new("Recipe_HelmetMage_Ashlands", "LinenThread", 10, 3),
            new("Recipe_HelmetMedium_Ashlands", "LinenThread", 10, 3),
            new("Recipe_HelmetPadded", "Iron", 2, 1),
            new("Recipe_HelmetPadded", "LinenThread", 10, 3),
            new("Recipe_HelmetPointyHat", "Bronze", 1, null),
            new("Recipe_IronNails", "Iron", 1, 1),
            new("Recipe_KnifeBlackmetal", "BlackMetal", 3, 2),
            new("Recipe_KnifeChitin", "Chitin", 10, 3),
            new("Recipe_KnifeSilver", "Iron", 1, 1),
            new("Recipe_KnifeSilver", "Silver", 2, 1),
            new("Recipe_KnifeSkollAndHati", "BlackMetal", 3, 2),
            new("Recipe_KnifeSkollAndHati", "Iron", 2, 1),
            new("Recipe_Lantern", "Bronze", 1, 1),
            new("Recipe_MaceBronze", "Bronze", 4, 2),
            new("Recipe_MaceEldner", "FlametalNew", 5, 3),
            new("Recipe_MaceEldner_Blood", "FlametalNew", 5, 3),
            new("Recipe_MaceEldner_Lightning", "FlametalNew", 5, 3),
            new("Recipe_MaceEldner_Nature", "FlametalNew", 5, 3),
            new("Recipe_MaceIron", "Iron", 5, 3),
            new("Recipe_MaceNeedle", "Iron", 5, 3),
            new("Recipe_MaceSilver", "Silver", 5, 3),
            new("Recipe_MeadBaseBugRepellent", "Cloudberry", 5, null),
            new("Recipe_MeadBaseBugRepellent", "Fish7", 1, null),
            new("Recipe_MeadBaseBugRepellent", "FragrantBundle", 1, null),
            new("Recipe_MeadBaseBzerker", "Mushroom", 5, null),
            new("Recipe_MeadBaseBzerker", "MushroomBzerker", 1, null),
            new("Recipe_MeadBaseBzerker", "MushroomYellow", 5, null),
            new("Recipe_MeadBaseEitrLingering", "MushroomMagecap", 5, null),
            new("Recipe_MeadBaseEitrLingering", "Sap", 5, null),
            new("Recipe_MeadBaseEitrLingering", "Vineberry", 5, null),
            new("Recipe_MeadBaseEitrMinor", "Honey", 5, null),
            new("Recipe_MeadBaseEitrMinor", "MushroomJotunPuffs", 1, null),
            new("Recipe_MeadBaseEitrMinor", "MushroomMagecap", 2, null),
            new("Recipe_MeadBaseEitrMinor", "Sap", 2, null),
            new("Recipe_MeadBaseFrostResist", "Bloodbag", 1, null),
            new("Recipe_MeadBaseFrostResist", "GreydwarfEye", 1, null),
            new("Recipe_MeadBaseFrostResist", "Honey", 5, null),
            new("Recipe_MeadBaseFrostResist", "Thistle", 2, null),
            new("Recipe_MeadBaseHasty", "Blueberries", 5, null),
            new("Recipe_MeadBaseHasty", "CuredSquirrelHamstring", 1, null),
            new("Recipe_MeadBaseHasty", "Honey", 5, null),
            new("Recipe_MeadBaseHealthLingering", "MushroomSmokePuff", 5, null),
            new("Recipe_MeadBaseHealthLingering", "Sap", 5, null),
            new("Recipe_MeadBaseHealthLingering", "Vineberry", 5, null),
            new("Recipe_MeadBaseHealthMajor", "GiantBloodSack", 2, null),
            new("Recipe_MeadBaseHealthMajor", "Honey", 5, null),
            new("Recipe_MeadBaseHealthMajor", "RoyalJelly", 2, null),
            new("Recipe_MeadBaseHealthMedium", "Bloodbag", 2, null),
            new("Recipe_MeadBaseHealthMedium", "Dandelion", 1, null),
            new("Recipe_MeadBaseHealthMedium", "Honey", 5, null),
            new("Recipe_MeadBaseHealthMedium", "Raspberry", 5, null),
            new("Recipe_MeadBaseHealthMinor", "Blueberries", 2, null),
            new("Recipe_MeadBaseHealthMinor", "Dandelion", 1, null),
            new("Recipe_MeadBaseHealthMinor", "Honey", 5, null),
            new("Recipe_MeadBaseHealthMinor", "Raspberry", 5, null),
            new("Recipe_MeadBaseLightFoot", "Feathers", 2, null),
            new("Recipe_MeadBaseLightFoot", "MushroomMagecap", 2, null),
            new("Recipe_MeadBaseLightFoot", "ScaleHide", 1, null),
            new("Recipe_MeadBasePoisonResist", "Coal", 5, null),
            new("Recipe_MeadBasePoisonResist", "Honey", 5, null),
            new("Recipe_MeadBasePoisonResist", "NeckTail", 1, null),
            new("Recipe_MeadBasePoisonResist", "Thistle", 2, null),
            new("Recipe_MeadBaseStaminaLingering", "Cloudberry", 5, null),
            new("Recipe_MeadBaseStaminaLingering", "MushroomJotunPuffs", 5, null),
            new("Recipe_MeadBaseStaminaLingering", "Sap", 5, null),
            new("Recipe_MeadBaseStaminaMedium", "Cloudberry", 5, null),
            new("Recipe_MeadBaseStaminaMedium", "Honey", 5, null),
            new("Recipe_MeadBaseStaminaMedium", "MushroomYellow", 5, null),
            new("Recipe_MeadBaseStaminaMinor", "Honey", 5, null),
            new("Recipe_MeadBaseStaminaMinor", "MushroomYellow", 5, null),
            new("Recipe_MeadBaseStaminaMinor", "Raspberry", 5, null),
            new("Recipe_MeadBaseStrength", "Fish5", 1, null),
            new("Recipe_MeadBaseStrength", "Honey", 5, null),
            new("Recipe_MeadBaseStrength", "PowderedDragonEgg", 1, null),
            new("Recipe_MeadBaseSwimmer", "Dandelion", 5, null),
            new("Recipe_MeadBaseSwimmer", "Fish1", 1, null),
            new("Recipe_MeadBaseSwimmer", "FreshSeaweed", 1, null),
            new("Recipe_MeadBaseTamer", "Carrot", 5, null),
            new("Recipe_MeadBaseTamer", "Onion", 2, null),
            new("Recipe_MeadBaseTamer", "PungentPebbles", 1, null),
            new("Recipe_MeadBaseTasty", "Blueberries", 2, null),
            new("Recipe_MeadBaseTasty", "Honey", 5, null),
            new("Recipe_MeadBaseTasty", "Raspberry", 5, null),
            new("Recipe_MechanicalSpring", "Iron", 1, 1),
            new("Recipe_PickaxeBlackMetal", "BlackMetal", 5, 3),
            new("Recipe_PickaxeBronze", "Bronze", 5, 3),
            new("Recipe_PickaxeIron", "Iron", 5, 3),
            new("Recipe_SaddleAsksvin", "FlametalNew", 3, 2),
            new("Recipe_SaddleAsksvin", "LinenThread", 10, 3),
            new("Recipe_SadleLox", "BlackMetal", 4, 2),
            new("Recipe_SadleLox", "LinenThread", 10, 3),
            new("Recipe_Scythe", "Silver", 2, 1),
            new("Recipe_ShieldBanded", "Iron", 4, 2),
            new("Recipe_ShieldBlackmetal", "BlackMetal", 2, 1),
            new("Recipe_ShieldBlackmetalTower", "BlackMetal", 3, 2),
            new("Recipe_ShieldBlackmetalTower", "FineWood", 10, 3),
            new("Recipe_ShieldBronzeBuckler", "Bronze", 5, 3),
            new("Recipe_ShieldCarapace", "Carapace", 10, 3),
            new("Recipe_ShieldCarapaceBuckler", "Carapace", 10, 3),
            new("Recipe_ShieldFlametal", "FlametalNew", 4, 2),
            new("Recipe_ShieldFlametalTower", "Blackwood", 10, 3),
            new("Recipe_ShieldFlametalTower", "FlametalNew", 5, 3),
            new("Recipe_ShieldIronBuckler", "Iron", 4, 2),
            new("Recipe_ShieldIronSquare", "Iron", 4, 2),
            new("Recipe_ShieldIronTower", "FineWood", 10, 3),
            new("Recipe_ShieldIronTower", "Iron", 4, 2),
            new("Recipe_ShieldSerpentscale", "Iron", 4, 2),
            new("Recipe_ShieldSilver", "Silver", 4, 2),
            new("Recipe_SledgeDemolisher", "Iron", 10, 2),
            new("Recipe_SledgeIron", "Iron", 10, 2),
            new("Recipe_SledgeStagbreaker", "RoundLog", 10, 3),
            new("Recipe_SpearBronze", "Bronze", 3, 2),
            new("Recipe_SpearChitin", "Chitin", 10, null),
            new("Recipe_SpearElderbark", "Iron", 2, 1),
            new("Recipe_SpearSplitner", "FlametalNew", 3, 2),
            new("Recipe_SpearSplitner_Blood", "FlametalNew", 3, 2),
            new("Recipe_SpearSplitner_Lightning", "FlametalNew", 3, 2),
            new("Recipe_SpearSplitner_Nature", "FlametalNew", 3, 2),
            new("Recipe_SpearWolfFang", "Silver", 3, 2),
            new("Recipe_StaffClusterbomb", "CharredBone", 10, 3),
            new("Recipe_StaffFireball", "Eitr", 10, 3),
            new("Recipe_StaffFireball", "YggdrasilWood", 10, 3),
            new("Recipe_StaffGreenRoots", "Blackwood", 10, 3),
            new("Recipe_StaffIceShards", "Eitr", 10, 3),
            new("Recipe_StaffIceShards", "YggdrasilWood", 10, 3),
            new("Recipe_StaffLightning", "FlametalNew", 2, 1),
            new("Recipe_StaffRedTroll", "CharredBone", 10, 3),
            new("Recipe_StaffRedTroll", "FlametalNew", 2, 1),
            new("Recipe_StaffShield", "Eitr", 10, 3),
            new("Recipe_StaffShield", "YggdrasilWood", 10, 3),
            new("Recipe_StaffSkeleton", "Eitr", 10, 3),
            new("Recipe_SwordBlackmetal", "BlackMetal", 5, 3),
            new("Recipe_SwordBronze", "Bronze", 4, 2),
            new("Recipe_SwordFire", "FlametalNew", 5, 2),
            new("Recipe_SwordIron", "Iron", 5, 3),
            new("Recipe_SwordKrom", "Bronze", 10, 5),
            new("Recipe_SwordKrom", "Iron", 5, 3),
            new("Recipe_SwordMistwalker", "Iron", 3, 2),
            new("Recipe_SwordNiedhogg", "FlametalNew", 3, 1),
            new("Recipe_SwordNiedhogg_Blood", "FlametalNew", 3, 2),
            new("Recipe_SwordNiedhogg_Lightning", "FlametalNew", 3, 2),
            new("Recipe_SwordNiedhogg_Nature", "FlametalNew", 3, 2),
            new("Recipe_SwordSilver", "Iron", 1, 1),
            new("Recipe_SwordSilver", "Silver", 5, 3),
            new("Recipe_SwordSlayer", "FlametalNew", 8, 2),
            new("Recipe_SwordSlayer_Blood", "FlametalNew", 4, 1),
            new("Recipe_SwordSlayer_Lightning", "FlametalNew", 4, 1),
            new("Recipe_SwordSlayer_Nature", "FlametalNew", 4, 1),
            new("Recipe_TankardAnniversary", "Bronze", 1, 1),
            new("Recipe_TankardAnniversary", "Iron", 1, 1),
            new("Recipe_TrinketBlackDamageHealth", "BlackMetal", 1, null),
            new("Recipe_TrinketBlackStamina", "BlackMetal", 1, null),
            new("Recipe_TrinketBronzeHealth", "Bronze", 1, null),
            new("Recipe_TrinketBronzeStamina", "Bronze", 1, null),
            new("Recipe_TrinketFlametalEitr", "FlametalNew", 1, null),
            new("Recipe_TrinketFlametalStaminaHealth", "FlametalNew", 1, null),
            new("Recipe_TrinketIronHealth", "Iron", 1, null),
            new("Recipe_TrinketIronStamina", "Iron", 1, null),
            new("Recipe_TrinketSilverDamage", "Silver", 1, null),
            new("Recipe_TrinketSilverResist", "Silver", 1, null),
            new("Recipe_TurretBolt", "BlackMetal", 1, 1),
            new("Recipe_TurretBoltFlametal", "FlametalNew", 1, 1),
        };

        /// <summary>
        /// Output amounts keyed by recipe name and written to the recipe's own m_amount. Keys must
        /// be unique, or the collection initializer throws while the static fields are initialized.
        /// That exception would surface as a type initialization failure when the patch first runs.
        /// </summary>
        private static readonly Dictionary<string, int> CraftAmountOverrides = new()
        {
            { "Recipe_Blacksoup", 2 },
            { "Recipe_BloodPudding", 2 },
            { "Recipe_BoarJerky", 4 },
            { "Recipe_CarrotSoup", 2 },
            { "Recipe_CookedEgg", 2 },
            { "Recipe_DeerStew", 2 },
            { "Recipe_Eyescream", 2 },
            { "Recipe_FierySvinstew", 2 },
            { "Recipe_FishWraps", 2 },
            { "Recipe_LoxPieUncooked", 2 },
            { "Recipe_MarinatedGreens", 2 },
            { "Recipe_MashedMeat", 2 },
            { "Recipe_MinceMeatSauce", 2 },
            { "Recipe_MushroomOmelette", 2 },
            { "Recipe_Onionsoup", 2 },
            { "Recipe_QueensJam", 4 },
            { "Recipe_Salad", 4 },
            { "Recipe_Sausages", 4 },
            { "Recipe_ScorchingMedley", 4 },
            { "Recipe_SeekerAspic", 4 },
            { "Recipe_SerpentStew", 4 },
            { "Recipe_ShocklateSmoothie", 2 },
            { "Recipe_SizzlingBerryBroth", 2 },
            { "Recipe_SparklingShroomshake", 2 },
            { "Recipe_SpiceInducedMarmalade", 2 },
            { "Recipe_TurnipStew", 2 },
            { "Recipe_WolfJerky", 4 },
            { "Recipe_WolfSkewer", 2 },
            { "Recipe_YggdrasilPorridge", 2 },
        };

        /// <summary>
        /// __instance is the ObjectDB whose Awake just finished, injected by Harmony's parameter
        /// naming rule. All changes mutate that instance's recipe and requirement objects directly.
        /// Nothing is returned or cached between calls.
        /// </summary>
        private static void Postfix(ObjectDB __instance)
        {
            // Groups the flat table by recipe name, so each loaded recipe needs one dictionary
            // lookup instead of a scan of the whole array. The map is rebuilt on every Awake, so
            // it always matches the static table.
            var overridesByRecipe = new Dictionary<string, List<IngredientOverride>>();
            // Array order is kept inside each list. For example, Recipe_ArmorCarapaceChest ends up
            // with its Carapace row first and its Iron row second.
            foreach (var o in IngredientOverrides)
            {
                // The first row for a recipe creates its list and stores it in the map. Later rows
                // for that recipe find the same list and append to it.
                if (!overridesByRecipe.TryGetValue(o.Recipe, out var list))
                {
                    list = new List<IngredientOverride>();
                    overridesByRecipe[o.Recipe] = list;
                }
                list.Add(o);
            }

            // Every recipe in the database is visited. If two recipes share a name, both receive
            // the same overrides.
            foreach (var recipe in __instance.m_recipes)
            {
                // The output amount is applied before the ingredient lookup below. That lookup can
                // continue past recipes with no ingredient rows, which is the case for every food
                // recipe in this table. Moving this step after the continue would stop those
                // recipes from changing. For example, Recipe_BoarJerky gets m_amount 4.
                if (CraftAmountOverrides.TryGetValue(recipe.name, out int amount))
                    recipe.m_amount = amount;

                // Recipes with no ingredient rows stop here and keep their requirements as the
                // game defined them.
                if (!overridesByRecipe.TryGetValue(recipe.name, out var recipeOverrides))
                    continue;

                // Each override row searches the requirement list on its own. A recipe with three
                // rows therefore scans its requirements up to three times.
                foreach (var ov in recipeOverrides)
                {
                    // m_resources is walked in order, so where an item is listed more than once,
                    // only its first requirement can be changed.
                    foreach (var req in recipe.m_resources)
                    {
                        // Requirements without an item are skipped, so the name comparison never
                        // runs on a missing item.
                        if (req.m_resItem == null || req.m_resItem.name != ov.Ingredient)
                            continue;
                        // Sets the requirement's m_amount to Craft. For example, the row
                        // ("Recipe_ArmorBronzeChest", "Bronze", 3, 2) sets m_amount to 3 on the
                        // Bronze requirement.
                        req.m_amount = ov.Craft;
                        // Continuing that example, Upgrade is 2, so m_amountPerLevel becomes 2.
                        // For ("Recipe_CapeAsh", "FlametalNew", 1, null), only m_amount becomes 1,
                        // and the per-level amount keeps its current value.
                        if (ov.Upgrade.HasValue)
                            req.m_amountPerLevel = ov.Upgrade.Value;
                        // Stops at the first matching requirement. This way, each row changes at
                        // most one requirement, and any later requirement for the same item is
                        // left as is.
                        break;
                    }
                }
            }
        }
    }
}
