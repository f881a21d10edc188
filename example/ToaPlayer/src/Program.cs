// The start: the console player (`dotnet run --project example/ToaPlayer`): boots the game, runs its frames, and
// reads host commands on stdin.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace ToaPlayer
{
    /// <summary>
    /// Commands, one a line:
    ///   show                                   the scene, the shown screens and popups, their texts and buttons
    ///   press &lt;Component&gt;.&lt;Method&gt; [args]       calls a UI handler on the shown object, as its button would
    ///   click &lt;object&gt; [x y]                    OnMouseEnter, OnMouseDown then OnMouseUp on that object, the mouse at (x, y), and its UI click
    ///   drag &lt;object&gt; x1 y1 x2 y2 [frames]      OnMouseEnter, OnMouseDown, OnMouseDrag along the way, OnMouseUp
    ///   type &lt;field&gt; &lt;text&gt;                    types into that input field
    ///   wait &lt;seconds&gt;                         runs frames (game time)
    ///   network on|off                         marks the network reachable or not
    ///   back                                   the back key (Escape)
    ///   quit
    /// An object is a name or path; "name#n" is the n-th active object of that name, as show numbers them.
    /// Between commands the frames go on; each change of the shown screens is printed as "* screens: ...", each
    /// address the game opens (Application.OpenURL) as "* opened url: ...".
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var player = new PlayerHost(PlayerSettings.FromEnvironment(args));
            var commands = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    commands.Add(line);
                }
                commands.CompleteAdding();
            });
            reader.IsBackground = true;

            Console.WriteLine("ToaPlayer: data '{0}', routing {1}. Commands: show, press C.M [args], click, drag, type, wait N, network on|off, quit.",
                player.Settings.DataPath, player.Settings.RoutingUrl);
            player.Boot();
            reader.Start();
            string shown = null;
            while (true)
            {
                string line;
                if (commands.TryTake(out line))
                {
                    if (!Execute(player, line.Trim(), ref shown))
                    {
                        break;
                    }
                    continue;
                }
                if (commands.IsCompleted)
                {
                    break;
                }
                player.Step();
                Report(player, ref shown);
                if (UnityEngine.Application.isQuitting)
                {
                    break;
                }
            }
            UnityEngine.HostLoop.Quit();
            player.Shutdown();
            return 0;
        }

        private static int sOpenedUrls;

        private static void Report(PlayerHost player, ref string shown)
        {
            while (sOpenedUrls < UnityEngine.Application.OpenedUrls.Count)
            {
                Console.WriteLine("* opened url: " + UnityEngine.Application.OpenedUrls[sOpenedUrls++]);
            }
            string now = player.ScreenNames();
            if (now != shown)
            {
                shown = now;
                Console.WriteLine("* screens: " + (now.Length > 0 ? now : "(none)") + " [scene " + UnityEngine.HostLoop.CurrentSceneName + "]");
            }
        }

        /// <summary>Runs one command; false on quit.</summary>
        private static bool Execute(PlayerHost player, string line, ref string shown)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }
            try
            {
                switch (words[0])
                {
                    case "quit":
                    case "exit":
                        return false;
                    case "show":
                        Console.Write(player.Show());
                        break;
                    case "press":
                        object result = player.Press(words[1], words.Skip(2).ToArray());
                        Console.WriteLine("pressed " + words[1] + (result != null ? " -> " + result : ""));
                        break;
                    case "click":
                        player.Click(player.FindObject(words[1]), Number(words, 2, 0), Number(words, 3, 0));
                        Console.WriteLine("clicked " + words[1]);
                        break;
                    case "drag":
                        player.Drag(player.FindObject(words[1]), Number(words, 2, 0), Number(words, 3, 0), Number(words, 4, 0), Number(words, 5, 0), (int)Number(words, 6, 10));
                        Console.WriteLine("dragged " + words[1]);
                        break;
                    case "type":
                        player.Type(words[1], string.Join(" ", words.Skip(2)));
                        Console.WriteLine("typed into " + words[1]);
                        break;
                    case "wait":
                        float seconds = Number(words, 1, 1);
                        int frames = Math.Max(1, (int)Math.Round(seconds / player.Settings.FrameTime));
                        for (int i = 0; i < frames; i++)
                        {
                            player.Step();
                            Report(player, ref shown);
                        }
                        break;
                    case "back":
                        player.Back();
                        Console.WriteLine("pressed the back key");
                        break;
                    case "network":
                        player.SetOffline(words.Length > 1 && words[1] == "off");
                        Console.WriteLine("network " + (words.Length > 1 && words[1] == "off" ? "unreachable" : "reachable"));
                        break;
                    default:
                        Console.WriteLine("unknown command '" + words[0] + "'");
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
            return true;
        }

        private static float Number(string[] words, int index, float fallback)
        {
            return words.Length > index ? float.Parse(words[index], CultureInfo.InvariantCulture) : fallback;
        }
    }
}
