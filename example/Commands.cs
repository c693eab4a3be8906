// The typed commands of the example program: show, click, toggle, key, drag, wait, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace stick.example
{
    /// <summary>
    /// Parses one typed line, acts on the loaded scene, and writes what happened to output.
    /// </summary>
    public class Commands
    {
        readonly TextWriter output;

        public Commands(TextWriter output)
        {
            this.output = output;
        }

        /// <summary>
        /// Runs one command line; every command but wait and quit then runs a frame. A scene that
        /// has just been loaded gets its first frame before the next command, as on a screen.
        /// </summary>
        public void Run(string line)
        {
            try
            {
                Execute(line);
            }
            catch (CommandError e)
            {
                // Command faults go to output as part of the transcript, not to the error stream.
                output.WriteLine(e.Message);
            }
            catch (Exception e)
            {
                // As Unity's event system does, a script's exception is logged and the game goes on.
                Console.Error.WriteLine(e is System.Reflection.TargetInvocationException ? e.InnerException : e);
                // After a script's exception a frame runs, whichever command threw.
                Engine.Frame(Program.FrameTime);
            }
            // The loop stops on a quit request, so a quit during a scene load cannot loop forever.
            while (Engine.SceneJustLoaded && !Engine.QuitRequested)
                Engine.Frame(Program.FrameTime);
        }

        void Execute(string line)
        {
            // The line is split at the first space only, so the rest keeps its inner spaces, as in
            // "Bip002 L Thigh". A blank line gives no words.
            string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are not echoed and run no frame.
            if (words.Length == 0 || words[0].StartsWith("#"))
                return;
            output.WriteLine("> " + line.Trim());
            string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
            // show, key, wait, quit and unknown commands return without the frame below. click,
            // toggle, set and drag break out of the switch to run it.
            switch (words[0])
            {
                case "show":
                    Show(rest);
                    return;
                case "click":
                    Click(rest);
                    break;
                case "toggle":
                    Toggle(rest);
                    break;
                case "set":
                    Set(rest);
                    break;
                case "key":
                    Key(rest);
                    return;
                case "drag":
                    Drag(rest);
                    break;
                case "wait":
                    Program.Wait(Number(rest));
                    return;
                case "quit":
                    Application.Quit();
                    return;
                default:
                    output.WriteLine("unknown command: " + words[0] + " (show, click, toggle, set, key, drag, wait, quit)");
                    return;
            }
            Engine.Frame(Program.FrameTime);
        }

        /// <summary>A fault in the typed command itself, such as a bad number.</summary>
        class CommandError : Exception
        {
            public CommandError(string message) : base(message) { }
        }

        static float Number(string text)
        {
            // With the invariant culture, "0.5" parses the same everywhere, and "1,5" fails as a
            // number.
            if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                throw new CommandError("not a number: " + text);
            return value;
        }

        /// <summary>
        /// An active object by its path of names from a root, such as "Canvas/panel_main/btnStart";
        /// "name[i]" is the i-th (from 0) of the siblings of that name, as show prints them.
        /// </summary>
        public static GameObject Find(string path)
        {
            // The search starts from the active root objects.
            var level = new List<Transform>();
            foreach (GameObject go in Engine.AllLiveObjects())
            {
                if (go.transform.parent == null && go.activeInHierarchy)
                    level.Add(go.transform);
            }
            Transform found = null;
            foreach (string part in path.Split('/'))
            {
                string name = part;
                int index = 0;
                int open = part.LastIndexOf('[');
                // open > 0 requires a name before the bracket. If the bracket does not hold an
                // int, the whole part, brackets included, is the name and index falls back to 0.
                if (open > 0 && part.EndsWith("]") && int.TryParse(part.Substring(open + 1, part.Length - open - 2), out index))
                    name = part.Substring(0, open);
                // The index counts every sibling with that name, inactive ones too, just as PathOf
                // does. An index past the end gives null.
                found = level.FindAll(t => t.name == name).ElementAtOrDefault(index);
                // An inactive object at any step ends the search with null.
                if (found == null || !found.gameObject.activeInHierarchy)
                    return null;
                level = new List<Transform>();
                foreach (Transform child in found)
                    level.Add(child);
            }
            return found == null ? null : found.gameObject;
        }

        GameObject FindOrSay(string path)
        {
            GameObject go = Find(path);
            if (go == null)
                output.WriteLine("no active object " + path);
            return go;
        }

        /// <summary>
        /// Builds the path that Find reads back. A suffix is added only when more than one sibling
        /// shares the name: three "btn" siblings print as btn[0], btn[1] and btn[2], and a lone one
        /// as plain btn.
        /// </summary>
        static string PathOf(Transform t)
        {
            string name = t.name;
            if (t.parent != null)
            {
                int same = 0, index = 0;
                foreach (Transform sibling in t.parent)
                {
                    if (sibling == t)
                        index = same;
                    if (sibling.name == t.name)
                        same++;
                }
                // Roots never get an index, so of two roots with the same name, Find reaches only
                // the first.
                if (same > 1)
                    name += "[" + index + "]";
            }
            return t.parent == null ? name : PathOf(t.parent) + "/" + name;
        }

        /// <summary>
        /// What a player would read: active texts, buttons and whether they can be pressed, toggles, labels;
        /// for a PATH also its position and the floats on its renderer's material.
        /// </summary>
        void Show(string path)
        {
            var roots = new List<GameObject>();
            if (path.Length > 0)
            {
                GameObject go = FindOrSay(path);
                if (go == null)
                    return;
                roots.Add(go);
                RectTransform rect = go.transform as RectTransform;
                // UI objects report their anchored position; other objects report their world
                // position.
                output.WriteLine("[position] " + path + ": " + (rect != null ? rect.anchoredPosition.ToString() : go.transform.position.ToString()));
                Renderer renderer = go.GetComponent<Renderer>();
                if (renderer != null)
                {
                    foreach (var value in Engine.MaterialFloats(renderer))
                        output.WriteLine("[material] " + path + ": " + value.Key + " " + value.Value.ToString("0.###", CultureInfo.InvariantCulture));
                }
            }
            else
            {
                foreach (GameObject go in Engine.AllLiveObjects())
                {
                    if (go.transform.parent == null && go.activeInHierarchy)
                        roots.Add(go);
                }
            }
            foreach (GameObject root in roots)
                ShowTree(root.transform);
            foreach (var label in Engine.GuiLabels)
                output.WriteLine("[label] " + label.Value);
            // The camera is listed only for a full show with no path.
            if (path.Length == 0 && Camera.main != null)
                output.WriteLine("[camera] " + Camera.main.transform.position);
        }

        void ShowTree(Transform t)
        {
            // An inactive object hides its whole subtree.
            if (!t.gameObject.activeInHierarchy)
                return;
            string path = PathOf(t);
            Text text = t.GetComponent<Text>();
            // Empty texts are skipped, and newlines become spaces so that each item stays on one
            // line.
            if (text != null && text.isActiveAndEnabled && text.text.Length > 0)
                output.WriteLine("[text] " + path + ": " + text.text.Replace("\n", " "));
            Button button = t.GetComponent<Button>();
            if (button != null && button.isActiveAndEnabled)
                output.WriteLine("[button] " + path + (button.interactable ? string.Empty : " (disabled)"));
            UnityEngine.UI.Toggle toggle = t.GetComponent<UnityEngine.UI.Toggle>();
            if (toggle != null && toggle.isActiveAndEnabled)
                output.WriteLine("[toggle] " + path + ": " + (toggle.isOn ? "on" : "off"));
            InputField input = t.GetComponent<InputField>();
            if (input != null && input.isActiveAndEnabled)
                output.WriteLine("[input] " + path + ": " + input.text);
            Dropdown dropdown = t.GetComponent<Dropdown>();
            if (dropdown != null && dropdown.isActiveAndEnabled)
                output.WriteLine("[dropdown] " + path + ": " + dropdown.value + " of " + string.Join(", ", dropdown.options));
            foreach (Transform child in t)
                ShowTree(child);
        }

        void Click(string path)
        {
            GameObject go = FindOrSay(path);
            if (go == null)
                return;
            Button button = go.GetComponent<Button>();
            if (button == null)
                output.WriteLine("no button at " + path);
            else if (!button.IsInteractable())
                output.WriteLine("button " + path + " cannot be pressed");
            else
                button.onClick.Invoke();
        }

        void Toggle(string path)
        {
            GameObject go = FindOrSay(path);
            if (go == null)
                return;
            UnityEngine.UI.Toggle toggle = go.GetComponent<UnityEngine.UI.Toggle>();
            if (toggle == null)
                output.WriteLine("no toggle at " + path);
            else if (!toggle.IsInteractable())
                output.WriteLine("toggle " + path + " cannot be switched");
            else
                toggle.isOn = !toggle.isOn;
        }

        /// <summary>Types the text into an input field, or chooses the option at that index of a dropdown.</summary>
        void Set(string rest)
        {
            // The split is at the last space, so the path may contain spaces but the value cannot.
            // For example, "set Canvas/test_screen/input_row 3".
            int space = rest.LastIndexOf(' ');
            GameObject go = space < 0 ? null : FindOrSay(rest.Substring(0, space));
            if (go == null)
                return;
            string value = rest.Substring(space + 1);
            if (go.GetComponent<InputField>() != null)
                go.GetComponent<InputField>().text = value;
            else if (go.GetComponent<Dropdown>() != null)
            {
                Dropdown dropdown = go.GetComponent<Dropdown>();
                // The index must lie between 0 and options.Count - 1.
                if (!int.TryParse(value, out int index) || index < 0 || index >= dropdown.options.Count)
                    throw new CommandError("no option " + value + " in " + rest.Substring(0, space));
                // Assigning value raises the dropdown's onValueChanged.
                dropdown.value = index;
            }
            else
                output.WriteLine("no input field or dropdown at " + rest.Substring(0, space));
        }

        /// <summary>Holds the key for that game time (one frame if none), releases it, then runs a frame.</summary>
        void Key(string rest)
        {
            string[] parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || !Enum.TryParse(parts[0], out KeyCode key))
            {
                output.WriteLine("unknown key: " + rest + " (" + string.Join(", ", Enum.GetNames(typeof(KeyCode))) + ")");
                return;
            }
            // Without a time, the key is held for one frame time.
            float seconds = parts.Length > 1 ? Number(parts[1]) : Program.FrameTime;
            Engine.PressKey(key);
            Program.Wait(seconds);
            // The key is released after the wait, and the frame that follows is the first one in
            // which it is up.
            Engine.ReleaseKey(key);
            Engine.Frame(Program.FrameTime);
        }

        /// <summary>A drag from the middle of the screen DX pixels to the right.</summary>
        void Drag(string rest)
        {
            int space = rest.LastIndexOf(' ');
            GameObject go = space < 0 ? null : FindOrSay(rest.Substring(0, space));
            if (go == null)
                return;
            float dx = Number(rest.Substring(space + 1));
            // Integer division: a width of 1281 gives x = 640.
            var start = new Vector2(Screen.width / 2, Screen.height / 2);
            var data = new PointerEventData { position = start, delta = Vector2.zero };
            // Each handler is optional; a missing one is skipped. Begin starts at the middle with
            // a zero delta.
            go.GetComponent<IBeginDragHandler>()?.OnBeginDrag(data);
            data.position = start + new Vector2(dx, 0);
            data.delta = new Vector2(dx, 0);
            // OnDrag and OnEndDrag get the same data: the whole dx in one step, ending at start +
            // dx.
            go.GetComponent<IDragHandler>()?.OnDrag(data);
            go.GetComponent<IEndDragHandler>()?.OnEndDrag(data);
        }
    }
}
