// The start: does what the Unity scene and player did for the game, and nothing more. It puts the scene's objects in
// place (the Resources views GlobalView and Application: Priratix.Application with ForestApplication, the Kii SDK's
// object and PushManager), then runs frames (1/30 s each) until the game quits. Input and screen are text, one
// command a line on standard input:
//   tap <target>      click a Button, flip a Toggle, press an IMGUI button, a dialog button or a button of the
//                     niconico SDK's view ("stop", "close"), or touch a collider through the camera; the target is a
//                     GameObject path (its end is enough: "HomeUI/button_gacha") or a caption shown on the screen
//   tap x y           a touch at a screen point (pixels, 640 x 1136, y upwards): colliders under it through the
//                     camera, and whatever reads the touch
//   drag x1 y1 x2 y2  a touch that slides from one screen point to another
//   type <text>       into the IMGUI text field
//   key <name>        a key of the device (key escape: the back key)
//   pause | resume    the app is put aside or comes back
//   wait <seconds>    run frames
//   waitfor <target>  run frames until the target is on the screen (60 s at most), and half a second more
//   show              print what is on the screen: active UI objects with their texts, buttons and toggles, and the
//                     open dialog or niconico view with its buttons
//   quit
// The game's Debug log goes to standard output. The data folder (PlayerPrefs, cache, server stand-in) is the first
// argument, or forest-player in the temporary folder; a new folder starts a new player. With "veldanix" after it,
// the niconico plugin's test scene (an object with VeldaNixTestMenu) runs instead of the game.
//   dotnet run --project Player [data folder [veldanix]] < script.txt
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Forest.Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            EngineHost.DataPath = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "forest-player");
            Start(args.Length > 1 && args[1] == "veldanix");

            var commands = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) { commands.Add(line); }
                commands.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            while (!EngineHost.QuitRequested)
            {
                string command;
                if (commands.TryTake(out command))
                {
                    if (!Execute(command.Trim())) { break; }
                    continue;
                }
                if (commands.IsCompleted) { break; }
                Frame();
            }
            return 0;
        }

        /// <summary>Puts the scene's objects in place as Unity's scene did: the game's, or the plugin's test scene.</summary>
        public static void Start(bool testMenu)
        {
            if (testMenu)
            {
                new GameObject("VeldaNixTestMenu").AddComponent<VeldaNixTestMenu>();
                return;
            }
            Object.Instantiate(Resources.Load<GameObject>("GlobalView"));
            Object.Instantiate(Resources.Load<GameObject>("Application"));
        }

        static void Frame()
        {
            EngineHost.Frame();
            Thread.Sleep(1);
        }

        static bool Execute(string command)
        {
            var words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) { return true; }
            var rest = command.Substring(words[0].Length).Trim();
            Console.WriteLine("> " + command);
            switch (words[0])
            {
                case "tap":
                    float x, y;
                    if (words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                    {
                        EngineHost.Touch(new Vector2(x, y), new Vector2(x, y));
                    }
                    else if (!ScreenText.Tap(rest) && !ScreenText.Shows(rest)) { Console.WriteLine("nothing to tap: " + rest); }
                    return true;
                case "drag":
                    var p = words.Skip(1).Select(w => { float v; return float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : float.NaN; }).ToArray();
                    if (p.Length != 4 || p.Any(float.IsNaN)) { Console.WriteLine("drag takes four numbers: " + rest); return true; }
                    EngineHost.Touch(new Vector2(p[0], p[1]), new Vector2(p[2], p[3]));
                    return true;
                case "type":
                    EngineHost.TypeGUI(rest);
                    return true;
                case "key":
                    EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
                    return true;
                case "pause":
                case "resume":
                    EngineHost.Pause(words[0] == "pause");
                    return true;
                case "wait":
                    for (int i = 0; i < float.Parse(rest, CultureInfo.InvariantCulture) / Time.FrameStep; ++i) { Frame(); }
                    return true;
                case "waitfor":
                    for (int i = 0; i < 60f / Time.FrameStep && !ScreenText.Shows(rest); ++i) { Frame(); }
                    if (!ScreenText.Shows(rest)) { Console.WriteLine("not shown: " + rest); }
                    for (int i = 0; i < 0.5f / Time.FrameStep; ++i) { Frame(); }
                    return true;
                case "show":
                    ScreenText.Print();
                    return true;
                case "quit":
                    return false;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    return true;
            }
        }
    }
}
