/*
 * Stand-in for the game's Verse types that the mod and the example call. It is not the game: the
 * host (the example or the tests) builds the content pack, adds defs, queues clicks and draws the
 * window stack. Widgets write each label, checkbox, button, tab and def row as a line of text on
 * standard output. A click is a label in UI.Clicks; the next checkbox, button or tab drawn with that
 * label takes it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Verse
{
    public class ModContentPack
    {
        public string PackageId { get; }

        public ModContentPack(string rootDir)
        {
            PackageId = XElement.Load(Path.Combine(rootDir, "About", "About.xml")).Element("packageId").Value;
            Translator.LoadKeyed(Path.Combine(rootDir, "Languages", "English", "Keyed"));
        }
    }

    public static class GenFilePaths
    {
        /// <summary>
        /// Settable so the host can send settings to a temporary folder; in the game this path is
        /// read-only and lies under the save data folder.
        /// </summary>
        public static string ConfigFolderPath { get; set; } = Path.GetTempPath();
    }

    public abstract class Mod
    {
        private ModSettings _settings;

        private readonly ModContentPack _content;

        protected Mod(ModContentPack content)
        {
            _content = content;
        }

        private string SettingsPath =>
            Path.Combine(GenFilePaths.ConfigFolderPath, $"Mod_{_content.PackageId}_{GetType().Name}.xml");

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (_settings == null)
            {
                _settings = new T();
                if (File.Exists(SettingsPath))
                {
                    Scribe_Values.Expose(_settings, XElement.Load(SettingsPath), false);
                }
            }
            return (T) _settings;
        }

        public void WriteSettings()
        {
            var node = new XElement("ModSettings");
            Scribe_Values.Expose(_settings, node, true);
            Directory.CreateDirectory(GenFilePaths.ConfigFolderPath);
            node.Save(SettingsPath);
        }

        public virtual void DoSettingsWindowContents(Rect inRect)
        {
        }

        public virtual string SettingsCategory() => "";
    }

    public abstract class ModSettings
    {
        public virtual void ExposeData()
        {
        }
    }

    public static class Scribe_Values
    {
        private static XElement _node;
        private static bool _saving;

        internal static void Expose(ModSettings settings, XElement node, bool saving)
        {
            _node = node;
            _saving = saving;
            settings.ExposeData();
        }

        // Saving writes a value only when it differs from the default; loading gives the default
        // for a missing key.
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (_saving)
            {
                if (!Equals(value, defaultValue))
                {
                    _node.Add(new XElement(label, Convert.ToString(value, CultureInfo.InvariantCulture)));
                }
                return;
            }
            var element = _node.Element(label);
            value = element == null
                ? defaultValue
                : (T) Convert.ChangeType(element.Value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public static class Translator
    {
        private static readonly Dictionary<string, string> Keyed = new Dictionary<string, string>();

        static Translator()
        {
            using var stream = typeof(Translator).Assembly.GetManifestResourceStream("Game.xml");
            Load(XElement.Load(stream));
        }

        internal static void LoadKeyed(string folder)
        {
            if (!Directory.Exists(folder)) return;
            foreach (var file in Directory.GetFiles(folder, "*.xml"))
            {
                Load(XElement.Load(file));
            }
        }

        private static void Load(XElement languageData)
        {
            foreach (var entry in languageData.Elements())
            {
                Keyed[entry.Name.LocalName] = entry.Value;
            }
        }

        // A missing key comes back as itself.
        public static string Translate(this string key, params object[] args)
        {
            var text = Keyed.TryGetValue(key, out var found) ? found : key;
            return args.Length == 0 ? text : string.Format(CultureInfo.InvariantCulture, text, args);
        }
    }

    public static class UI
    {
        public static int screenHeight = 1080;

        public static readonly List<string> Clicks = new List<string>();
    }

    public enum GameFont
    {
        Tiny,
        Small,
        Medium
    }

    public static class Text
    {
        public static GameFont Font { get; set; } = GameFont.Small;
        public static TextAnchor Anchor { get; set; }
    }

    public static class GenUI
    {
        public static Rect ContractedBy(this Rect rect, float margin) =>
            new Rect(rect.x + margin, rect.y + margin, rect.width - 2 * margin, rect.height - 2 * margin);

        public static Rect AtZero(this Rect rect) => new Rect(0f, 0f, rect.width, rect.height);
    }

    public static class Widgets
    {
        public static void Label(Rect rect, string label) => Console.WriteLine(label);

        /// <summary>
        /// Draws nothing in this stub, unlike the game, which fills the rect with the framed
        /// section background.
        /// </summary>
        public static void DrawMenuSection(Rect rect)
        {
        }

        public static bool ButtonText(Rect rect, string label)
        {
            Console.WriteLine($"[{label}]");
            return UI.Clicks.Remove(label);
        }

        /// <summary>
        /// Neither clips nor scrolls in this stub, unlike the game, so every row inside is written
        /// out whatever the view size.
        /// </summary>
        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect)
        {
        }

        public static void EndScrollView()
        {
        }

        public static void DefLabelWithIcon(Rect rect, Def def) => Console.WriteLine($"- {def.LabelCap}");

        public static void NoneLabel(float y, float width) => Console.WriteLine("none");
    }

    public class Listing_Standard
    {
        public void Begin(Rect rect)
        {
        }

        public void CheckboxLabeled(string label, ref bool checkOn)
        {
            if (UI.Clicks.Remove(label))
            {
                checkOn = !checkOn;
            }
            Console.WriteLine($"[{(checkOn ? "x" : " ")}] {label}");
        }

        public void End()
        {
        }
    }

    public class TabRecord
    {
        public readonly string label;
        public readonly Action clickedAction;
        private readonly Func<bool> _selected;

        public TabRecord(string label, Action clickedAction, Func<bool> selected)
        {
            this.label = label;
            this.clickedAction = clickedAction;
            _selected = selected;
        }

        public bool Selected => _selected();
    }

    public static class TabDrawer
    {
        // A clicked tab acts before the row is written, so the row shows the new selection.
        public static void DrawTabs(Rect baseRect, List<TabRecord> tabs)
        {
            foreach (var tab in tabs)
            {
                if (UI.Clicks.Remove(tab.label))
                {
                    tab.clickedAction();
                }
            }
            Console.WriteLine(string.Join(" ", tabs.Select(tab => tab.Selected ? $"<{tab.label}>" : $"({tab.label})")));
        }
    }

    public abstract class Window
    {
        public bool forcePause;
        public bool absorbInputAroundWindow;

        public virtual Vector2 InitialSize => new Vector2(500f, 500f);
        protected virtual float Margin => 18f;

        public abstract void DoWindowContents(Rect inRect);

        public void Close() => Find.WindowStack.Windows.Remove(this);

        internal void Draw()
        {
            var size = InitialSize;
            Console.WriteLine($"== {GetType().Name} {size.x}x{size.y} ==");
            DoWindowContents(new Rect(0f, 0f, size.x, size.y).ContractedBy(Margin));
        }
    }

    public class WindowStack
    {
        public List<Window> Windows { get; } = new List<Window>();

        public void Add(Window window) => Windows.Add(window);

        public void WindowStackOnGUI()
        {
            foreach (var window in Windows.ToList())
            {
                window.Draw();
            }
        }
    }

    public class UIRoot
    {
        public readonly WindowStack windows = new WindowStack();
    }

    public class Root
    {
        public readonly UIRoot uiRoot = new UIRoot();
    }

    public static class Current
    {
        public static Root Root { get; set; } = new Root();
    }

    public class TickManager
    {
        public int TicksGame { get; set; }
    }

    public static class Find
    {
        public static WindowStack WindowStack => Current.Root.uiRoot.windows;
        /// <summary>
        /// A single lasting tick manager whose TicksGame stays 0 unless the host sets it, whereas
        /// in the game Find.TickManager belongs to the current game.
        /// </summary>
        public static TickManager TickManager { get; } = new TickManager();
    }

    public static class GenDate
    {
        public const int TicksPerDay = 60000;

        public static float TicksToDays(this int numTicks) => (float) numTicks / TicksPerDay;
    }

    public abstract class Def
    {
        public string defName;
        public string label;

        public string LabelCap => string.IsNullOrEmpty(label) ? defName : char.ToUpper(label[0]) + label.Substring(1);
    }

    public static class DefDatabase<T> where T : Def
    {
        public static List<T> AllDefsListForReading { get; } = new List<T>();

        public static void Add(T def) => AllDefsListForReading.Add(def);

        public static T GetNamedSilentFail(string defName) => AllDefsListForReading.Find(def => def.defName == defName);
    }

    public enum ThingCategory
    {
        Item,
        Pawn
    }

    public class ThingCategoryDef : Def
    {
        public ThingCategoryDef parent;
    }

    public class ThingDef : Def
    {
        public ThingCategory category = ThingCategory.Item;
        public List<ThingCategoryDef> thingCategories = new List<ThingCategoryDef>();

        // True when one of the def's categories is the given one or lies below it.
        public bool IsWithinCategory(ThingCategoryDef category)
        {
            if (category == null) return false;
            foreach (var own in thingCategories)
            {
                for (var current = own; current != null; current = current.parent)
                {
                    if (current == category) return true;
                }
            }
            return false;
        }
    }

    public class Thing
    {
        public ThingDef def;
    }

    public abstract class Gizmo
    {
    }

    public abstract class Command : Gizmo
    {
        public string defaultLabel;
        public string defaultDesc;
        public Texture2D icon;
    }

    public class Command_Action : Command
    {
        public Action action;
    }
}
