// The start (not part of the game):
//   dotnet run --project host -- --server http://127.0.0.1:PORT [--seconds N] [--dlc]
// registers the scene builders (Start.cs), loads the login scene and runs frames, paced to real time, until the game
// calls Application.Quit or N seconds have passed. Standing in for the touch screen, each line typed on standard input
// names an object by path ("ModalDialogueGDPR/Submit") and taps it; whenever the buttons on screen change, their paths
// are printed. --dlc lets the game download the server's DLC.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public static class Program
    {
        static readonly ConcurrentQueue<string> s_Taps = new ConcurrentQueue<string>();

        public static int Main(string[] args)
        {
            int server = Array.IndexOf(args, "--server");
            int seconds = Array.IndexOf(args, "--seconds");
            if (server < 0 || server + 1 >= args.Length)
            {
                Console.Error.WriteLine("usage: Host --server http://127.0.0.1:PORT [--seconds N] [--dlc]");
                return 1;
            }
            double limit = seconds >= 0 && seconds + 1 < args.Length ? double.Parse(args[seconds + 1]) : double.PositiveInfinity;

            Start.Register(args[server + 1], args.Contains("--dlc"));
            new Thread(ReadTaps) { IsBackground = true }.Start();
            SceneManager.LoadScene(Start.LoginScene);

            var clock = Stopwatch.StartNew();
            string scenes = "";
            string buttons = "";
            double nextReport = 10;
            while (!EngineStandIn.QuitRequested && Time.unscaledTime < limit)
            {
                string tap;
                while (s_Taps.TryDequeue(out tap))
                {
                    Console.WriteLine(EngineStandIn.Click(tap) ? "[host] tapped " + tap : "[host] nothing to tap at " + tap);
                }
                EngineStandIn.RunFrame();

                string nowScenes = string.Join(", ", LoadedScenes());
                if (nowScenes != scenes)
                {
                    scenes = nowScenes;
                    Console.WriteLine("[host] {0:0.0}s scene: {1}", Time.unscaledTime, scenes);
                }
                string nowButtons = string.Join("\n", UnityEngine.Object.FindObjectsOfType<Selectable>()
                    .Where(s => s.IsInteractable()).Select(s => "  " + PathOf(s.transform)).OrderBy(p => p));
                if (nowButtons != buttons)
                {
                    buttons = nowButtons;
                    if (buttons.Length > 0)
                    {
                        Console.WriteLine("[host] to tap, type a path:\n" + buttons);
                    }
                }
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
            Console.WriteLine("[host] stopped at {0:0.0}s{1}", Time.unscaledTime, EngineStandIn.QuitRequested ? " (Application.Quit)" : "");
            return 0;
        }

        static void ReadTaps()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    s_Taps.Enqueue(line.Trim());
                }
            }
        }

        static IEnumerable<string> LoadedScenes()
        {
            foreach (string name in new[] { Start.LoginScene, Start.MainScene, Start.CatLoungeScene, Start.CustomerViewerScene })
            {
                if (SceneManager.GetSceneByName(name).isLoaded)
                {
                    yield return name;
                }
            }
        }

        static string PathOf(Transform transform)
        {
            return transform.parent == null ? transform.name : PathOf(transform.parent) + "/" + transform.name;
        }
    }
}
