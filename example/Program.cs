using System;
using System.IO;
using Assets.Scripts.Runtime;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The start: builds the scene and runs it. With `screenshots` it runs the screenshot scene
    /// until its last picture is written; otherwise it reads commands, one a line, from standard
    /// input. `--data DIR` sets where the game saves.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var screenshots = args.Length > 0 && args[0] == "screenshots";
            Application.persistentDataPath = Path.GetFullPath("SaveData");
            for (var i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--data")
                {
                    Application.persistentDataPath = Path.GetFullPath(args[i + 1]);
                }
            }

            var scene = Scene.Build(screenshots);
            if (screenshots)
            {
                var cutScene = scene.GetComponent<CutSceneManager>();
                while (Engine.IsRunning(cutScene))
                {
                    Host.Frames(Host.FrameTime);
                }
                Console.WriteLine("Screenshots written to " + Path.GetFullPath("ScreenShots"));
                return 0;
            }

            // The loading states run until the main menu is up.
            for (var i = 0; i < 600 && !MainModel.Instance.Menu.MainMenu.Panel.activeSelf; i++)
            {
                Host.Frames(Host.FrameTime);
            }

            string line;
            while (!Application.isQuitting && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                Console.Write(Host.Run(line));
            }
            return 0;
        }
    }
}
