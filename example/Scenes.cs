// The scenes of the example program: for each scene the scripts open, the objects, names, tags and
// fields its scripts look up or are given.
using UnityEngine;

using stick.ui;

namespace stick.example
{
    public static class Scenes
    {
        public static void Register()
        {
            Engine.RegisterLayer(8, "Mine");
            Engine.RegisterLayer(9, "Enemy");
            Engine.RegisterLayer(10, "ArcherCastle");
            Engine.RegisterLayer(11, "MineWeapon");
            Engine.RegisterLayer(12, "EnemyWeapon");
            Engine.RegisterScene("Loading", Loading);
        }

        /// <summary>The first scene: the loading screen and the ad side's object it keeps.</summary>
        static void Loading()
        {
            Build.Node(null, "AdverManager", typeof(AdverManager)).tag = "AdverManager";
            Transform canvas = Build.Ui(null, "Canvas", 1280, 720).transform;
            Build.Ui(canvas, "panel_loading", 1280, 720, typeof(LoadingUI));
        }
    }
}
