// The prefabs of the example program, with blank placeholder art: only the children, components and
// fields the scripts look up or are given.
using System;
using UnityEngine;
using UnityEngine.UI;

using stick.dao;
using stick.role;
using stick.ui;
using stick.utils;

namespace stick.example
{
    public static class Prefabs
    {
        /// <summary>The prefabs the scripts load from Resources.</summary>
        public static void Register()
        {
            Engine.RegisterAsset("Prefabs/miner", Unit("miner", typeof(RoleMiner), RoleType.Miner));
            Engine.RegisterAsset("Prefabs/swordsman", Unit("swordsman", typeof(RoleSwordsman), RoleType.Swordsman));
            Engine.RegisterAsset("Prefabs/archer", Unit("archer", typeof(RoleArcher), RoleType.Archer));
            Engine.RegisterAsset("Prefabs/warrior", Unit("warrior", typeof(RoleWarrior), RoleType.Warrior));
            Engine.RegisterAsset("Prefabs/wizard", Unit("wizard", typeof(RoleWizard), RoleType.Wizard));
            Engine.RegisterAsset("Prefabs/giant", Unit("giant", typeof(RoleGiant), RoleType.Giant));
            Engine.RegisterAsset("Prefabs/statue_normal", Engine.Prefab("statue_normal", typeof(MeshFilter)));
        }

        /// <summary>
        /// A unit: its script, the Sphere001 body and the Bip002 bones ChangeClothes dresses, each
        /// with its level_1 to level_3 pieces (and a swordsman's 0_level_ ones).
        /// </summary>
        static GameObject Unit(string name, Type script, RoleType type)
        {
            GameObject unit = Engine.Prefab(name, typeof(AudioSource), typeof(AudioClient), script, typeof(ChangeClothes));
            unit.GetComponent<ChangeClothes>().type = type;
            Build.Node(unit.transform, "Sphere001", typeof(SkinnedMeshRenderer));
            bool swordsman = type == RoleType.Swordsman;
            Transform spine = Bone(Bone(Bone(unit.transform, "Bip002", false), "Bip002 Pelvis", false), "Bip002 Spine", false);
            Bone(Bone(spine, "Bip002 L Thigh", false), "Bip002 L Calf", swordsman);
            Bone(Bone(spine, "Bip002 R Thigh", false), "Bip002 R Calf", swordsman);
            Transform spine1 = Bone(spine, "Bip002 Spine1", swordsman);
            Transform neck = Bone(spine1, "Bip002 Neck", false);
            Bone(neck, "Bip002 Head", swordsman);
            foreach (string side in new[] { "L", "R" })
            {
                Transform clavicle = Bone(neck, "Bip002 " + side + " Clavicle", swordsman);
                Transform forearm = Bone(Bone(clavicle, "Bip002 " + side + " UpperArm", false), "Bip002 " + side + " Forearm", swordsman);
                Bone(Bone(forearm, "Bip002 " + side + " Hand", false), "weapon", swordsman);
            }
            return unit;
        }

        static Transform Bone(Transform parent, string name, bool pieces)
        {
            Transform bone = Build.Node(parent, name).transform;
            if (bone.name == "Bip002 Spine1" || bone.name == "Bip002 Head" || bone.name.EndsWith("Calf") || bone.name.EndsWith("Clavicle") || bone.name.EndsWith("Forearm") || bone.name == "weapon")
            {
                for (int level = 1; level <= 3; level++)
                {
                    Build.Node(bone, "level_" + level);
                    if (pieces)
                        Build.Node(bone, "0_level_" + level);
                }
            }
            return bone;
        }

        /// <summary>The message box: a prompt, OK and cancel (its child is named btn_cancle).</summary>
        public static GameObject DialogNormal()
        {
            GameObject dialog = Engine.Prefab("DialogNormal", typeof(RectTransform));
            dialog.AddComponent<DialogNormal>();
            Transform bg = Build.Ui(dialog.transform, "img_bg", 600, 400, typeof(Image)).transform;
            Build.Text(bg, "text_prompt");
            Build.Button(bg, "btn_ok").GetComponent<RectTransform>().anchoredPosition = new Vector2(-120, -120);
            Build.Button(bg, "btn_cancle").GetComponent<RectTransform>().anchoredPosition = new Vector2(120, -120);
            return dialog;
        }

        /// <summary>The music object, tagged AudioManager, with blank clips.</summary>
        public static GameObject Music()
        {
            GameObject music = Engine.Prefab("bg_music", typeof(AudioSource));
            music.tag = "AudioManager";
            music.GetComponent<AudioSource>().loop = true;
            AudioManager manager = music.AddComponent<AudioManager>();
            Build.Set(manager, "bg_music", new AudioClip { name = "bg_music", length = 60 });
            Build.Set(manager, "bg_music_shop", new AudioClip { name = "bg_music_shop", length = 60 });
            Build.Set(manager, "bg_music_game", new AudioClip { name = "bg_music_game", length = 60 });
            return music;
        }

        /// <summary>The shop: diamonds, return, the chosen prop's name and description, buy, and a cell per prop.</summary>
        public static GameObject Shop()
        {
            GameObject shop = Engine.Prefab("ui_shop", typeof(RectTransform));
            Transform top = Build.Ui(shop.transform, "top", 1280, 100).transform;
            Build.Text(Build.Ui(top, "img_diamond", 200, 60, typeof(Image)).transform, "text");
            Build.Button(top, "btn_return");
            Transform right = Build.Ui(shop.transform, "right", 300, 600).transform;
            Build.Text(right, "prop_name");
            Build.Text(right, "prop_desc");
            Build.Button(right, "btn_buy");
            Build.Ui(shop.transform, "content", 1240, 800);

            GameObject item = Engine.Prefab("prop_item", typeof(RectTransform));
            ((RectTransform)item.transform).sizeDelta = new Vector2(280, 368);
            item.AddComponent<Image>();
            item.AddComponent<Button>();
            Build.Text(item.transform, "text_name");
            Build.Text(item.transform, "text_price");
            Transform flag = Build.Ui(item.transform, "flag", 200, 200).transform;
            for (int i = 0; i < (int)PropType.Count; i++)
                Build.Ui(flag, "flag_" + i, 200, 200, typeof(Image));
            Build.Text(Build.Ui(item.transform, "img_number", 60, 40, typeof(Image)).transform, "text");

            Build.Set(shop.AddComponent<ShopUI>(), "_prefabPropItem", item);
            return shop;
        }

        /// <summary>The lottery: two wheels, spin and return, and the dialog it announces the prize in.</summary>
        public static GameObject Lottery()
        {
            GameObject lottery = Engine.Prefab("panel_lottery", typeof(RectTransform));
            var circles = new Transform[2];
            for (int i = 0; i < circles.Length; i++)
                circles[i] = Build.Ui(lottery.transform, "circle_" + i, 500, 500, typeof(Image)).transform;
            LotteryUI ui = lottery.AddComponent<LotteryUI>();
            Build.Set(ui, "circles", circles);
            Build.Set(ui, "btnLottery", Build.Button(lottery.transform, "btn_lottery"));
            Build.Set(ui, "btnReturn", Build.Button(lottery.transform, "btn_return"));
            Build.Set(ui, "prefabDialog", DialogNormal());
            return lottery;
        }

        /// <summary>A save slot of the main menu.</summary>
        public static GameObject SaveSlot()
        {
            GameObject slot = Engine.Prefab("item_game", typeof(RectTransform));
            ((RectTransform)slot.transform).sizeDelta = new Vector2(400, 500);
            slot.AddComponent<Image>();
            slot.AddComponent<Button>();
            Transform flags = Build.Ui(slot.transform, "panel_flag", 100, 100).transform;
            for (int i = 0; i < 4; i++)
                Build.Ui(flags, "flag_" + i, 100, 100, typeof(Image));
            Transform delete = Build.Ui(slot.transform, "panel_delete", 400, 100).transform;
            Build.Button(delete, "btn_delete");
            Build.Button(delete, "btn_ok").gameObject.SetActive(false);
            Build.Button(delete, "btn_cancel").gameObject.SetActive(false);
            Build.Text(delete, "text_prompt").gameObject.SetActive(false);
            Build.Text(slot.transform, "text_status");
            Build.Text(slot.transform, "text_content").GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 50);
            Build.Text(Build.Ui(slot.transform, "img_time", 200, 40, typeof(Image)).transform, "text_time");
            return slot;
        }
    }
}
