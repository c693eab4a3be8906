// The scenes of the example program: for each scene the scripts open, the objects, names, tags and
// fields its scripts look up or are given.
using UnityEngine;
using UnityEngine.UI;

using stick.role;
using stick.ui;
using stick.utils;

namespace stick.example
{
    public static class Scenes
    {
        /// <summary>
        /// Program.Start calls this after Engine.Reset and SetDataPath and before LoadFirstScene,
        /// so every scene name exists before the first one is opened. Layers 8 to 12 come first,
        /// then the prefabs, then the three scenes built in this class; Battle and Bench add their
        /// own scenes through their own Register methods.
        /// </summary>
        public static void Register()
        {
            Engine.RegisterLayer(8, "Mine");
            Engine.RegisterLayer(9, "Enemy");
            Engine.RegisterLayer(10, "ArcherCastle");
            Engine.RegisterLayer(11, "MineWeapon");
            Engine.RegisterLayer(12, "EnemyWeapon");
            Prefabs.Register();
            // These names are what Program's scene argument is matched against, with "Loading" as
            // its default, and what GameBaseLayer passes to SceneManager.LoadScene when it returns
            // to "GameMap".
            Engine.RegisterScene("Loading", Loading);
            Engine.RegisterScene("MainScene", MainScene);
            Engine.RegisterScene("GameMap", GameMap);
            Battle.Register();
            Bench.Register();
        }

        /// <summary>The object tagged uiAudio that plays the buttons' sounds.</summary>
        internal static void UiAudio()
        {
            // MainScene and GameMap both call this first, so each of those scenes has exactly one
            // object with the uiAudio tag at its root.
            Build.Node(null, "ui_audio", typeof(AudioSource), typeof(AudioClient)).tag = "uiAudio";
        }

        /// <summary>The first scene: the loading screen and the ad side's object it keeps.</summary>
        static void Loading()
        {
            // GameBaseLayer.Start looks up this tag and calls enterLevelAction on it, skipping the
            // call when no object has the tag.
            Build.Node(null, "AdverManager", typeof(AdverManager)).tag = "AdverManager";
            // A 1280 by 720 root canvas; the loading panel fills it completely.
            Transform canvas = Build.Ui(null, "Canvas", 1280, 720).transform;
            Build.Ui(canvas, "panel_loading", 1280, 720, typeof(LoadingUI));
        }
    
        /// <summary>
        /// The main menu: the main, mode and save-slot panels, help, sign-in, the clouds, and the
        /// shop, lottery, dialog and music prefabs.
        /// </summary>
        static void MainScene()
        {
            UiAudio();
            Transform canvas = Build.Ui(null, "Canvas", 1280, 720).transform;

            // The clouds strip holds two 1280-wide images, and CloudEffect is attached only after
            // both children exist under it.
            Transform clouds = Build.Ui(canvas, "clouds", 1280, 200).transform;
            Build.Ui(clouds, "cloud_0", 1280, 200, typeof(Image));
            Build.Ui(clouds, "cloud_1", 1280, 200, typeof(Image));
            clouds.gameObject.AddComponent<CloudEffect>();

            Transform main = Build.Ui(canvas, "panel_main", 1280, 720).transform;
            Build.Button(main, "btnStart");
            Transform menu = Build.Ui(main, "panel_sub_menu", 600, 100).transform;
            // Creates four buttons named btn_0 to btn_3 inside panel_sub_menu.
            for (int i = 0; i < 4; i++)
                Build.Button(menu, "btn_" + i);
            Build.Ui(main, "toggle_effect", 60, 60, typeof(Toggle));
            Build.Ui(main, "toggle_music", 60, 60, typeof(Toggle));
            // The lottery image gets a child button named "button", and that button lives inside
            // the image's transform.
            Build.Button(Build.Ui(main, "lotteryBG", 200, 200, typeof(Image)).transform, "button");

            Transform select = Build.Ui(canvas, "panel_select", 1280, 720).transform;
            Build.Button(select, "btn_return");
            Build.Button(select, "item0");
            Build.Button(select, "item1");
            // Hidden at start; only panel_main is shown when the scene opens, and this panel is
            // handed to GameMainUI below.
            select.gameObject.SetActive(false);

            Transform progress = Build.Ui(canvas, "panel_progress", 1280, 720).transform;
            Transform create = Build.Ui(progress, "panel_create", 1280, 720).transform;
            Build.Button(create, "btn_return");
            for (int i = 0; i < 3; i++)
                Build.Button(create, "btn_" + i);
            Transform items = Build.Ui(progress, "panel_items", 1280, 720).transform;
            Build.Button(items, "btn_main");
            // Hidden like panel_select; panel_create holds btn_return and btn_0 to btn_2, and
            // panel_items holds btn_main.
            progress.gameObject.SetActive(false);

            Transform help = Build.Ui(canvas, "dialog_help", 1280, 720).transform;
            Transform helpBg = Build.Ui(help, "img_bg", 1000, 600, typeof(Image)).transform;
            Build.Button(helpBg, "btn_close");
            Build.Ui(helpBg, "panel_all_desc", 900, 400);
            Build.Ui(helpBg, "panel_single", 900, 400);
            Transform bottom = Build.Ui(helpBg, "panel_bottom", 900, 100).transform;
            Build.Ui(bottom, "flag_arrow", 40, 40, typeof(Image));
            // Seven buttons spaced 120 apart from -360, so i = 0 sits at -360, i = 3 at 0 and i =
            // 6 at 360, centred on panel_bottom.
            for (int i = 0; i < 7; i++)
                Build.Button(bottom, "btn_" + i).GetComponent<RectTransform>().anchoredPosition = new Vector2(-360 + 120 * i, 0);
            // HelpUI is added only after all of the dialog's children are built, and the dialog is
            // then hidden.
            help.gameObject.AddComponent<HelpUI>();
            help.gameObject.SetActive(false);

            Transform sign = Build.Ui(canvas, "panel_sign", 1280, 720).transform;
            Transform signBg = Build.Ui(sign, "img_bg", 1000, 600, typeof(Image)).transform;
            Build.Button(signBg, "btn_close");
            Transform content = Build.Ui(signBg, "img_content", 900, 500, typeof(Image)).transform;
            for (int i = 0; i < 7; i++)
            {
                // Each of the seven items holds a "number" child with a "value" text, plus a
                // sign_flag image.
                Transform item = Build.Ui(content, "item_" + i, 120, 160, typeof(Image)).transform;
                Build.Text(Build.Ui(item, "number", 100, 40).transform, "value");
                Build.Ui(item, "sign_flag", 60, 60, typeof(Image));
            }
            Build.Text(Build.Button(content, "btn_sign").transform, "text");
            // SignUI is internal to the game: added by its type name, as the player does.
            Component signUI = sign.gameObject.AddComponent(typeof(GameMainUI).Assembly.GetType("stick.ui.SignUI"));
            // Each field name goes to Build.Set with a new Sprite named after the field minus its
            // first seven characters, "_sprite", so "_spriteNormal" gives "Normal" and
            // "_spriteFinalSelected" gives "FinalSelected".
            foreach (string sprite in new[] { "_spriteNormal", "_spriteSelected", "_spriteFinalNormal", "_spriteFinalSelected" })
                Build.Set(signUI, sprite, new Sprite { name = sprite.Substring(7) });
            sign.gameObject.SetActive(false);

            // GameMainUI goes on the canvas last, once every panel exists. Its public fields are
            // assigned directly, while the four underscore fields go through Build.Set.
            GameMainUI ui = canvas.gameObject.AddComponent<GameMainUI>();
            ui.panel_main = main.gameObject;
            ui.panel_select = select.gameObject;
            ui.panel_progress = progress.gameObject;
            ui.prefabItemGame = Prefabs.SaveSlot();
            Build.Set(ui, "_prefab_bg_music", Prefabs.Music());
            Build.Set(ui, "_prefab_ui_shop", Prefabs.Shop());
            Build.Set(ui, "_prefab_normal_dialog", Prefabs.DialogNormal());
            Build.Set(ui, "_prefab_lottery", Prefabs.Lottery());
        }

        /// <summary>
        /// The level map on the main camera: six level buttons, start, shop, upgrade and return,
        /// diamonds and points; and the upgrade screen with its preview terrain.
        /// </summary>
        static void GameMap()
        {
            UiAudio();
            // The camera is tagged MainCamera and carries GameMapUI, which is added at the end of
            // this method.
            GameObject camera = Build.Node(null, "Main Camera", typeof(Camera));
            camera.tag = "MainCamera";
            Transform canvas = Build.Ui(null, "Canvas", 1280, 720).transform;

            Transform map = Build.Ui(canvas, "ui_map", 1280, 720).transform;
            Transform aim = Build.Ui(map, "layer_aim", 1280, 720).transform;
            for (int i = 0; i < 6; i++)
                Build.Button(aim, "btn_" + i).GetComponent<RectTransform>().anchoredPosition = new Vector2(-500 + 200 * i, 100 * (i % 2));
            Build.Ui(aim, "ani_node", 80, 80, typeof(Image));
            Transform layer = Build.Ui(map, "layer_ui", 1280, 720).transform;
            foreach (string button in new[] { "btn_start", "btn_shop", "btn_upgrade", "btn_return" })
                Build.Button(layer, button);
            // Both counters are an image with a "text" child.
            Build.Text(Build.Ui(layer, "img_diamond", 200, 60, typeof(Image)).transform, "text");
            Build.Text(Build.Ui(layer, "img_upgrade", 200, 60, typeof(Image)).transform, "text");

            // UpgradeUI's fields are filled from objects created right here rather than being
            // found by name.
            GameObject upgrade = Build.Ui(canvas, "ui_upgrade", 1280, 720);
            UpgradeUI upgradeUI = upgrade.AddComponent<UpgradeUI>();
            upgradeUI.upgrade_point = Build.Text(upgrade.transform, "text_point");
            upgradeUI.panel_btn = Build.Ui(upgrade.transform, "panel_btn", 1120, 140).GetComponent<RectTransform>();
            upgradeUI.panel_skill = Build.Ui(upgrade.transform, "panel_skill", 500, 420).GetComponent<RectTransform>();
            upgradeUI.panel_info = Build.Ui(upgrade.transform, "panel_info", 400, 300).GetComponent<RectTransform>();
            Build.Text(upgradeUI.panel_info, "text_content");
            upgradeUI.prefabBtn = UpgradeButton();
            upgradeUI.prefabSkill = UpgradeOption();
            // Created at the scene root, because a null parent keeps it outside the canvas.
            upgradeUI._terrain = Build.Node(null, "terrain_upgrade").transform;
            // btn_ok calls onBtnOkClick through a listener registered by
            // Engine.AddPersistentListener, not one added by a script.
            Engine.AddPersistentListener(Build.Button(upgrade.transform, "btn_ok").onClick, (UnityEngine.Events.UnityAction)upgradeUI.onBtnOkClick);
            // Hidden only after it is fully wired; GameMapUI receives it through ui_upgrade.
            upgrade.SetActive(false);

            GameMapUI mapUI = camera.AddComponent<GameMapUI>();
            mapUI.ui_map = map;
            mapUI.ui_upgrade = upgrade;
            // GameMapUI is given the shop prefab from Prefabs.Shop, the same call MainScene uses
            // for GameMainUI.
            mapUI.prefabShop = Prefabs.Shop();
        }

        /// <summary>A unit's button on the upgrade screen: seven logos and three skill bars.</summary>
        static GameObject UpgradeButton()
        {
            // A 140 by 140 button prefab, later stored in upgradeUI.prefabBtn.
            GameObject button = Engine.Prefab("upgrade_btn", typeof(RectTransform));
            ((RectTransform)button.transform).sizeDelta = new Vector2(140, 140);
            button.AddComponent<Image>();
            button.AddComponent<Button>();
            // flag0 to flag6 are stacked 100 by 100 images.
            for (int i = 0; i < 7; i++)
                Build.Ui(button.transform, "flag" + i, 100, 100, typeof(Image));
            for (int i = 0; i < 3; i++)
            {
                // Three bars item0 to item2 at y = -30, -47 and -64. In each bar flag_full starts
                // hidden and progress is a full-width image.
                Transform item = Build.Ui(button.transform, "item" + i, 120, 12).transform;
                ((RectTransform)item).anchoredPosition = new Vector2(0, -30 - 17 * i);
                Build.Ui(item, "flag_full", 12, 12, typeof(Image)).SetActive(false);
                Build.Ui(item, "progress", 120, 12, typeof(Image));
            }
            button.AddComponent<UpgradeBtnItem>();
            return button;
        }

        /// <summary>A skill row: name, description, level bar and text, and its upgrade button.</summary>
        static GameObject UpgradeOption()
        {
            // A 500 by 120 row whose UpgradeOptionItem fields are set directly from the children
            // built below.
            GameObject option = Engine.Prefab("upgrade_option", typeof(RectTransform));
            ((RectTransform)option.transform).sizeDelta = new Vector2(500, 120);
            UpgradeOptionItem item = option.AddComponent<UpgradeOptionItem>();
            item.text_name = Build.Text(option.transform, "text_name");
            item.text_content = Build.Text(option.transform, "text_content");
            item.img_level = Build.Ui(option.transform, "img_level", 200, 20, typeof(Image)).GetComponent<Image>();
            item.text_level = Build.Text(option.transform, "text_level");
            // The row's btn_upgrade calls the item's onBtnUpgradeClick.
            Engine.AddPersistentListener(Build.Button(option.transform, "btn_upgrade").onClick, (UnityEngine.Events.UnityAction)item.onBtnUpgradeClick);
            return option;
        }
    }
}
