// The start (not part of the game):
//   dotnet run --project host -- --server http://127.0.0.1:PORT [--seconds N] [--dlc] [--dev]
// registers the scene builders (Start.cs), loads the login scene and runs frames, paced to real time, until the game
// calls Application.Quit or N seconds have passed (then it quits as the player would). Standing in for the touch screen
// and the device, each line typed on standard input is carried out inside the frame loop, as Unity delivers input (see
// Command); whenever the buttons on screen, or the world objects that take a tap or a drop, change, their paths are
// printed, and "look" prints the texts on screen. --dlc lets the game download the server's DLC; --dev turns on the
// developer features of the project's settings.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public static class Program
    {
        static readonly ConcurrentQueue<string> s_Lines = new ConcurrentQueue<string>();

        public static int Main(string[] args)
        {
            int server = Array.IndexOf(args, "--server");
            int seconds = Array.IndexOf(args, "--seconds");
            if (server < 0 || server + 1 >= args.Length)
            {
                Console.Error.WriteLine("usage: Host --server http://127.0.0.1:PORT [--seconds N] [--dlc] [--dev]");
                return 1;
            }
            double limit = seconds >= 0 && seconds + 1 < args.Length ? double.Parse(args[seconds + 1]) : double.PositiveInfinity;

            Start.Register(args[server + 1], args.Contains("--dlc"), args.Contains("--dev"));
            new Thread(ReadLines) { IsBackground = true }.Start();
            SceneManager.LoadScene(Start.LoginScene);

            var clock = Stopwatch.StartNew();
            string scenes = "";
            string buttons = "";
            string draggables = "";
            string world = "";
            double nextReport = 10;
            while (!EngineStandIn.QuitRequested && Time.unscaledTime < limit)
            {
                string line;
                while (s_Lines.TryDequeue(out line))
                {
                    EngineStandIn.Deliver(Command(line));
                }
                EngineStandIn.RunFrame();

                string nowScenes = string.Join(", ", LoadedScenes());
                if (nowScenes != scenes)
                {
                    scenes = nowScenes;
                    Console.WriteLine("[host] {0:0.0}s scene: {1}", Time.unscaledTime, scenes);
                }
                buttons = Report(buttons, string.Join("\n", UnityEngine.Object.FindObjectsOfType<Selectable>()
                    .Where(s => s.IsInteractable() && !EngineStandIn.Covered(s.gameObject)).Select(s => "  " + EngineStandIn.PathOf(s.transform)).OrderBy(p => p)),
                    "to tap, type a path:");
                // What a finger can pick up on screen (cards, minigame pieces; world objects are dragged by their path).
                draggables = Report(draggables, string.Join("\n", UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
                    .Where(b => b is IDragHandler && !(b is Selectable) && b.transform is RectTransform)
                    .Select(b => "  " + EngineStandIn.PathOf(b.transform)).Distinct().OrderBy(p => p)),
                    "to drag, type drag PATH TO (a path or dx,dy):");
                world = Report(world, string.Join("\n", WorldTargets().Select(p => "  " + p)),
                    "in the world, to tap or to drop on, type a path:");
                if (Time.unscaledTime >= nextReport)
                {
                    Console.WriteLine("[host] {0:0}s", Time.unscaledTime);
                    nextReport += 10;
                }

                // Paced to real time: a frame is not run before its time has come.
                double wait = Time.unscaledTime - clock.Elapsed.TotalSeconds;
                if (wait > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
            }
            bool quit = EngineStandIn.QuitRequested;
            if (!quit)
            {
                // Time is up: the player leaves the game as they would with quit.
                Application.Quit();
            }
            // As a device gives a quitting app a moment, the replies to what it sent on quit (the save) come in.
            for (var end = clock.Elapsed + TimeSpan.FromSeconds(2); clock.Elapsed < end; Thread.Sleep(TimeSpan.FromSeconds(EngineStandIn.FrameStep)))
            {
                EngineStandIn.RunFrame();
            }
            Console.WriteLine("[host] stopped at {0:0.0}s{1}", Time.unscaledTime, quit ? " (Application.Quit)" : "");
            return 0;
        }

        /// <summary>
        /// A console line as the device's input, one step a frame (give it to EngineStandIn.Deliver):
        /// PATH taps the object; "drag PATH TO" drags it to another path or by a screen offset "dx,dy"; "type PATH TEXT"
        /// fills an input field; "look [PATH]" prints the texts and images shown under PATH; "back" is the back key;
        /// "pause"/"resume" send the app to the background and back; "offline"/"online" switch the network; "quit" quits.
        /// </summary>
        public static IEnumerator Command(string line)
        {
            string word = line.Split(' ')[0];
            string rest = line.Substring(word.Length).Trim();
            switch (word)
            {
                case "back":
                    EngineStandIn.Press(KeyCode.Escape);
                    break;
                case "pause":
                case "resume":
                    EngineStandIn.Pause(word == "pause");
                    break;
                case "offline":
                case "online":
                    Application.internetReachability = word == "offline" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
                    break;
                case "quit":
                    Application.Quit();
                    break;
                case "drag":
                    // Paths may hold spaces: the first split that names something to drag and where to.
                    IEnumerator drag = Splits(rest).Select(s => EngineStandIn.Drag(s[0], s[1])).FirstOrDefault(d => d != null);
                    Console.WriteLine(drag != null ? "[host] dragging " + rest : "[host] nothing to drag: " + rest);
                    if (drag == null)
                    {
                        yield break;
                    }
                    while (drag.MoveNext())
                    {
                        yield return null;
                    }
                    // What the screen shows: where the camera looks after the drag.
                    Console.WriteLine("[host] dropped; the camera is at " + (Camera.main != null ? Camera.main.transform.position.ToString() : "none"));
                    yield break;
                case "look":
                    Console.WriteLine(Look(rest));
                    yield break;
                case "type":
                    Console.WriteLine(Splits(rest).Any(s => EngineStandIn.Type(s[0], s[1])) ? "[host] typed " + rest : "[host] no input field: " + rest);
                    yield break;
                default:
                    Console.WriteLine(EngineStandIn.Click(line) ? "[host] tapped " + line : "[host] nothing to tap at " + line);
                    yield break;
            }
            Console.WriteLine("[host] " + word);
        }

        /// <summary>Prints the lines under the heading when they differ from the last ones; gives them back.</summary>
        static string Report(string last, string now, string heading)
        {
            if (now != last && now.Length > 0)
            {
                Console.WriteLine("[host] " + heading + "\n" + now);
            }
            return now;
        }

        /// <summary>
        /// The world objects on screen that take a tap or a drop (customers, cats, collectibles, the minigame chest): those
        /// with an enabled pointer handler of their own, which the console's taps and drags reach (not covered).
        /// </summary>
        public static IEnumerable<string> WorldTargets()
        {
            return UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
                .Where(b => (b is IPointerDownHandler || b is IPointerClickHandler) && b.isActiveAndEnabled && !(b.transform is RectTransform)
                    && !EngineStandIn.Covered(b.gameObject))
                .Select(b => EngineStandIn.PathOf(b.transform)).Distinct().OrderBy(p => p);
        }

        /// <summary>
        /// What the screen shows under the path (all of it without one): each active text, and the sprite of each active
        /// image that shows one (the game sets them from data: order cards, rewards, item icons), with its path.
        /// </summary>
        static string Look(string path)
        {
            GameObject root = path.Length > 0 ? EngineStandIn.Find(path) : null;
            if (path.Length > 0 && root == null)
            {
                return "[host] nothing to look at at " + path;
            }
            IEnumerable<Transform> roots = root != null ? new[] { root.transform }
                : UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null);
            var lines = roots.SelectMany(r => r.GetComponentsInChildren<Component>()).Select(Shown).Where(l => l != null).ToList();
            return lines.Count > 0 ? ("[host] look " + path).Trim() + "\n" + string.Join("\n", lines) : "[host] no text or image shown at " + path;
        }

        /// <summary>A text's line or an image's sprite, with the path; null for anything else or nothing shown (scaled to nothing or faded out).</summary>
        static string Shown(Component component)
        {
            var text = component as Text;
            var mesh = component as TextMesh;
            var image = component as Image;
            string shown = text != null && text.isActiveAndEnabled && text.text.Length > 0 ? "\"" + text.text + "\""
                : mesh != null && mesh.text.Length > 0 ? "\"" + mesh.text + "\""
                : image != null && image.isActiveAndEnabled && image.sprite != null ? "sprite " + image.sprite.name : "";
            Vector3 scale = component.transform.lossyScale;
            bool faded = component is Graphic graphic && graphic.color.a <= 0;
            return shown.Length > 0 && scale.x * scale.y != 0 && !faded ? "  " + EngineStandIn.PathOf(component.transform) + ": " + shown.Replace("\n", " ") : null;
        }

        /// <summary>"a b c" as ["a", "b c"], ["a b", "c"].</summary>
        static IEnumerable<string[]> Splits(string text)
        {
            for (int i = text.IndexOf(' '); i > 0; i = text.IndexOf(' ', i + 1))
            {
                yield return new[] { text.Substring(0, i), text.Substring(i + 1) };
            }
        }

        static void ReadLines()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    s_Lines.Enqueue(line.Trim());
                }
            }
        }

        static IEnumerable<string> LoadedScenes()
        {
            var names = new[] { Start.LoginScene, Start.MainScene, Start.CatLoungeScene, Start.CustomerViewerScene }
                .Concat(Enum.GetNames(typeof(CatCafe.UIScene)));
            return names.Where(name => SceneManager.GetSceneByName(name).isLoaded);
        }
    }
}
