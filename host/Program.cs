// The example host: it does the Unity player's part and stands in for the game's scenes and
// prefabs, then reads commands from standard input and prints the screen after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using LinkPix;
using PixelLink;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// Runs the game without a player: Start builds a fresh engine, Execute and Wait advance it in
    /// fixed frames, and Screen reports what a player would see.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Every frame advances 0.1 seconds, so waits are rounded to whole frames; wait 0.25 gives
        /// Math.Round(2.5), which is 2 frames under the default round-half-to-even, and wait 0.3
        /// gives 3.
        /// </summary>
        public const float k_frameTime = 0.1f;
        /// <summary>
        /// Number of entries in Application.openedURLs already printed, so each screen lists only
        /// URLs opened since the last one.
        /// </summary>
        private static int s_urlsShown;

        public static void Main(string[] args)
        {
            // The first argument is the save folder; without one, saves go to "data" under the
            // current directory.
            Start(args.Length > 0 ? args[0] : Path.Combine(Directory.GetCurrentDirectory(), "data"));
            Console.Write(Screen());
            string line;
            // Input ends at end of stream or at a line that trims to "quit"; a blank line still
            // prints the screen again.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try
                {
                    Execute(line);
                }
                catch (Exception e)
                {
                    // Method.Invoke wraps a thrown exception in an outer one, so the inner message
                    // is shown; the loop goes on and the screen is still printed.
                    Console.WriteLine("error: " + (e.InnerException ?? e).Message);
                }
                Console.Write(Screen());
            }
        }

        /// <summary>Starts the game afresh with its saves in persistentDataPath.</summary>
        public static void Start(string persistentDataPath)
        {
            Engine.Reset();
            Application.persistentDataPath = persistentDataPath;
            // URLs opened before this start are treated as already shown.
            s_urlsShown = Application.openedURLs.Count;
            RegisterPrefabs();
            RegisterScenes();
            new GameObject("GlobalDirector").AddComponent<PixelLinkGlobalDirector>();
            // The save path, prefabs and scenes are all in place before the GlobalDirector object
            // exists; three frames then let it start before the first screen.
            Wait(0.3f);
        }

        /// <summary>Runs one command line, then a frame.</summary>
        public static void Execute(string line)
        {
            // Only spaces separate words, and repeated spaces are dropped, so "wait  1" still
            // parses.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            if (words[0] == "wait")
            {
                Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                return;
            }

            // A command is Type.Method or Type#index.Method followed by its arguments; the last
            // dot splits method from type, and a word without a dot makes Substring throw, which
            // Main prints as an error.
            int dot = words[0].LastIndexOf('.');
            var typeAndIndex = words[0].Substring(0, dot).Split('#');
            // Types are matched by short name across the two game assemblies, taking the first
            // match.
            var type = new[] { typeof(Engine).Assembly, typeof(PixelLinkGlobalDirector).Assembly }
                .SelectMany(a => a.GetTypes()).First(t => t.Name == typeAndIndex[0]);
            // Methods are matched by name only, so an overloaded name takes whichever overload
            // GetMethods lists first.
            var method = type.GetMethods().First(m => m.Name == words[0].Substring(dot + 1));
            object target = null;
            // Component types need an instance: "#n" picks the n-th match, depth-first, under the
            // scene roots, inactive objects included; without it, the first match under any active
            // object of all roots. Other types get a null target, so only static methods work for
            // them.
            if (typeof(Component).IsAssignableFrom(type))
            {
                target = typeAndIndex.Length > 1
                    ? Engine.sceneRoots.ToArray().SelectMany(r => Components(r, false)).Where(type.IsInstanceOfType).ElementAt(int.Parse(typeAndIndex[1]))
                    : Engine.roots.ToArray().SelectMany(r => Components(r, true)).First(type.IsInstanceOfType);
            }
            var parameters = method.GetParameters();
            // Parameter i reads the words from i+1 onward; Parse takes just the first of them,
            // except Vector2[], which takes all the rest. For example, "GridView.OnGridScroll
            // 10,-5" passes Vector2(10,-5).
            var args = parameters.Select((p, i) => Parse(p.ParameterType, words.Skip(i + 1).ToArray())).ToArray();
            // The call runs inside a frame, so whatever it triggers gets one frame to happen
            // before the screen is printed.
            Engine.Frame(k_frameTime, () => method.Invoke(target, args));
        }

        public static void Wait(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / k_frameTime); i++) Engine.Frame(k_frameTime);
        }

        /// <summary>Each active text as "path: text", then each URL opened since the last screen.</summary>
        public static string Screen()
        {
            var screen = new StringBuilder();
            foreach (var root in Engine.roots.ToArray()) Print(root, string.Empty, screen);
            foreach (var url in Application.openedURLs.Skip(s_urlsShown)) screen.AppendLine("URL: " + url);
            s_urlsShown = Application.openedURLs.Count;
            return screen.ToString();
        }

        private static void Print(GameObject gameObject, string path, StringBuilder screen)
        {
            // An inactive object hides its whole subtree, because the walk stops there.
            if (!gameObject.activeSelf) return;
            path += (path.Length > 0 ? "/" : string.Empty) + gameObject.name;
            var text = gameObject.GetComponent<TextMeshProUGUI>();
            // Only an enabled, non-empty TextMeshProUGUI on the object itself is printed, after
            // the slash-joined names of its ancestors, such as "Puzzle/nextButton: nextButton".
            if (text != null && text.enabled && text.text.Length > 0) screen.AppendLine(path + ": " + text.text);
            for (int i = 0; i < gameObject.transform.childCount; i++) Print(gameObject.transform.GetChild(i).gameObject, path, screen);
        }

        private static IEnumerable<Component> Components(GameObject gameObject, bool activeOnly)
        {
            // An object's components come before its children's, depth-first; with activeOnly, an
            // inactive object and everything below it are skipped.
            if (activeOnly && !gameObject.activeSelf) return Enumerable.Empty<Component>();
            var children = Enumerable.Range(0, gameObject.transform.childCount).Select(i => gameObject.transform.GetChild(i).gameObject);
            return gameObject.GetComponents<Component>().Concat(children.SelectMany(c => Components(c, activeOnly)));
        }

        /// <summary>int, float, bool, string, Vector2 as x,y; a pointer's data takes a Vector2 as its delta.</summary>
        private static object Parse(Type type, string[] words)
        {
            string word = words.FirstOrDefault();
            // A pointer event takes an optional "x,y" word as its drag delta; with no word, the
            // delta is zero.
            if (type == typeof(PointerEventData)) return new PointerEventData { delta = word == null ? Vector2.zero : ParseVector(word) };
            if (type == typeof(Vector2)) return ParseVector(word);
            if (type == typeof(Vector2[])) return words.Select(ParseVector).ToArray();
            // Anything else goes through Convert.ChangeType in the invariant culture, so "1.5" is
            // a float and "true" a bool.
            return Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
        }

        private static Vector2 ParseVector(string word)
        {
            // "3.5,-2" gives (3.5, -2); a word with fewer than two numbers throws.
            var xy = word.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return new Vector2(xy[0], xy[1]);
        }

        private static void RegisterPrefabs()
        {
            var themeButton = new GameObject("ThemeButton").AddComponent<ThemeButtonView>();
            // The locked image gets a label and is then hidden, so it only shows on screen once
            // the game activates it.
            Label(themeButton, "m_lockedImage");
            themeButton.m_lockedImage.SetActive(false);
            Engine.RegisterPrefab("Prefabs/ThemeButton", themeButton.gameObject);

            var cell = new GameObject("LinkPixCell").AddComponent<CellView>();
            Set(cell, "m_rectTransform", cell.transform);
            // Each child prefab is a bare Image object registered under its field name without the
            // "m_" prefix, for example "Prefabs/LinkPix/textPrefab", and is assigned to the cell;
            // Set destroys the object the field held before.
            foreach (var field in new[] { "m_textPrefab", "m_selectorPrefab", "m_completedPrefab", "m_highlightPrefab" })
            {
                var prefab = new GameObject(field.Substring(2));
                prefab.AddComponent<Image>();
                Engine.RegisterPrefab("Prefabs/LinkPix/" + prefab.name, prefab);
                Set(cell, field, prefab);
            }
            // Every puzzle's cells are read here to find the highest link count, so there is one
            // blank number sprite for each number up to it.
            int highestNumber = new PuzzleDataLoader().GetAllItems().Max(p => new PuzzleCellData(p.m_id).m_cellData.Max(c => c.m_numLinks));
            Set(cell, "m_numberSprites", BlankSprites(highestNumber));
            // Three selected sprites match the three image indices GridController uses, for an
            // end, a straight and a corner.
            Set(cell, "m_selectedSprites", BlankSprites(3));
            Set(cell, "m_selectedHighlightSprites", BlankSprites(3));
            Engine.RegisterPrefab("Prefabs/LinkPix/LinkPixCell", cell.gameObject);
        }

        private static void RegisterScenes()
        {
            Engine.RegisterScene(SceneIdentifiers.k_mainMenu, () =>
            {
                var view = new GameObject("MainMenu").AddComponent<MainMenuLocalDirector>().GetComponentInChildren<MainMenuView>();
                string[] menus = { "m_rootOptionsMenu", "m_optionsMenu", "m_exitOptionsButton", "m_prevOptionsButton", "m_creditsMenu", "m_powerupMenu", "m_settingsMenu" };
                // The seven menus get labels and start hidden, so they show only when the game
                // opens them; the debug holder and audio texts get labels but keep their state.
                Label(view, menus.Concat(new[] { "m_debugHolder", "m_audioOnText", "m_audioOffText" }).ToArray());
                foreach (var menu in menus) Get<GameObject>(view, menu).SetActive(false);
                // The purchase texts are empty labels under their menus, three for credits and two
                // for hints, and stay off the screen until the game fills them.
                view.m_creditPurchaseText = Labels(Get<GameObject>(view, "m_creditsMenu"), 3);
                view.m_hintPurchaseText = Labels(Get<GameObject>(view, "m_powerupMenu"), 2);
                view.m_rewardedAd.m_currency = "credits";
                view.m_rewardedAd.m_amount = 25;
                // The hint ad pays out in the currency named after PowerupType.Hint, the same name
                // PowerupController reads its balance under.
                view.m_hintRewardedAd.m_currency = PowerupType.Hint.ToString();
                view.m_hintRewardedAd.m_amount = 3;
            });

            Engine.RegisterScene(SceneIdentifiers.k_theme, () => new GameObject("Theme").AddComponent<ThemeLocalDirector>());

            Engine.RegisterScene(SceneIdentifiers.k_puzzle, () =>
            {
                var director = new GameObject("Puzzle").AddComponent<PuzzleLocalDirector>();
                director.m_cellPoolView.m_poolSize = 4050;
                // The pool size and cell prefab are set while the scene is built, and
                // PuzzleLocalDirector's start reads the prefab when it preloads the pool.
                Set(director.m_cellPoolView, "m_cellPrefab", Resources.Load<GameObject>("Prefabs/LinkPix/LinkPixCell"));
                var view = director.GetComponentInChildren<PuzzleView>();
                Set(view, "m_puzzleScrollRect", view.m_gridView.m_scrollRect);
                Set(view, "m_puzzleGridTransform", view.m_gridView.transform);
                // The scroll listener is wired here, as the scene file would wire it.
                view.m_gridView.m_scrollRect.onValueChanged.AddListener(view.OnScrollValueChanged);
                view.m_creditsMenuView.m_creditPurchaseText = Labels(view.m_creditsMenuView.gameObject, 3);
                // These panels and buttons get labels with their names, so the screen shows when
                // each is active.
                Label(view, "m_hintOverlay", "m_tutorialButton", "m_puzzleCompletePanel", "m_bestTimeBadge", "m_nextButton", "m_quitButton", "m_stickerUnlockedPanel");
            });
        }

        /// <summary>Gives each named object of the view a label with its name, so the screen shows it.</summary>
        private static void Label(object view, params string[] fields)
        {
            foreach (var field in fields)
            {
                var value = Get<Object>(view, field);
                // A field may hold either a GameObject or a Component, and the label goes on the
                // object it names; a field holding anything else throws.
                var gameObject = value as GameObject ?? ((Component)value).gameObject;
                gameObject.AddComponent<TextMeshProUGUI>().text = field.Substring(2);
            }
        }

        /// <summary>
        /// Creates count empty labels under parent; Print skips empty text, so they appear only
        /// once something sets them.
        /// </summary>
        private static List<TextMeshProUGUI> Labels(GameObject parent, int count)
        {
            return Enumerable.Range(0, count).Select(i =>
            {
                var label = new GameObject("Label" + i).AddComponent<TextMeshProUGUI>();
                label.transform.SetParent(parent.transform, false);
                return label;
            }).ToList();
        }

        private static List<Sprite> BlankSprites(int count)
        {
            // The same blank sprite fills every slot.
            return Enumerable.Range(0, count).Select(i => Resources.Load<Sprite>("Images/Blank")).ToList();
        }

        private static T Get<T>(object target, string field) where T : class
        {
            // Only fields declared on or visible from the runtime type are found, public or not;
            // an unknown name leaves GetField null and throws here.
            return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target) as T;
        }

        /// <summary>Sets a field as the scene file would, removing the default child it held.</summary>
        private static void Set(object target, string field, object value)
        {
            var info = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var old = info.GetValue(target);
            // The old value is destroyed only when it is a Component (its whole GameObject) or a
            // GameObject; any other value is simply replaced.
            if (old is Component component) Object.Destroy(component.gameObject);
            else if (old is GameObject gameObject) Object.Destroy(gameObject);
            info.SetValue(target, value);
        }
    }
}
