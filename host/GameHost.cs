// The start: what Unity would do for the game — point Resources at src/Assets/Resources, start the Loading scene,
// create the objects of scene "first" that the game cannot make itself, run frames, and take the player's input.
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Holds no state of its own. Every command acts on EngineLoop's statics, which Start fills in,
    /// so Execute needs a host that Start returned.
    /// </summary>
    public class GameHost
    {
        // Boots the game with its save and PlayerPrefs in dataPath, up to the main screen.
        public static GameHost Start(string dataPath, RuntimePlatform platform, TextWriter log)
        {
            // Created before the engine learns the path, so the save and PlayerPrefs have a folder
            // to write to. An existing folder is left as it is.
            Directory.CreateDirectory(dataPath);
            // Throws before any EngineLoop setting changes when no ancestor holds
            // src/Assets/Resources.
            EngineLoop.ResourcesRoot = FindResources();
            EngineLoop.PersistentDataPath = dataPath;
            EngineLoop.Platform = platform;
            EngineLoop.LogWriter = log;
            // Subscribed before the Loading object exists, so the load of scene "first" during the
            // frames below is seen.
            EngineLoop.SceneLoaded += OnSceneLoaded;

            new GameObject("Loading").AddComponent<Loading>();
            // Waits at most 300 frames for GameFrameWork. If it never appears, Start still returns
            // a host and reports nothing.
            for (int i = 0; i < 300 && !MonoSingleton<GameFrameWork>.HasInstance(); i++)
            {
                EngineLoop.Step();
            }
            // One frame more after the framework appears, so at least one full frame runs with it
            // in place before the first command.
            EngineLoop.Step();
            return new GameHost();
        }

        static string FindResources()
        {
            // Walks up from the binary's folder to the filesystem root. The nearest ancestor
            // holding the folder wins.
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string path = Path.Combine(dir.FullName, "src", "Assets", "Resources");
                if (Directory.Exists(path))
                {
                    return path;
                }
            }
            throw new DirectoryNotFoundException("src/Assets/Resources not found above " + AppContext.BaseDirectory);
        }

        // Scene "first": the objects the game finds there and cannot create: its start, the SDK's receiver, the
        // machine (bottom board, side walls, dead line), the sell bin and the tray's slot highlights.
        static void OnSceneLoaded(string scene)
        {
            // Called on every scene load. Only "first" gets these objects, once per load of it.
            if (scene != "first")
            {
                return;
            }
            new GameObject("SDKHandler").AddComponent<SDKHandler>();

            // The claws not aimed by the finger spread past the side walls (DollManager.ImageOnDrag clamps only the
            // aimed one), so the board and the dead line reach as far; the walls only send claws back up (triggers:
            // a doll dropped on one must not rest on top of it).
            Box2D("Down", "Wall", new Vector3(0f, -2.8f, 0f), new Vector2(13f, 0.4f), false);
            // Walls are 0.2 wide and 10 tall, so each spans x 2.3 to 2.5 (mirrored on the left)
            // and y -5 to 5. The board's top face is at y -2.6, and the board runs from x -6.5 to
            // 6.5.
            Box2D("LeftWall", "Wall", new Vector3(-2.4f, 0f, 0f), new Vector2(0.2f, 10f), true);
            Box2D("RightWall", "Wall", new Vector3(2.4f, 0f, 0f), new Vector2(0.2f, 10f), true);
            // Tagged Untagged, unlike the Wall pieces. It spans y 1.8 to 2.0 over the same 13
            // width as the board.
            Box2D("DeadLine", "Untagged", new Vector3(0f, 1.9f, 0f), new Vector2(13f, 0.2f), true).AddComponent<DeadLine>();

            GameObject sell = new GameObject("Sell");
            sell.tag = "Sell";
            sell.transform.position = new Vector3(2.7f, -4.0f, 0f);
            // A 3D BoxCollider, unlike the 2D machine pieces, so only 3D physics queries find it.
            // It covers x 2.25 to 3.15 and y -4.45 to -3.55.
            sell.AddComponent<BoxCollider>().size = new Vector3(0.9f, 0.9f, 1f);

            Transform boards = new GameObject("BoardEffects").transform;
            // One highlight per tray slot, named Board0 to Board(ItemCount - 1), each with a
            // SpriteRenderer that has no sprite yet.
            for (int i = 0; i < ItemsManager.ItemCount; i++)
            {
                GameObject board = new GameObject("Board" + i);
                board.AddComponent<SpriteRenderer>();
                board.transform.SetParent(boards);
            }

            // Added last, after the machine, sell bin and boards are in place.
            new GameObject("GameInit").AddComponent<GameInit>();
        }

        static GameObject Box2D(string name, string tag, Vector3 pos, Vector2 size, bool trigger)
        {
            GameObject go = new GameObject(name);
            go.tag = tag;
            go.transform.position = pos;
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = size;
            box.isTrigger = trigger;
            return go;
        }

        // Runs one command line and returns what it prints. Returns null for quit, and for the command during which
        // the game called Application.Quit (the debug button Delete does): the player then quits, as on quit.
        public string Execute(string line)
        {
            string output = Run(line);
            // The null check skips the quit command, which has already quit. QuitRequested is read
            // after the command's frames have run.
            if (output != null && EngineLoop.QuitRequested)
            {
                EngineLoop.Quit();
                return null;
            }
            return output;
        }

        string Run(string line)
        {
            // At most two pieces: the command, and everything after it with its inner spaces kept.
            // A blank line yields an empty result, not null, so it never quits.
            string[] args = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (args.Length == 0)
            {
                return string.Empty;
            }
            string rest = args.Length > 1 ? args[1].Trim() : string.Empty;
            switch (args[0])
            {
                case "wait":
                    // Invariant culture, so "0.5" parses the same under every machine locale.
                    if (!float.TryParse(rest, System.Globalization.CultureInfo.InvariantCulture, out float seconds))
                    {
                        return "wait: <seconds>\n";
                    }
                    EngineLoop.Run(seconds);
                    return string.Empty;
                case "click":
                    return Click(rest);
                case "mouse":
                    return Mouse(rest);
                case "show":
                    return Show(rest);
                case "send":
                    // Three pieces at most, so the argument may contain spaces while the object
                    // and method names cannot. A missing argument is sent as an empty string.
                    string[] parts = rest.Split(' ', 3);
                    if (parts.Length < 2)
                    {
                        return "send: <object> <method> <argument>\n";
                    }
                    EngineLoop.SendMessage(parts[0], parts[1], parts.Length > 2 ? parts[2] : string.Empty);
                    EngineLoop.Step();
                    return string.Empty;
                case "quit":
                    EngineLoop.Quit();
                    return null;
                default:
                    return "unknown command: " + args[0] + "\n";
            }
        }

        string Click(string path)
        {
            GameObject go = FindActive(path);
            if (go == null)
            {
                return "click: no active object " + path + "\n";
            }
            Button button = Existing<Button>(go.transform);
            IPointerClickHandler handler = go.GetComponent<IPointerClickHandler>();
            // A Button on the object wins over any other click handler. A refused click returns
            // before any frame runs.
            if (button != null)
            {
                if (!button.interactable)
                {
                    return "click: " + path + " is not interactable\n";
                }
                Handle(button.onClick.Invoke);
            }
            else if (handler != null)
            {
                // The event carries no position or pointer data, only the current event system.
                Handle(() => handler.OnPointerClick(new PointerEventData(EventSystem.current)));
            }
            else
            {
                return "click: " + path + " has no button\n";
            }
            // One frame after every accepted click, so its effects show before the next command.
            EngineLoop.Step();
            return string.Empty;
        }

        // What the event system does with a click handler's exception: logs it and goes on.
        static void Handle(Action click)
        {
            try
            {
                click();
            }
            catch (Exception e)
            {
                EngineLoop.LogException(e);
            }
        }

        string Mouse(string rest)
        {
            string[] p = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Both numbers are checked before the action word, so a bad action with good numbers
            // gets the shorter message.
            if (p.Length < 3 || !float.TryParse(p[1], System.Globalization.CultureInfo.InvariantCulture, out float x)
                || !float.TryParse(p[2], System.Globalization.CultureInfo.InvariantCulture, out float y))
            {
                return "mouse: down, move or up <x> <y>\n";
            }
            switch (p[0])
            {
                case "down":
                    EngineLoop.MouseDown(x, y);
                    break;
                case "move":
                    EngineLoop.MouseMove(x, y);
                    break;
                case "up":
                    EngineLoop.MouseUp(x, y);
                    break;
                default:
                    return "mouse: down, move or up\n";
            }
            EngineLoop.Step();
            return string.Empty;
        }

        // The screen as text: every active object under path (or the whole scene), indented by depth, with its
        // Text/TextMesh text in quotes and its Image sprite in brackets (a TextMesh or Image only while it is drawn).
        string Show(string path)
        {
            StringBuilder sb = new StringBuilder();
            if (path.Length == 0)
            {
                foreach (GameObject root in EngineLoop.Roots)
                {
                    Print(sb, root.transform, 0);
                }
            }
            else
            {
                GameObject go = FindActive(path);
                if (go == null)
                {
                    return "show: no active object " + path + "\n";
                }
                Print(sb, go.transform, 0);
            }
            return sb.ToString();
        }

        static void Print(StringBuilder sb, Transform t, int depth)
        {
            // An inactive object hides its whole subtree, even children that are active
            // themselves.
            if (!t.gameObject.activeSelf)
            {
                return;
            }
            sb.Append(' ', depth * 2).Append(t.name);
            Text text = Existing<Text>(t);
            TextMesh mesh = Existing<TextMesh>(t);
            Image image = Existing<Image>(t);
            if (text != null && !string.IsNullOrEmpty(text.text))
            {
                // Text newlines are escaped so every object stays on one line. TextMesh text is
                // printed as it is.
                sb.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
            }
            Renderer renderer = Existing<Renderer>(t);
            if (mesh != null && !string.IsNullOrEmpty(mesh.text) && (renderer == null || renderer.enabled))
            {
                sb.Append(" \"").Append(mesh.text).Append('"');
            }
            if (image != null && image.enabled && image.sprite != null)
            {
                sb.Append(" [").Append(image.sprite.name).Append(']');
            }
            sb.Append('\n');
            for (int i = 0; i < t.childCount; i++)
            {
                Print(sb, t.GetChild(i), depth + 1);
            }
        }

        // The object's own component of an engine type, without adding a placeholder (GetComponent would).
        static T Existing<T>(Transform t) where T : Component
        {
            // Searches t's whole subtree to find the component on t itself, and Print calls this
            // four times per object.
            foreach (T c in t.GetComponentsInChildren<T>())
            {
                if (c.transform == t)
                {
                    return c;
                }
            }
            return null;
        }

        // The first active object whose path is, or ends with, the given path; "(Clone)" in names may be left out.
        static GameObject FindActive(string path)
        {
            foreach (GameObject root in EngineLoop.Roots)
            {
                Transform found = Find(root.transform, root.name, path);
                if (found != null)
                {
                    return found.gameObject;
                }
            }
            return null;
        }

        static Transform Find(Transform t, string fullPath, string path)
        {
            // Inactive objects and everything under them are never matched.
            if (!t.gameObject.activeSelf)
            {
                return null;
            }
            string plain = fullPath.Replace("(Clone)", string.Empty);
            // Matches whole name segments only: "Frame/CloseBtn" finds
            // "Panel/Frame/CloseBtn(Clone)", but "Btn" does not. Parents are tested before their
            // children, and roots in EngineLoop.Roots order.
            if (fullPath == path || plain == path || fullPath.EndsWith("/" + path) || plain.EndsWith("/" + path))
            {
                return t;
            }
            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                Transform found = Find(child, fullPath + "/" + child.name, path);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
