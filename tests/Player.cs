using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

using stick.example;

namespace stick.tests
{
    /// <summary>Plays the game through the example program, from its Loading scene, with typed commands.</summary>
    class Player
    {
        readonly StringWriter output = new StringWriter();
        readonly Commands commands;
        public readonly string Data;
        /// <summary>What the start printed, up to the main menu.</summary>
        public readonly string Opening;

        public Player(string scene = "Loading")
        {
            Data = Fresh.Data(false);
            Console.SetOut(output);
            Console.SetError(output);
            Program.Start(Data, scene);
            commands = new Commands(output);
            Opening = Do(scene == "Loading" ? "wait 2.5" : "wait 0.1");
        }

        /// <summary>Runs the commands and returns what they and the game printed, errors included.</summary>
        public string Do(params string[] lines)
        {
            output.GetStringBuilder().Clear();
            foreach (string line in lines)
                commands.Run(line);
            return output.ToString();
        }

        public GameObject Find(string path)
        {
            return Commands.Find(path);
        }

        public string Text(string path)
        {
            return Find(path).GetComponent<Text>().text;
        }

        public bool CanPress(string path)
        {
            return Find(path).GetComponent<Button>().IsInteractable();
        }

        /// <summary>A new save, then its first level entered from the map.</summary>
        public static Player InBattle(out int save)
        {
            var p = new Player();
            p.Do("click Canvas/panel_main/btnStart", "click Canvas/panel_progress/panel_create/btn_0");
            save = stick.dao.GameTmpConfigure.getInstance().getSelectedProgress();
            p.Do("click Canvas/ui_map/layer_ui/btn_start", "wait 0.1");
            return p;
        }

        public stick.IKing King(bool left)
        {
            return Find(left ? "terrain/statue_left" : "terrain/statue_right").GetComponent<stick.IKing>();
        }

        /// <summary>Starts the game again on the same data folder.</summary>
        public void Restart()
        {
            Application.Quit();
            stick.dao.Server.destoryInstance();
            Program.Start(Data, "Loading");
            Do("wait 2.5");
        }
    }
}
