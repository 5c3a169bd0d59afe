/*
 * Shows a paused, modal window listing the goods a settlement currently holds. It has one tab per
 * top-level item category, plus a final tab for pawns. The constructor checks the mod's visit and
 * comms-console settings once; when both are met it builds the tabs, and each tab's click handler
 * refills the shared item list that DoWindowContents draws every frame. When a requirement is
 * unmet, no tabs are built and a shorter window lists which requirements are missing.
 */
using System.Collections.Generic;
using UnityEngine;
using RimWorld;
using RimWorld.Planet;
using Verse;

namespace DalmeRel.SettlementInventory
{
    public class Dialog_BuyableItems : Window
    {
        private readonly Settlement _settlement;
        /// <summary>
        /// Both flags are fixed at construction. Changing the settings or powering a console while
        /// the window is open has no effect until it is reopened.
        /// </summary>
        private readonly bool _commsConsoleRequirementFulfilled;
        private readonly bool _visitRequirementFulfilled;

        private readonly List<TabRecord> _tabs = new List<TabRecord>();
        /// <summary>
        /// Distinct defs of the selected tab's goods. SetBuyableItemsInCategory rebuilds the list
        /// on each tab switch, and the scroll list reads it every frame.
        /// </summary>
        private readonly List<ThingDef> _categoryItems = new List<ThingDef>();
        private Vector2 _scrollPosition;
        
        /// <summary>
        /// Null means the pawn tab is selected. The tab delegates compare against this field to
        /// highlight the active tab.
        /// </summary>
        private ThingCategoryDef _currentCategory;

        /// <summary>
        /// When stock can be shown, the window is as tall as the screen but never over 1000 pixels.
        /// Otherwise 300 pixels holds the requirement message.
        /// </summary>
        public override Vector2 InitialSize => new Vector2(650f, CanShowInventory ? Mathf.Min(Verse.UI.screenHeight, 1000) : 300f);
        protected override float Margin => 0f;

        private bool CanShowInventory => _visitRequirementFulfilled && _commsConsoleRequirementFulfilled;
        
        private static readonly Vector2 BottomButtonSize = new Vector2(160f, 40f);
        
        private const float LabelHeight = 24f;

        public Dialog_BuyableItems(Settlement settlement)
        {
            _settlement = settlement;
            _visitRequirementFulfilled = !SettlementInventoryMod.Settings.RequireFirstVisit || _settlement.EverVisited;
            _commsConsoleRequirementFulfilled =
                !SettlementInventoryMod.Settings.RequireCommsConsole || CommsConsoleUtility.PlayerHasPoweredCommsConsole();

            // Pausing keeps game time, and so the restock countdown, from advancing while the
            // dialog is open.
            forcePause = true;
            absorbInputAroundWindow = true;

            // The tabs and the first category's item list are only built when the inventory may be
            // shown; otherwise both lists stay empty.
            if (CanShowInventory)
            {
                CalculateTabs();
            }
        }

        public override void DoWindowContents(Rect inRect)
        {
            // y tracks the header height, which the restock countdown line grows from 40 to 64.
            var y = 40f;
            var titleRect = new Rect(0f, 0f, inRect.width, y);
            
            Text.Font = GameFont.Medium;
            Text.Anchor = TextAnchor.MiddleCenter;
            
            Widgets.Label(titleRect, "BuyableItemsTitle".Translate());

            Text.Font = GameFont.Small;
            Text.Anchor = TextAnchor.MiddleCenter;
            
            var descRect = new Rect(0f, 40f, inRect.width, LabelHeight);
            // Only one status line is drawn: not yet visited, restocked since the last visit, or a
            // countdown to the next restock.
            if (!_settlement.EverVisited)
            {
                Widgets.Label(descRect, "TraderNotVisitedYet".Translate());
            }
            else if (_settlement.RestockedSinceLastVisit)
            {
                Widgets.Label(descRect, "TraderRestockedSinceLastVisit".Translate());
            }
            else
            {
                // Remaining ticks are converted to days at 60,000 ticks per day, so 90,000 ticks
                // left shows "1.5".
                var timeLeftDays = GenDate.TicksToDays(_settlement.NextRestockTick - Find.TickManager.TicksGame);
                Widgets.Label(descRect, "NextTraderRestock".Translate(timeLeftDays.ToString("0.0")));
                y += LabelHeight;
            }
            
            Text.Anchor = TextAnchor.UpperLeft;
            // Content starts below the header plus a fixed 64-pixel gap: 104 pixels down, or 128
            // with the countdown line. The gap leaves room for the tabs that TabDrawer draws above
            // the menu section.
            inRect.yMin += 64f + y;

            if (CanShowInventory)
            {
                Widgets.DrawMenuSection(inRect);
                TabDrawer.DrawTabs(inRect, _tabs);
                inRect = inRect.ContractedBy(17f);
            }

            // Everything below is drawn in group-local coordinates, so the rects start at zero.
            GUI.BeginGroup(inRect);
            var groupRect = inRect.AtZero();
            
            DoBottomButtons(groupRect);

            var listRect = groupRect;
            // Reserves 65 pixels (24 + 25 + 16) at the bottom, so the list ends above the close
            // button, which spans 55 to 15 pixels above the group's bottom.
            listRect.yMax -= LabelHeight + 25f + 16f;

            if (CanShowInventory)
            {
                var count = _categoryItems.Count;
                switch (count)
                {
                    case > 0:
                    {
                        var totalHeight = count * LabelHeight;
                        var rowY = 0f;
                        // The content is narrowed by 16 pixels to leave room for the vertical
                        // scrollbar.
                        var viewPortRect = new Rect(0f, 0f, listRect.width - 16f, totalHeight);
                        Widgets.BeginScrollView(listRect, ref _scrollPosition, viewPortRect);

                        // Only rows that overlap the visible area are drawn: rowY must be more than
                        // one row above the scroll offset's top and less than its bottom edge.
                        // With scroll 100 and a 400-pixel view, the bounds are 76 and 500, so the
                        // rows at 96 through 480 are drawn.
                        var visibleTop = _scrollPosition.y - LabelHeight;
                        var visibleBottom = _scrollPosition.y + listRect.height;

                        for (var i = 0; i < count; i++)
                        {
                            if (rowY > visibleTop && rowY < visibleBottom)
                            {
                                Widgets.DefLabelWithIcon(new Rect(0f, rowY, viewPortRect.width, LabelHeight), _categoryItems[i]);
                            }

                            // Each row steps by LabelHeight, so the rows exactly fill the
                            // totalHeight given to the viewport.
                            rowY += LabelHeight;
                        }

                        Widgets.EndScrollView();
                        break;
                    }
                    default:
                        // When the tab has no matching goods, a "none" label is drawn at the top
                        // instead of a scroll view.
                        Widgets.NoneLabel(0f, listRect.width);
                        break;
                }
            }
            else
            {
                Text.Font = GameFont.Medium;
                var noShowRect = new Rect(0f, 0f, listRect.width - 16f, 3 * LabelHeight);
                Text.Anchor = TextAnchor.MiddleCenter;
                // A header line is followed by one line per unmet requirement, stacked downward by
                // tempHeight.
                Widgets.Label(new Rect(0f, 0, noShowRect.width, LabelHeight), "RequirementsNeedToBeFulfilled".Translate());

                var tempHeight = LabelHeight;

                if (!_visitRequirementFulfilled)
                {
                    Widgets.Label(new Rect(0f, tempHeight, noShowRect.width, LabelHeight), "SettlementNeedsVisit".Translate());
                    tempHeight += LabelHeight;
                }

                if (!_commsConsoleRequirementFulfilled)
                {
                    Widgets.Label(new Rect(0f, tempHeight, noShowRect.width, LabelHeight), "CommsConsoleRequired".Translate());
                    tempHeight += LabelHeight;
                }

                // The anchor is restored because Text.Anchor is global GUI state that later
                // drawing inherits.
                Text.Anchor = TextAnchor.UpperLeft;
            }
            
            GUI.EndGroup();
        }

        private void DoBottomButtons(Rect rect)
        {
            // The button is centred horizontally, with its top 55 pixels above the group's bottom.
            var closeButtonRect = new Rect((rect.width / 2) - (BottomButtonSize.x / 2), rect.height - 55f, BottomButtonSize.x, 
                BottomButtonSize.y);
            if (Widgets.ButtonText(closeButtonRect, "CloseButton".Translate()))
            {
                Close();
            }
        }
        
        private void CalculateTabs()
        {
            foreach (var category in DefDatabase<ThingCategoryDef>.AllDefsListForReading)
            {
                // Only direct children of Root become tabs. Animals are left out, since the final
                // pawn tab lists pawn goods, and so is any category that no trader kind will ever
                // trade.
                if (category.parent == ThingCategoryDefOf.Root && !category.Equals(ThingCategoryDefOf.Animals) && AnyTraderWillEverTrade(category))
                {
                    // The first qualifying category becomes the initial selection, and its list is
                    // filled now so the first frame already has content.
                    if (_currentCategory == null)
                    {
                        _currentCategory = category;
                        SetBuyableItemsInCategory(_currentCategory);
                    }
                    
                    // Each delegate captures its own loop category, so clicking a tab selects that
                    // category and rebuilds the list. The second lambda reports whether this tab
                    // is the selected one.
                    _tabs.Add(new TabRecord(category.LabelCap, delegate()
                        {
                            _currentCategory = category;
                            SetBuyableItemsInCategory(_currentCategory);
                        }, () => _currentCategory == category));
                }
            }
            
            // The pawn tab is always last and uses a null category, which
            // SetBuyableItemsInCategory treats as "pawn defs only".
            _tabs.Add(new TabRecord("PawnsTabShort".Translate(), delegate()
            {
                _currentCategory = null;
                SetBuyableItemsInCategory(null);
            }, () => _currentCategory == null));

        }

        /// <summary>
        /// Returns true at the first thing def in the category or its subcategories that any trader
        /// kind will trade. A category with no such def costs a scan of every thing def against
        /// every trader kind, and this runs for each top-level category each time a dialog is
        /// constructed.
        /// </summary>
        private bool AnyTraderWillEverTrade(ThingCategoryDef thingCategory)
        {
            foreach (var thingDef in DefDatabase<ThingDef>.AllDefsListForReading)
            {
                if (!thingDef.IsWithinCategory(thingCategory))
                {
                    continue;
                }
                
                foreach (var traderKindDef in DefDatabase<TraderKindDef>.AllDefsListForReading)
                {
                    if (traderKindDef.WillTrade(thingDef))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the shared list from the settlement's current goods, keeping each def once even
        /// when several stacks of it are stocked.
        /// </summary>
        private void SetBuyableItemsInCategory(ThingCategoryDef categoryDef)
        {
            _categoryItems.Clear();
            foreach (var t in _settlement.Goods)
            {
                if (_categoryItems.Contains(t.def)) continue;
                
                // A null category selects pawn defs; any other category keeps defs inside it or
                // its subcategories.
                if (categoryDef == null && t.def.category == ThingCategory.Pawn)
                {
                    _categoryItems.Add(t.def);
                }
                else
                {
                    if (!_categoryItems.Contains(t.def) && t.def.IsWithinCategory(categoryDef))
                    {
                        _categoryItems.Add(t.def);
                    }
                }
            }
        }
    }
}
