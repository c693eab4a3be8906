// The example program: it plays the Unity player's part for the game. It registers the layers, the
// prefabs and the scenes, then runs frames and reads typed commands from standard input.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

namespace stick.example
{
    public static class Program
    {
        /// <summary>Game time of one frame: one physics step a frame.</summary>
        public const float FrameTime = 0.02f;

        public static int Main(string[] args)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            string scene = "Loading";
            string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "stickwar");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                    data = args[++i];
                else
                    scene = args[i];
            }
            Start(data, scene);
            Console.WriteLine("Scene " + scene + ", data in " + Application.persistentDataPath);
            var host = new Commands(Console.Out);
            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
                host.Run(line);
            if (!Engine.QuitRequested)
                Application.Quit();
            return 0;
        }

        /// <summary>Sets up the player and opens the first scene, then runs one frame.</summary>
        public static void Start(string dataFolder, string firstScene)
        {
            Engine.Reset();
            Engine.SetDataPath(Path.GetFullPath(dataFolder));
            Scenes.Register();
            Engine.LoadFirstScene(firstScene);
            Engine.Frame(FrameTime);
        }

        /// <summary>Runs frames until that much game time has passed, or the game quits.</summary>
        public static void Wait(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames && !Engine.QuitRequested; i++)
                Engine.Frame(FrameTime);
        }
    }
}
