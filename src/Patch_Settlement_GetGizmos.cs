/*
 * Adds a button to the gizmos of each settlement not owned by the player or a permanently hostile
 * faction; the button opens the stock dialog for that settlement.
 */
using HarmonyLib;
using System.Collections.Generic;
using RimWorld.Planet;
using Verse;

namespace DalmeRel.SettlementInventory
{
    [HarmonyPatch(typeof(Settlement), "GetGizmos")]
    public class Patch_Settlement_GetGizmos
    {
        private static void Postfix(ref IEnumerable<Gizmo> __result, ref Settlement __instance)
        {
            var settlement = __instance;
            
            // Returning before touching the result leaves these settlements with only their usual
            // gizmos.
            if(settlement.Faction.def.permanentEnemy || settlement.Faction.IsPlayer)
            {
                return;
            }

            var command = new Command_Action
            {
                defaultLabel = "CommandShowBuyableItems".Translate(),
                defaultDesc = "CommandShowBuyableItemsDesc".Translate(),
                icon = Settlement.ShowSellableItemsCommand,
                action = () => Verse.Current.Root.uiRoot.windows.Add(new Dialog_BuyableItems(settlement))
            };
            // Copying the original sequence into a list runs it now and places the new command
            // after every existing gizmo.
            __result = new List<Gizmo>(__result) { command };
        }
    }
}
