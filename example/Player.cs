/*
 * Drives the game from typed command lines. Run splits each line into a verb and its arguments,
 * and finds a target by matching a slash path against the active objects under the root. It then
 * either sets a UI control's value directly, calls a public method found by reflection, or
 * advances time through Engine.Frame in fixed steps. Show prints the active hierarchy as an
 * indented tree, then the music state and only the effect clips played since the previous Show.
 * HasQuit is set by the quit command or by Application.quitting, and Program stops reading lines
 * once it is true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Zensator;
using Zensator.DinoHatchery;

namespace Example
{
    /// <summary>
    /// Plays the engine's part for a player: runs frames at 30 a second, takes typed commands as
    /// the player's clicks and prints what the screen shows.
    /// </summary>
    public class Player
    {
        /// <summary>
        /// Fixed step given to every Engine.Frame call; Wait turns a duration into a whole number
        /// of these steps.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        private readonly GameObject _root;
        private readonly TextWriter _out;
        /// <summary>
        /// How many entries of the effect source's Played list an earlier Show has already
        /// reported.
        /// </summary>
        private int _shownEffects;

        public bool HasQuit { get; private set; }

        public Player(GameObject root, TextWriter output)
        {
            _root = root;
            _out = output;
            // An application quit raised from inside the game ends the command loop just as the
            // quit command does.
            Application.quitting += () => HasQuit = true;
        }

        public void Wait(float seconds)
        {
            // Rounds to the nearest frame count: 0.1 s gives 3 frames, 0.01 s gives 0, so nothing
            // runs, and a negative time also runs none.
            for (int i = (int)Math.Round(seconds / FrameTime); 0 < i; i--)
            {
                Engine.Frame(FrameTime);
            }
        }

        /// <summary>Runs one command line; an unknown object or method is said and the run goes on.</summary>
        public void Run(string line)
        {
            // Echoes each command so the output reads as a transcript.
            _out.WriteLine("> " + line);
            // At most three words, the third keeping any further spaces: "click Root/Button
            // OnValue 5" gives "click", "Root/Button" and "OnValue 5".
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            // Everything after the first space of the trimmed line; only wait reads it, so "wait
            // 1.5" yields "1.5".
            var rest = words.Length > 1 ? line.Trim().Substring(line.Trim().IndexOf(' ') + 1) : "";
            switch (words[0])
            {
                case "wait":
                    // Invariant culture makes "1.5" parse the same under any machine locale.
                    Wait(float.Parse(rest, CultureInfo.InvariantCulture));
                    break;
                case "click":
                    if (words.Length < 3) { _out.WriteLine("usage: click PATH METHOD [ARG]"); break; }
                    // Splits the method name from an optional argument, which may itself contain
                    // spaces.
                    var args = words[2].Split(' ', 2);
                    click(words[1], args[0], args.Length > 1 ? args[1] : null);
                    break;
                case "type":
                    // With no text given, the field is cleared.
                    with<InputField>(words[1], field => field.text = words.Length > 2 ? words[2] : "");
                    break;
                case "toggle":
                    // Any state word other than "on", or none at all, turns the toggle off.
                    with<Toggle>(words[1], toggle => toggle.isOn = words.Length > 2 && words[2] == "on");
                    break;
                case "slide":
                    with<Slider>(words[1], slider => slider.value = float.Parse(words[2], CultureInfo.InvariantCulture));
                    break;
                case "show":
                    Show(words.Length > 1 ? words[1] : null);
                    break;
                case "quit":
                    HasQuit = true;
                    break;
                default:
                    _out.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }

        /// <summary>The first active object whose path ends with the given names (a number is a child's index).</summary>
        public GameObject Find(string path)
        {
            var wanted = path.Split('/');
            // Searches in pre-order (a parent before its children, earlier siblings before later
            // ones), so the first match in that order wins.
            return active(_root).FirstOrDefault(go => matches(go, wanted));
        }

        private static bool matches(GameObject go, string[] wanted)
        {
            // Walks up from the object while reading the segments from the last one back, so
            // "Popup_Login/1" matches the second child of any object named Popup_Login; a path
            // longer than the object's ancestry fails once t runs out.
            var t = go.transform;
            for (int i = wanted.Length - 1; 0 <= i; i--, t = t.parent)
            {
                if (t is null) return false;
                // An object with no parent gets -1; any other object's index is its position among
                // its parent's children.
                var index = t.parent is null ? -1 : Enumerable.Range(0, t.parent.childCount).First(n => t.parent.GetChild(n) == t);
                if (wanted[i] != t.gameObject.name && wanted[i] != index.ToString()) return false;
            }
            return true;
        }

        private static IEnumerable<GameObject> active(GameObject go)
        {
            // An inactive object hides its whole subtree, so children of a hidden object are never
            // found even if they are active themselves.
            if (!go.activeSelf) yield break;
            yield return go;
            for (int i = 0; i < go.transform.childCount; i++)
            {
                foreach (var found in active(go.transform.GetChild(i).gameObject)) yield return found;
            }
        }

        private void with<T>(string path, Action<T> action)
        {
            var go = Find(path);
            // Nothing found and a missing T both end in the message below.
            var component = go == null ? default : go.GetComponent<T>();
            if (component == null)
            {
                _out.WriteLine($"no active {typeof(T).Name} at {path}");
                return;
            }
            action(component);
        }

        private void click(string path, string methodName, string arg)
        {
            var go = Find(path);
            if (go == null)
            {
                _out.WriteLine("no active object " + path);
                return;
            }
            // Only the MonoBehaviours on the object itself, in component order; components on its
            // children are filtered out.
            foreach (var component in go.GetComponentsInChildren<MonoBehaviour>().Where(c => c.gameObject == go))
            {
                // The parameter count must match: zero when no argument is given, one otherwise.
                var method = component.GetType().GetMethods().FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == (arg == null ? 0 : 1));
                if (method == null) continue;
                // Converts the argument text to the parameter's type, so "3" becomes an int 3 for
                // an int parameter.
                var args = arg == null ? null : new[] { Convert.ChangeType(arg, method.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
                try
                {
                    method.Invoke(component, args);
                }
                catch (TargetInvocationException e)
                {
                    // An exception thrown by the called method is logged with its real cause and
                    // the run goes on.
                    Debug.LogException(e.InnerException);
                }
                // Stops after the first matching method, so at most one call is made per click.
                return;
            }
            _out.WriteLine($"no method {methodName} on {path}");
        }

        /// <summary>Prints the active objects with what a player sees of them, then the sound.</summary>
        public void Show(string path = null)
        {
            // With no path, printing starts from the scene root.
            var start = path == null ? _root : Find(path);
            if (start == null)
            {
                _out.WriteLine("no active object " + path);
                return;
            }
            print(start, 0);
            var sound = JSoundManager.Instance;
            var bgm = sound.BGMSource;
            // Names only the clips past the count remembered at the last Show.
            var played = sound.EffectSource.Played.Skip(_shownEffects).Select(c => c.name).ToArray();
            // Remembers how far this Show has reported for the next call.
            _shownEffects = sound.EffectSource.Played.Count;
            // Prints, for example: sound: BGM "Lobby" looping pitch 1; effects played: none.
            _out.WriteLine($"sound: BGM \"{bgm.clip?.name}\"{(bgm.loop ? " looping" : "")} pitch {bgm.pitch:0.##}{(bgm.mute ? " muted" : "")}"
                + $"{(sound.EffectSource.mute ? ", effects muted" : "")}; effects played: {(played.Length == 0 ? "none" : string.Join(", ", played))}");
        }

        private void print(GameObject go, int depth)
        {
            // Inactive objects and their whole subtrees are left out of the tree.
            if (!go.activeSelf) return;
            var block = go.GetComponent<DhStageQuizBlock>();
            _out.WriteLine(new string(' ', depth * 2) + go.name + (block != null ? describe(block) : describe(go)));
            // A quiz block's describe already reads its glyph children, so they are not printed
            // again as lines of their own.
            if (block != null) return;
            for (int i = 0; i < go.transform.childCount; i++)
            {
                print(go.transform.GetChild(i).gameObject, depth + 1);
            }
        }

        private static string describe(GameObject go)
        {
            var parts = new List<string>();
            var text = go.GetComponent<Text>();
            // For a Text in opaque white, color returns "", so the line shows just ": \"Start\""
            // once the empty parts are removed below.
            if (text != null) parts.AddRange(new[] { $"\"{text.text}\"", color(text.color) });
            var image = go.GetComponent<Image>();
            if (image != null)
            {
                if (image.sprite != null) parts.Add("sprite " + image.sprite.name);
                parts.Add(color(image.color));
                // Fill is listed only when the image is partly filled.
                if (image.fillAmount < 1f) parts.Add($"fill {image.fillAmount:0.##}");
            }
            var input = go.GetComponent<InputField>();
            if (input != null) parts.Add($"[{input.shownText}]");
            var toggle = go.GetComponent<Toggle>();
            if (toggle != null) parts.Add(toggle.isOn ? "on" : "off");
            var slider = go.GetComponent<Slider>();
            if (slider != null) parts.Add($"value {slider.value:0.##}");
            var button = go.GetComponent<Button>();
            if (button != null && !button.interactable) parts.Add("not interactable");
            if (go.GetComponent<DhPaint>() != null) parts.Add($"y {((RectTransform)go.transform).anchoredPosition.y:0.#}");
            // Drops the empty strings that color returns for opaque white.
            parts.RemoveAll(string.IsNullOrEmpty);
            return parts.Count == 0 ? "" : ": " + string.Join(", ", parts);
        }

        private static string color(Color c)
        {
            // Opaque white yields nothing. Other colours become #RRGGBB, each channel multiplied
            // by 255 and truncated; alpha is added when below 1, so Color(1,0,0,0.5) prints
            // "#FF0000 alpha 0.5" and Color(1,1,1,0.5) prints "alpha 0.5" after Trim.
            var rgb = c.r == 1f && c.g == 1f && c.b == 1f ? "" : $"#{(int)(c.r * 255):X2}{(int)(c.g * 255):X2}{(int)(c.b * 255):X2}";
            return (rgb + (c.a < 1f ? $" alpha {c.a:0.##}" : "")).Trim();
        }

        /// <summary>A quiz block: its glyphs read row by row, left to right, and its state.</summary>
        private static string describe(DhStageQuizBlock block)
        {
            var states = new List<string>();
            if (block.IsBack) states.Add("face down");
            else states.Add("face \"" + Face(block) + "\"");
            if (block.IsSelected) states.Add("selected");
            if (block.IsAnswer) states.Add("answered");
            // Trap and ice come from whether their images are active, not from a flag on the
            // block.
            if (block.TrapFrameImage.gameObject.activeSelf) states.Add("trap");
            if (block.IceImage.gameObject.activeSelf) states.Add("ice");
            if (block.IsShowHint) states.Add("hint");
            return ": " + string.Join(", ", states);
        }

        /// <summary>The glyphs on the block's face: upper, middle and lower rows joined by " / ".</summary>
        public static string Face(DhStageQuizBlock block)
        {
            // The row is the sign of the negated y: a glyph above the centre gets -1, one at y 0
            // gets 0 and one below gets 1, so ordering by that key reads the rows upper, middle,
            // lower. "(Clone)" is stripped from names left by instantiation.
            var glyphs = Enumerable.Range(0, block.FontRoot.transform.childCount)
                .Select(i => (RectTransform)block.FontRoot.transform.GetChild(i))
                .Select(r => (row: Math.Sign(-r.anchoredPosition.y), x: r.anchoredPosition.x, glyph: r.gameObject.name.Replace("(Clone)", "")))
                .ToArray();
            // Glyph "1" at (-20,30), "2" at (0,0) and "3" at (0,-30) give "1 / 2 / 3"; glyphs
            // sharing a row join left to right by x.
            var rows = glyphs.GroupBy(g => g.row).OrderBy(g => g.Key)
                .Select(row => string.Concat(row.OrderBy(g => g.x).Select(g => g.glyph)));
            return string.Join(" / ", rows);
        }
    }
}
