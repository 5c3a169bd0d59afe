/*
 * Stand-in for the game's RimWorld types that the mod and the example call. It is not the game:
 * the host sets the colony's comms console, the factions and each settlement's stock and visit
 * state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace RimWorld
{
    // Looked up in the def database by defName, so the host's defs fill them.
    public static class ThingCategoryDefOf
    {
        public static ThingCategoryDef Root => DefDatabase<ThingCategoryDef>.GetNamedSilentFail("Root");
        public static ThingCategoryDef Animals => DefDatabase<ThingCategoryDef>.GetNamedSilentFail("Animals");
    }

    public class TraderKindDef : Def
    {
        public List<ThingCategoryDef> tradedCategories = new List<ThingCategoryDef>();

        public bool WillTrade(ThingDef td) => tradedCategories.Any(td.IsWithinCategory);
    }

    public static class CommsConsoleUtility
    {
        public static bool PoweredConsole { get; set; }

        public static bool PlayerHasPoweredCommsConsole() => PoweredConsole;
    }

    public class FactionDef : Def
    {
        public bool permanentEnemy;
        public bool isPlayer;
    }

    public class Faction
    {
        public FactionDef def;

        public bool IsPlayer => def.isPlayer;
    }
}

namespace RimWorld.Planet
{
    public class Settlement
    {
        public static readonly Texture2D ShowSellableItemsCommand = new Texture2D();

        public Faction Faction { get; set; }
        public bool EverVisited { get; set; }
        public bool RestockedSinceLastVisit { get; set; }
        public int NextRestockTick { get; set; }
        public List<Thing> Goods { get; } = new List<Thing>();

        // The settlement's usual gizmo, which every settlement keeps.
        public virtual IEnumerable<Gizmo> GetGizmos()
        {
            yield return new Command_Action { defaultLabel = "Rename", action = () => { } };
        }
    }
}
