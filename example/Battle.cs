// The battle scenes of the example program, GameScene_0 to GameScene_2 (the map types the level
// file uses): the terrain with both statues and the gold mines, and the battle screen.
using UnityEngine;
using UnityEngine.UI;

using stick.role;
using stick.ui;
using stick.utils;

namespace stick.example
{
    /// <summary>
    /// Registers the collision rules between the side and weapon layers, then the three map scenes,
    /// which all share one builder.
    /// </summary>
    public static class Battle
    {
        public static void Register()
        {
            // Each side's weapons hit only the other side; castle archers and weapons never meet.
            foreach (string weapon in new[] { "MineWeapon", "EnemyWeapon" })
            {
                int layer = LayerMask.NameToLayer(weapon);
                // Layer 0 is Unity's Default layer, so weapons pass through anything that has no
                // layer set.
                Physics.IgnoreLayerCollision(layer, 0);
                Physics.IgnoreLayerCollision(layer, LayerMask.NameToLayer("ArcherCastle"));
                // Together with the next line, each weapon layer ignores itself and the other
                // weapon layer, so weapons never collide with weapons.
                Physics.IgnoreLayerCollision(layer, LayerMask.NameToLayer("MineWeapon"));
                Physics.IgnoreLayerCollision(layer, LayerMask.NameToLayer("EnemyWeapon"));
            }
            // These two lines leave each side's weapons only the opposite side to hit: MineWeapon
            // ignores Mine, and EnemyWeapon ignores Enemy.
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("MineWeapon"), LayerMask.NameToLayer("Mine"));
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("EnemyWeapon"), LayerMask.NameToLayer("Enemy"));
            // map runs from 0 to 2, giving GameScene_0, GameScene_1 and GameScene_2.
            for (int map = 0; map < 3; map++)
                Engine.RegisterScene("GameScene_" + map, GameScene);
        }

        /// <summary>A statue: its king script, collider, sounds and the effects and arrows it is given.</summary>
        static GameObject Statue(Transform terrain, string name, bool left, GameObject strip, GameObject arrow)
        {
            // KingLeft or KingRight is chosen by side; both are then reached as IKing below.
            GameObject statue = Build.Node(terrain, name, typeof(BoxCollider), typeof(MeshFilter), typeof(AudioSource), typeof(AudioClient), left ? typeof(KingLeft) : typeof(KingRight));
            // The statues stand at x = -28 and x = 28 with z = -7.5. Units start at x = -33 on the
            // same z, 5 units behind the left statue.
            statue.transform.localPosition = new Vector3(left ? -28 : 28, 0, -7.5f);
            // The statue's layer has to match its side for the weapon rules set in Register.
            statue.layer = LayerMask.NameToLayer(left ? "Mine" : "Enemy");
            statue.GetComponent<BoxCollider>().size = new Vector3(3, 6, 3);
            // A centre at y = 3 with a height of 6 spans y = 0 to 6, so the box sits on the
            // ground.
            statue.GetComponent<BoxCollider>().center = new Vector3(0, 3, 0);
            IKing king = statue.GetComponent<IKing>();
            king.isLeft = left;
            Build.Set(king, "prefabBloodStrip", strip);
            Build.Set(king, "prefabGoldEffect", Prefabs.Effect("gold_effect"));
            Build.Set(king, "prefabBroken", Prefabs.Effect("broken"));
            Build.Set(king, "prefabDie", Prefabs.Effect("die"));
            Build.Set(king, "prefabArrow", arrow);
            // Only the right statue gets meshes: six blank ones, statue_0 to statue_5.
            if (!left)
            {
                var meshes = new Mesh[6];
                for (int i = 0; i < meshes.Length; i++)
                    meshes[i] = new Mesh { name = "statue_" + i };
                Build.Set(king, "statueMesh", meshes);
            }
            return statue;
        }

        static void GameScene()
        {
            Scenes.UiAudio();
            GameObject camera = Build.Node(null, "Main Camera", typeof(Camera));
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0, 12, -30);

            Transform terrain = Build.Node(null, "terrain").transform;
            // One blood strip and one arrow prefab are shared by both statues.
            GameObject strip = Prefabs.BloodStrip();
            GameObject arrow = Prefabs.Arrow();
            Statue(terrain, "statue_left", true, strip, arrow);
            Statue(terrain, "statue_right", false, strip, arrow);
            float[] mines = { -18, -8, 8, 18 };
            for (int i = 0; i < mines.Length; i++)
            {
                GameObject mine = Build.Node(terrain, "gold_mine_" + i, typeof(GoldMine));
                mine.tag = "GoldMine";
                // The mines sit at x = -18, -8, 8 and 18. Even indices get z = -4 and odd ones z =
                // -10, so the rows alternate across the field.
                mine.transform.localPosition = new Vector3(mines[i], 0, i % 2 == 0 ? -4 : -10);
                // Each mine gets five children, jinkuang_LV_1 to jinkuang_LV_5.
                for (int level = 1; level <= 5; level++)
                    Build.Node(mine.transform, "jinkuang_LV_" + level);
            }

            Transform canvas = Build.Ui(null, "Canvas", 1280, 720).transform;
            Transform status = Build.Ui(canvas, "panel_status", 400, 60).transform;
            Build.Text(status, "text_gold");
            Build.Text(status, "text_solider");
            Transform train = Build.Ui(canvas, "panel_train", 900, 120).transform;
            // This builds six training slots, btn_0 to btn_5, each with its shadow, cancel button
            // and count.
            for (int i = 0; i < 6; i++)
            {
                Transform slot = Build.Button(train, "btn_" + i).transform;
                Build.Ui(slot, "shadow", 120, 120, typeof(Image));
                Build.Button(slot, "btn_cancel");
                Build.Text(slot, "text_count");
            }
            Transform instruction = Build.Ui(canvas, "panel_instruction", 400, 100).transform;
            foreach (string button in new[] { "btn_defense", "btn_attack", "btn_garrison" })
                Build.Button(instruction, button);
            Transform props = Build.Ui(canvas, "panel_prop", 900, 100).transform;
            // This builds eight prop buttons, btn_0 to btn_7, each with a text_count child.
            for (int i = 0; i < 8; i++)
                Build.Text(Build.Button(props, "btn_" + i).transform, "text_count");
            Build.Button(canvas, "btn_pause");
            PauseDialog(canvas);
            ResultDialog(canvas);

            GameBaseLayer layer = canvas.gameObject.AddComponent<GameBaseLayer>();
            layer._terrain = terrain;
            Build.Set(layer, "_prefab_ui_shop", Prefabs.Shop());
        }

        /// <summary>The pause dialog: resume, retry, return to map (after a confirm), close, and the sound switches.</summary>
        static void PauseDialog(Transform canvas)
        {
            GameObject dialog = Build.Ui(canvas, "dialog_pause", 800, 600, typeof(Image));
            dialog.SetActive(false);
            DialogPause pause = dialog.AddComponent<DialogPause>();
            foreach (string button in new[] { "btn_resume", "btn_retry", "btn_exit", "btn_close" })
                Build.Set(pause, button, Build.Button(dialog.transform, button));
            Build.Set(pause, "_toggleMusic", Build.Ui(dialog.transform, "toggle_music", 60, 60, typeof(Toggle)).GetComponent<Toggle>());
            Build.Set(pause, "_toggleEffect", Build.Ui(dialog.transform, "toggle_effect", 60, 60, typeof(Toggle)).GetComponent<Toggle>());
            Build.Set(pause, "prefab_dialog", Prefabs.DialogNormal());
        }

        /// <summary>The result dialog: win or loss flags, the level's text, diamonds, time, and its buttons.</summary>
        static void ResultDialog(Transform canvas)
        {
            // This root has no Image; the visible background is its image_bg child.
            GameObject dialog = Build.Ui(canvas, "dialog_result", 800, 600);
            dialog.SetActive(false);
            Transform bg = Build.Ui(dialog.transform, "image_bg", 800, 600, typeof(Image)).transform;
            Build.Ui(bg, "flag_success", 200, 100, typeof(Image));
            Build.Ui(bg, "flag_failed", 200, 100, typeof(Image));
            foreach (string box in new[] { "img_prompt", "img_diamond", "img_time" })
                Build.Text(Build.Ui(bg, box, 300, 60, typeof(Image)).transform, "text");
            foreach (string button in new[] { "btn_next", "btn_home", "btn_retry", "btn_shop", "btn_double" })
                Build.Button(bg, button);
            dialog.AddComponent<DialogResult>();
        }
    }
}
