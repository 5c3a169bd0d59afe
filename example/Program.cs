/*
 * The start: does the game's part and no more. It loads the mod from this repository's folders,
 * uses its settings page, adds a few defs and settlements, and runs the stock dialog through the
 * stand-in in stubs/, which writes what it draws as text.
 */
using System;
using System.IO;
using System.Linq;
using DalmeRel.SettlementInventory;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse;

// Climbs from the build output folder one parent at a time until it reaches the folder holding
// About/About.xml. The content pack reads the package id and the keyed translations from there.
var root = AppContext.BaseDirectory;
while (!File.Exists(Path.Combine(root, "About", "About.xml")))
{
    root = Path.GetFullPath(Path.Combine(root, ".."));
}
// A fresh temporary folder holds the settings, so the page starts from defaults. It also means the
// folder holds only the file written below, so the first file found is that one.
GenFilePaths.ConfigFolderPath = Directory.CreateTempSubdirectory("SettlementInventory").FullName;
var mod = new SettlementInventoryMod(new ModContentPack(root));

Console.WriteLine($"# Settings page: {mod.SettingsCategory()}");
// Queues a click on the translated checkbox label, and drawing the page flips that setting. The
// flipped value is what later makes the unvisited settlement list both requirements.
UI.Clicks.Add("RequireCommsConsole".Translate());
mod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 400f));
mod.WriteSettings();
Console.WriteLine(File.ReadAllText(Directory.GetFiles(GenFilePaths.ConfigFolderPath)[0]));

ThingCategoryDef Category(string defName, ThingCategoryDef parent = null)
{
    var def = new ThingCategoryDef { defName = defName, label = defName.ToLower(), parent = parent };
    DefDatabase<ThingCategoryDef>.Add(def);
    return def;
}
ThingDef Item(string defName, ThingCategoryDef category, ThingCategory kind = ThingCategory.Item)
{
    var def = new ThingDef { defName = defName, label = defName.ToLower(), category = kind };
    if (category != null) def.thingCategories.Add(category);
    DefDatabase<ThingDef>.Add(def);
    return def;
}
var rootCategory = Category("Root");
var foods = Category("Foods", rootCategory);
var weapons = Category("Weapons", rootCategory);
var animals = Category("Animals", rootCategory);
Category("Buildings", rootCategory);
var meals = Category("Meals", foods);
var rice = Item("Rice", foods);
var meal = Item("Meal", meals);
var muffalo = Item("Muffalo", animals, ThingCategory.Pawn);
Item("Knife", weapons);
var trader = new TraderKindDef { defName = "Trader" };
// Buildings stays out of the traded list, so it gets no tab in the dialog.
trader.tradedCategories.AddRange(new[] { foods, weapons, animals });
DefDatabase<TraderKindDef>.Add(trader);

Settlement MakeSettlement(bool permanentEnemy, bool isPlayer) =>
    new Settlement { Faction = new Faction { def = new FactionDef { permanentEnemy = permanentEnemy, isPlayer = isPlayer } } };
var trading = MakeSettlement(false, false);
trading.EverVisited = true;
// At tick 0 this reads as 1.5 days until restock: 90000 / 60000 ticks per day.
trading.NextRestockTick = 90000;
// Rice is stocked twice, yet the dialog lists it once.
foreach (var def in new[] { rice, rice, meal, muffalo })
{
    trading.Goods.Add(new Thing { def = def });
}
CommsConsoleUtility.PoweredConsole = true;

// Only the trading settlement gets the mod's command after Rename; the hostile and player ones
// keep Rename alone.
foreach (var (name, settlement) in new[] { ("trading", trading), ("hostile", MakeSettlement(true, false)), ("player", MakeSettlement(false, true)) })
{
    Console.WriteLine($"# Gizmos of the {name} settlement: {string.Join(", ", settlement.GetGizmos().Select(gizmo => ((Command) gizmo).defaultLabel))}");
}

// The last gizmo is the mod's command, and its action puts the dialog on the window stack for the
// next draw to show.
Console.WriteLine("# Clicking the trading settlement's last gizmo:");
((Command_Action) trading.GetGizmos().Last()).action();
Find.WindowStack.WindowStackOnGUI();
Console.WriteLine("# Clicking the pawns tab:");
UI.Clicks.Add("PawnsTabShort".Translate());
Find.WindowStack.WindowStackOnGUI();
Console.WriteLine("# Clicking the weapons tab and the close button:");
// Both clicks are taken in one draw. The tab row switches to Weapons, which has nothing stocked
// here, and the close button removes the dialog, so zero windows remain.
UI.Clicks.AddRange(new[] { "Weapons", "CloseButton".Translate() });
Find.WindowStack.WindowStackOnGUI();
Console.WriteLine($"# Windows open: {Find.WindowStack.Windows.Count}");

Console.WriteLine("# A settlement not yet visited, with no powered comms console:");
// This settlement has no visit and no powered console, and the earlier click turned the comms
// setting on, so the dialog lists both requirements instead of stock.
CommsConsoleUtility.PoweredConsole = false;
Find.WindowStack.Add(new Dialog_BuyableItems(MakeSettlement(false, false)));
Find.WindowStack.WindowStackOnGUI();
