/*
 * Registers the mod. On load it applies every Harmony patch in the assembly and loads the saved
 * settings into the static Settings property, which each stock dialog reads when it is
 * constructed. The settings page binds two checkboxes directly to the settings fields, and
 * ExposeData saves and loads them.
 */
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace DalmeRel.SettlementInventory
{
    public class SettlementInventoryMod : Mod
    {
        public static SettlementInventorySettings Settings { get; private set; }

        public SettlementInventoryMod(ModContentPack modContentPack) : base(modContentPack)
        {
            var harmony = new Harmony("nl.dalmerel.settlementinventory");
            harmony.PatchAll();
            
            Settings = GetSettings<SettlementInventorySettings>();
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            var listing = new Listing_Standard();
            listing.Begin(inRect);
            // The checkboxes write by ref into the shared settings object, so any dialog opened
            // afterwards sees the change.
            listing.CheckboxLabeled("RequireFirstVisit".Translate(), ref Settings.RequireFirstVisit);
            listing.CheckboxLabeled("RequireCommsConsole".Translate(), ref Settings.RequireCommsConsole);
            listing.End();
            base.DoSettingsWindowContents(inRect);
        }

        public override string SettingsCategory()
        {
            return "SettlementInventory".Translate();
        }
    }
    
    public class SettlementInventorySettings : ModSettings
    {
        public bool RequireFirstVisit = true;

        public bool RequireCommsConsole;

        public override void ExposeData()
        {
            // The default given here must match the field initializer, because a value equal to
            // the default is not written and a missing key loads the default. Renaming a key loses
            // players' saved choices.
            Scribe_Values.Look(ref RequireFirstVisit, "settlementInventoryRequireFirstVisit", true);
            Scribe_Values.Look(ref RequireCommsConsole, "settlementInventoryRequireCommsConsole");
            base.ExposeData();
        }
    }
}
