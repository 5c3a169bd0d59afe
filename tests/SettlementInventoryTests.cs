/*
 * The jobs of the mod, run as the game joins them: the mod constructed with this repository's
 * content pack (so the Harmony patch is applied), gizmos asked of a settlement, the command clicked,
 * and the dialog drawn through the stand-in, which writes what it draws to the captured output.
 * The tests share static state, so they run one after another and each resets what it needs.
 */
using System;
using System.IO;
using System.Linq;
using DalmeRel.SettlementInventory;
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalmeRel.SettlementInventory.Tests
{
    public class SettlementInventoryTests
    {
        private readonly StringWriter _output = new StringWriter();
        private readonly ThingCategoryDef _foods;
        private readonly ThingDef _rice;
        private readonly ThingDef _meal;
        private readonly ThingDef _muffalo;

        /// <summary>
        /// xUnit builds a new instance for each test, so this resets the static def databases,
        /// clicks, window stack, console flag and settings folder before every test. It then adds
        /// the same defs the example uses: Foods with a Meals subcategory, Weapons, Animals and an
        /// untraded Buildings.
        /// </summary>
        public SettlementInventoryTests()
        {
            Console.SetOut(_output);
            GenFilePaths.ConfigFolderPath = Directory.CreateTempSubdirectory("SettlementInventoryTests").FullName;
            DefDatabase<ThingCategoryDef>.AllDefsListForReading.Clear();
            DefDatabase<ThingDef>.AllDefsListForReading.Clear();
            DefDatabase<TraderKindDef>.AllDefsListForReading.Clear();
            UI.Clicks.Clear();
            Current.Root = new Root();
            CommsConsoleUtility.PoweredConsole = false;

            var root = Category("Root", null);
            _foods = Category("Foods", root);
            var weapons = Category("Weapons", root);
            var animals = Category("Animals", root);
            Category("Buildings", root);
            _rice = Item("Rice", _foods, ThingCategory.Item);
            _meal = Item("Meal", Category("Meals", _foods), ThingCategory.Item);
            _muffalo = Item("Muffalo", animals, ThingCategory.Pawn);
            Item("Knife", weapons, ThingCategory.Item);
            var trader = new TraderKindDef { defName = "Trader" };
            trader.tradedCategories.AddRange(new[] { _foods, weapons, animals });
            DefDatabase<TraderKindDef>.Add(trader);
        }

        private static ThingCategoryDef Category(string defName, ThingCategoryDef parent)
        {
            var def = new ThingCategoryDef { defName = defName, label = defName.ToLower(), parent = parent };
            DefDatabase<ThingCategoryDef>.Add(def);
            return def;
        }

        private static ThingDef Item(string defName, ThingCategoryDef category, ThingCategory kind)
        {
            var def = new ThingDef { defName = defName, label = defName.ToLower(), category = kind };
            def.thingCategories.Add(category);
            DefDatabase<ThingDef>.Add(def);
            return def;
        }

        // Constructs the mod as the game does; earlier patches are removed so that each test
        // sees the patch that its own construction applied.
        private static SettlementInventoryMod LoadMod()
        {
            // Called with no owner id, UnpatchAll removes the patches of every Harmony id, the
            // mod's own included, not only those of the "tests" id.
            new Harmony("tests").UnpatchAll();
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "About", "About.xml")))
            {
                root = Path.GetFullPath(Path.Combine(root, ".."));
            }
            return new SettlementInventoryMod(new ModContentPack(root));
        }

        private static Settlement MakeSettlement(bool permanentEnemy = false, bool isPlayer = false) =>
            new Settlement { Faction = new Faction { def = new FactionDef { permanentEnemy = permanentEnemy, isPlayer = isPlayer } } };

        private Settlement StockedSettlement()
        {
            var settlement = MakeSettlement();
            settlement.EverVisited = true;
            settlement.NextRestockTick = 90000;
            foreach (var def in new[] { _rice, _rice, _meal, _muffalo })
            {
                settlement.Goods.Add(new Thing { def = def });
            }
            return settlement;
        }

        // Draws the window stack and gives back what it wrote.
        private string Draw(params string[] clicks)
        {
            _output.GetStringBuilder().Clear();
            // Clicks are queued before drawing, so the widget that draws a matching label during
            // this draw takes the click.
            UI.Clicks.AddRange(clicks);
            Find.WindowStack.WindowStackOnGUI();
            return _output.ToString();
        }

        [Fact]
        public void LoadingTheModAppliesThePatchAndLoadsTheSavedSettings()
        {
            var mod = LoadMod();
            // Settings is static. The second LoadMod reads the saved file into fresh settings,
            // whose default here is true, so a false afterwards can only come from the file.
            SettlementInventoryMod.Settings.RequireFirstVisit = false;
            mod.WriteSettings();

            LoadMod();

            Assert.False(SettlementInventoryMod.Settings.RequireFirstVisit);
            // Two gizmos, Rename plus the command, show the patch is in place again after the
            // unpatching in LoadMod.
            Assert.Equal(2, MakeSettlement().GetGizmos().Count());
        }

        [Fact]
        public void SettingsPageShowsTheModNameAndAClickFlipsItsCheckbox()
        {
            var mod = LoadMod();

            // The English text for the comms console setting. The click flips it from its default,
            // false, to true, while the first-visit box stays at its default, true.
            UI.Clicks.Add("Require a powered comms console");
            mod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 400f));

            Assert.Equal("Settlement Inventory", mod.SettingsCategory());
            Assert.Equal("[x] Require a first visit before showing stock\n[x] Require a powered comms console\n",
                _output.ToString());
            Assert.True(SettlementInventoryMod.Settings.RequireCommsConsole);
        }

        [Fact]
        public void OnlyValuesThatDifferFromTheirDefaultsAreSavedAndMissingKeysLoadTheDefault()
        {
            var mod = LoadMod();
            SettlementInventoryMod.Settings.RequireCommsConsole = true;
            mod.WriteSettings();
            // Single holds because each test gets its own new temporary folder.
            var saved = File.ReadAllText(Directory.GetFiles(GenFilePaths.ConfigFolderPath).Single());

            LoadMod();

            // Convert.ToString writes a bool as True; the first-visit key is absent because it
            // still equals its default.
            Assert.Contains("<settlementInventoryRequireCommsConsole>True<", saved);
            Assert.DoesNotContain("settlementInventoryRequireFirstVisit", saved);
            Assert.True(SettlementInventoryMod.Settings.RequireFirstVisit);
            Assert.True(SettlementInventoryMod.Settings.RequireCommsConsole);
        }

        [Fact]
        public void OtherFactionsSettlementsGetTheCommandAfterTheirUsualGizmos()
        {
            LoadMod();

            var labels = MakeSettlement().GetGizmos().Select(gizmo => ((Command) gizmo).defaultLabel);

            Assert.Equal(new[] { "Rename", "Show buyable items" }, labels);
        }

        [Fact]
        public void HostileAndPlayerSettlementsKeepOnlyTheirUsualGizmos()
        {
            LoadMod();

            // A permanent enemy's settlement and the player's own each keep just Rename.
            Assert.Single(MakeSettlement(permanentEnemy: true).GetGizmos());
            Assert.Single(MakeSettlement(isPlayer: true).GetGizmos());
        }

        [Fact]
        public void ClickingTheCommandOpensTheDialogInTheWindowStack()
        {
            LoadMod();

            ((Command_Action) MakeSettlement().GetGizmos().Last()).action();

            // Invoking the command's action, with no draw at all, is enough to put one dialog on
            // the stack.
            Assert.IsType<Dialog_BuyableItems>(Assert.Single(Current.Root.uiRoot.windows.Windows));
        }

        [Fact]
        public void DialogListsTheStockOfTheSelectedTabAndCloses()
        {
            LoadMod();
            var dialog = new Dialog_BuyableItems(StockedSettlement());
            Find.WindowStack.Add(dialog);

            // Tab selection lasts between draws. The second draw clicks the tab labelled Pawns,
            // and the third clicks Weapons and then Close, each taken by the draw it is queued
            // for.
            var first = Draw();
            var pawns = Draw("Pawns");
            var weapons = Draw("Weapons", "Close");

            // 1000 when every requirement is met, against 300 in the unmet-requirements test.
            Assert.Equal(1000f, dialog.InitialSize.y);
            // Buildings are traded by no trader kind, Animals and subcategories are no tabs.
            Assert.Contains("<Foods> (Weapons) (Pawns)\n", first);
            Assert.Contains("Next restock in 1.5 days.", first);
            // Rice appears once although two Rice things are stocked, and Meal is listed under
            // Foods though it sits in the Meals subcategory.
            Assert.EndsWith("[Close]\n- Rice\n- Meal\n", first);
            Assert.EndsWith("(Foods) (Weapons) <Pawns>\n[Close]\n- Muffalo\n", pawns);
            // Knife is traded but not stocked, so the Weapons tab shows none; Close then empties
            // the stack.
            Assert.EndsWith("(Foods) <Weapons> (Pawns)\n[Close]\nnone\n", weapons);
            Assert.Empty(Find.WindowStack.Windows);
        }

        [Theory]
        [InlineData(false, "Not visited yet.")]
        [InlineData(true, "Restocked since your last visit.")]
        public void DialogShowsOneStatusLine(bool everVisited, string expected)
        {
            LoadMod();
            // Turned off so the unvisited case still shows its stock and one status line.
            SettlementInventoryMod.Settings.RequireFirstVisit = false;
            var settlement = StockedSettlement();
            settlement.EverVisited = everVisited;
            settlement.RestockedSinceLastVisit = true;
            Find.WindowStack.Add(new Dialog_BuyableItems(settlement));

            // Splitting at the first newline drops the window header line, leaving the title, the
            // status line and then the tab row.
            Assert.StartsWith("Buyable items\n" + expected + "\n<Foods>", Draw().Split('\n', 2)[1]);
        }

        // Each unmet requirement is listed on its own.
        [Theory]
        [InlineData(false, false, "Visit this settlement first.\nA powered comms console is required.\n")]
        [InlineData(false, true, "Visit this settlement first.\n")]
        [InlineData(true, false, "A powered comms console is required.\n")]
        public void DialogWithUnmetRequirementsListsThemInAShorterWindowWithoutTabs(bool everVisited,
            bool poweredConsole, string expected)
        {
            // RequireFirstVisit keeps its default, true, so an unvisited settlement fails that
            // requirement; the comms requirement is switched on here.
            LoadMod();
            SettlementInventoryMod.Settings.RequireCommsConsole = true;
            CommsConsoleUtility.PoweredConsole = poweredConsole;
            var settlement = MakeSettlement();
            settlement.EverVisited = everVisited;
            var dialog = new Dialog_BuyableItems(settlement);
            Find.WindowStack.Add(dialog);

            var drawn = Draw();

            Assert.Equal(300f, dialog.InitialSize.y);
            Assert.EndsWith("[Close]\nThese requirements need to be fulfilled:\n" + expected, drawn);
            // No tab row is drawn, so the Pawns label never appears.
            Assert.DoesNotContain("Pawns", drawn);
        }
    }
}
