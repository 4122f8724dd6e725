/*
 * Drives a running scene from text commands. The constructor resets Engine and InputHost, chains
 * InputHost.EndFrame onto Engine.FrameEnded, loads scene 0 and steps once; after that Do runs one
 * command line per call. Each input command does one or both of two things: it feeds raw pointer,
 * touch, scroll or key state to InputHost, or it sends UI events straight through ExecuteEvents.
 * It then advances the engine with Engine.Step or Engine.Run so the scene reacts before the next
 * command. Find resolves objects by name for the commands, and Show and ShowObject print the
 * scene's texts, fills and layout as the reply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>The host's part: registers the scenes, starts on scene 0 and runs the commands of a player.</summary>
    public sealed class Host
    {
        /// <summary>
        /// Screen centre, read once when the type is first used; drags and pinches start here, so a
        /// later change of screen size does not move it. On a 1920 by 1080 screen it is (960, 540).
        /// </summary>
        private static readonly Vector2 Centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
        /// <summary>
        /// The length in pixels of the drag vector a swipe uses.
        /// </summary>
        public const float SwipeDistance = 600f;

        /// <summary>
        /// Order matters. Both hosts are reset before anything is wired. EndFrame is subscribed
        /// before the first Step so every frame, the first included, reaches the input host. The
        /// save folder is set before scenes load, so code reading persistentDataPath at start sees
        /// it. The last Step runs scene 0's first frame.
        /// </summary>
        public Host(string saveFolder, bool paceToWallClock)
        {
            Engine.Reset();
            InputHost.Reset();
            Engine.PaceToWallClock = paceToWallClock;
            Engine.FrameEnded += InputHost.EndFrame;
            Application.persistentDataPath = saveFolder;
            Scenes.Register();
            SceneManager.LoadScene(0);
            Engine.Step();
        }

        /// <summary>
        /// Returns the reply text, which is empty for commands that only act. Words split on runs
        /// of spaces, so "tap  Play   Button" gives the name "Play Button". Commands that read
        /// words[1] or words[2] need those words present, and numeric wherever Number parses them.
        /// </summary>
        public string Do(string line)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            string rest = string.Join(" ", words.Skip(1));
            switch (words[0])
            {
                case "show":
                    return words.Length == 1 ? Show() : ShowObject(rest);
                case "swipe":
                    // Screen up is positive y, so "swipe up" drags from the centre to 600 pixels
                    // above it; any other word throws before input is touched.
                    Vector2 direction = rest switch { "left" => -Vector2.right, "right" => Vector2.right, "up" => Vector2.up, "down" => -Vector2.up, _ => throw new ArgumentException("swipe left/right/up/down") };
                    Drag(direction * SwipeDistance);
                    return "";
                case "drag":
                    Drag(new Vector2(Number(words[1]), Number(words[2])));
                    return "";
                case "tap":
                    // Exactly two numeric words tap a screen point, so "tap 300 200" hits whatever
                    // is topmost there. Anything else is taken as an object name, including a
                    // single number or a name of several words.
                    if (words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x) && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)) TapAt(new Vector2(x, y));
                    else Tap(rest);
                    return "";
                case "hover":
                    // Hover and leave only send UI events to the named object and its parents,
                    // positioned at the object's centre; the raw pointer is not moved.
                    ExecuteEvents.ExecuteHierarchy(Find(rest), Pointer(Find(rest)), ExecuteEvents.pointerEnterHandler);
                    Engine.Step();
                    return "";
                case "leave":
                    ExecuteEvents.ExecuteHierarchy(Find(rest), Pointer(Find(rest)), ExecuteEvents.pointerExitHandler);
                    Engine.Step();
                    return "";
                case "scroll":
                    // Scrolls vertically only; the word is the y amount.
                    InputHost.Scroll(new Vector2(0f, Number(words[1])));
                    Engine.Step();
                    return "";
                case "pinch":
                    Pinch(Number(words[1]));
                    return "";
                case "key":
                    // The word becomes an Input System control path, with "esc" as a shorthand:
                    // "key esc" presses <Keyboard>/escape and "key space" presses
                    // <Keyboard>/space.
                    InputHost.PressKey("<Keyboard>/" + (rest == "esc" ? "escape" : rest));
                    Engine.Step();
                    return "";
                case "slide":
                    // Sets the slider value directly instead of dragging its handle; the name is a
                    // single word here, so it cannot contain spaces.
                    Find(words[1]).GetComponent<Slider>().value = Number(words[2]);
                    Engine.Step();
                    return "";
                case "wait":
                    // The number goes straight to Engine.Run, the same call Drag makes after
                    // releasing.
                    Engine.Run(Number(words[1]));
                    return "";
                case "menu":
                    ContextMenu(words[1], words[2]);
                    return "";
                default:
                    return "unknown command: " + words[0] + "\n";
            }
        }

        /// <summary>
        /// Invariant culture keeps "0.5" meaning one half whatever the machine's locale; text that
        /// is not a number throws FormatException.
        /// </summary>
        private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

        /// <summary>The first active object of that name, depth-first through the scene.</summary>
        public static GameObject Find(string name)
        {
            // When several active objects share a name, whichever the search yields first is used.
            // A miss throws instead of returning null, so the command fails with the name in its
            // message.
            GameObject go = Object.FindObjectsByType<Transform>(FindObjectsInactive.Exclude).Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
            return go ?? throw new ArgumentException("no active object named " + name);
        }

        private static Vector2 ScreenPoint(GameObject go)
        {
            // For UI the centre is the midpoint of the bottom-left and top-right world corners,
            // e.g. corners (100, 50) and (300, 150) give (200, 100); other objects use their
            // transform position.
            if (go.transform is RectTransform rt)
            {
                Vector3[] corners = new Vector3[4];
                rt.GetWorldCorners(corners);
                return (corners[0] + corners[2]) / 2f;
            }
            return go.transform.position;
        }

        /// <summary>
        /// Event data for ExecuteEvents, with only its position set, at the object's centre.
        /// </summary>
        private static PointerEventData Pointer(GameObject go)
        {
            Vector2 point = ScreenPoint(go);
            return new PointerEventData(EventSystem.current) { position = point };
        }

        /// <summary>
        /// Presses at the centre, moves in 20 equal steps and releases at centre plus delta. The
        /// release set before the press makes the press a fresh edge even if the pointer was left
        /// down. For a right swipe of 600 the pointer moves 30 pixels a frame, and Run(1f) then
        /// keeps the engine going after release.
        /// </summary>
        private static void Drag(Vector2 delta)
        {
            const int frames = 20;
            InputHost.SetPointer(Centre, false);
            InputHost.SetPointer(Centre, true);
            Engine.Step();
            for (int i = 1; i <= frames; i++)
            {
                InputHost.SetPointer(Centre + delta * i / frames, true);
                Engine.Step();
            }
            InputHost.SetPointer(Centre + delta, false);
            Engine.Run(1f);
        }

        private static void Tap(string name)
        {
            GameObject go = Find(name);
            Tap(go, Pointer(go));
        }

        /// <summary>A tap at a screen point lands on the topmost raycast target there, as a finger's does.</summary>
        private static void TapAt(Vector2 point)
        {
            PointerEventData data = new PointerEventData(EventSystem.current) { position = point };
            List<RaycastResult> hits = new List<RaycastResult>();
            // RaycastAll sorts its hits with the topmost target first, which is why the first hit
            // is taken; with no hit, null is passed on as the target.
            EventSystem.current.RaycastAll(data, hits);
            Tap(hits.Count > 0 ? hits[0].gameObject : null, data);
        }

        /// <summary>
        /// Drives both layers of input: raw pointer state for code that polls the Input System, and
        /// pointer events for UI handlers. Down comes one frame before up and click, so code
        /// reacting to the press sees it held for a frame.
        /// </summary>
        private static void Tap(GameObject go, PointerEventData data)
        {
            InputHost.SetPointer(data.position, false);
            InputHost.SetPointer(data.position, true);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            Engine.Step();
            InputHost.SetPointer(data.position, false);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler);
            Engine.Step();
        }

        /// <summary>
        /// Two touches start 200 pixels apart across the centre. Over 10 frames their half-distance
        /// moves from 100 to 100 times factor, so factor 2 ends 400 apart and factor 0.5 ends 100
        /// apart. The second touch lifts before the pointer, in the same frame.
        /// </summary>
        private static void Pinch(float factor)
        {
            const int frames = 10;
            const float start = 100f;
            InputHost.SetPointer(Centre - new Vector2(start, 0f), true);
            InputHost.SetSecondTouch(Centre + new Vector2(start, 0f), true);
            Engine.Step();
            for (int i = 1; i <= frames; i++)
            {
                // i / frames runs 0.1 to 1, so the last loop frame is already at the final spread.
                float half = start * Mathf.Lerp(1f, factor, i / (float)frames);
                InputHost.SetPointer(Centre - new Vector2(half, 0f), true);
                InputHost.SetSecondTouch(Centre + new Vector2(half, 0f), true);
                Engine.Step();
            }
            InputHost.SetSecondTouch(Centre + new Vector2(start * factor, 0f), false);
            InputHost.SetPointer(Centre - new Vector2(start * factor, 0f), false);
            Engine.Step();
        }

        private static void ContextMenu(string objectName, string method)
        {
            // Unlike Find, this search includes inactive objects, so context methods can run on
            // hidden ones too.
            GameObject go = Object.FindObjectsByType<Transform>(FindObjectsInactive.Include).Select(t => t.gameObject).FirstOrDefault(g => g.name == objectName) ?? throw new ArgumentException("no object named " + objectName);
            foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
            {
                // Looks at public and private instance methods, but only one carrying the
                // ContextMenu attribute counts. The first component that has one is invoked with
                // no arguments, and the search stops.
                MethodInfo m = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m != null && m.IsDefined(typeof(UnityEngine.ContextMenu)))
                {
                    m.Invoke(behaviour, null);
                    return;
                }
            }
            throw new ArgumentException("no context menu " + method + " on " + objectName);
        }

        /// <summary>Every active, non-empty text and every active filled image's fill amount, by object name.</summary>
        public static string Show()
        {
            StringBuilder text = new StringBuilder();
            // Covers active components only. Newlines inside a text become " / " to keep one line
            // per object, giving lines such as "Title: Hello / World" or "Bar: fill 0.50".
            foreach (Component c in Object.FindObjectsByType<Component>(FindObjectsInactive.Exclude))
            {
                if (c is TMP_Text t && !string.IsNullOrEmpty(t.text)) text.Append(c.name).Append(": ").Append(t.text.Replace("\n", " / ")).Append('\n');
                else if (c is Image image && image.type == Image.Type.Filled) text.Append(c.name).Append(": fill ").Append(image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture)).Append('\n');
            }
            return text.ToString();
        }

        /// <summary>Every active object under NAME with its text, fill, sprite, colour, position and parent.</summary>
        public static string ShowObject(string name)
        {
            StringBuilder text = new StringBuilder();
            // Without includeInactive, GetComponentsInChildren lists the named object first and
            // then its active descendants, one line each.
            foreach (Transform t in Find(name).GetComponentsInChildren<Transform>())
            {
                // Positions are world positions cut to x and y; the parent is shown by name, or
                // "-" at the root.
                text.Append(t.name).Append(" (parent ").Append(t.parent == null ? "-" : t.parent.name).Append(") at ").Append(((Vector2)t.position).ToString());
                TMP_Text label = t.GetComponent<TMP_Text>();
                // Text, alignment and font are added only where a TMP text sits. Colour comes from
                // any Graphic, so a label prints its colour too.
                if (label != null) text.Append(" text \"").Append(label.text.Replace("\n", " / ")).Append("\" align ").Append(label.alignment).Append(label.font == null ? "" : " font " + label.font.name);
                Graphic graphic = t.GetComponent<Graphic>();
                if (graphic != null) text.Append(" colour ").Append(graphic.color.ToString());
                Image image = t.GetComponent<Image>();
                if (image != null)
                {
                    if (image.type == Image.Type.Filled) text.Append(" fill ").Append(image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture));
                    if (image.sprite != null) text.Append(" sprite ").Append(image.sprite.name);
                }
                Slider slider = t.GetComponent<Slider>();
                if (slider != null) text.Append(" value ").Append(slider.value.ToString("0.00", CultureInfo.InvariantCulture));
                text.Append('\n');
            }
            return text.ToString();
        }
    }
}
