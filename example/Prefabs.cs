// The prefabs of the example program, with blank placeholder art: only the children, components and
// fields the scripts look up or are given.
using System;
using UnityEngine;
using UnityEngine.UI;

using stick.dao;
using stick.role;
using stick.ui;
using stick.utils;
using stick.weapon;

namespace stick.example
{
    /// <summary>
    /// Builds the prefabs and assets the scripts load or are given, each with only the children,
    /// components and fields they use.
    /// </summary>
    public static class Prefabs
    {
        /// <summary>The prefabs the scripts load from Resources.</summary>
        public static void Register()
        {
            // One blood strip is shared by every unit, and one arrow by the archer.
            GameObject strip = BloodStrip();
            GameObject arrow = Arrow();

            GameObject miner = Unit("miner", typeof(RoleMiner), RoleType.Miner, strip);
            // The first event fires halfway through the clip and the second at its end, 0.6. Each
            // event time must fall within the clip's length.
            Clip(miner, "attack", 0.6f, false, Event(0.3f, "onAttackAction", 1), Event(0.6f, "onAttackAction", 2));

            GameObject swordsman = Unit("swordsman", typeof(RoleSwordsman), RoleType.Swordsman, strip);
            foreach (string attack in new[] { "jump_attack", "stab_attack", "hew_attack" })
                Clip(swordsman, attack, 0.6f, false, Event(0.3f, "onAttackAction", 1), Event(0.6f, "onAttackAction", 2));

            GameObject archer = Unit("archer", typeof(RoleArcher), RoleType.Archer, strip);
            // The archer's events carry strings: "attack" at 0.4 and "getArrow" at the clip's end,
            // 0.8.
            Clip(archer, "attack_stage_0", 0.8f, false, Event(0.4f, "onArchidonAttack", "attack"), Event(0.8f, "onArchidonAttack", "getArrow"));
            GameObject hand = Build.Node(archer.transform, "arrow_on_hand");
            hand.transform.localPosition = new Vector3(0.3f, 1.2f, 0.4f);
            Build.Set(archer.GetComponent<RoleArcher>(), "arrow_on_hand", hand);
            Build.Set(archer.GetComponent<RoleArcher>(), "arrowPerfab", arrow);

            GameObject warrior = Unit("warrior", typeof(RoleWarrior), RoleType.Warrior, strip);
            // The warrior's walk_Front and walk_UP loops come on top of the run and walk clips
            // that Unit gives every unit.
            Clip(warrior, "walk_Front", 1f, true);
            Clip(warrior, "walk_UP", 1f, true);
            Clip(warrior, "stab_attack", 0.8f, false, Event(0.4f, "onAttackAction", 1), Event(0.8f, "onAttackAction", 2));
            Build.Set(warrior.GetComponent<RoleWarrior>(), "_weapon", Build.Node(warrior.transform, "spear"));

            GameObject wizard = Unit("wizard", typeof(RoleWizard), RoleType.Wizard, strip);
            Clip(wizard, "attack", 1f, false, Event(0.6f, "onWizardAction", "attack"));
            Clip(wizard, "call", 1.2f, false, Event(0.3f, "onWizardAction", "call"), Event(1.2f, "onWizardAction", "call_end"));
            Build.Set(wizard.GetComponent<RoleWizard>(), "_prefab_boom", Effect("boom"));
            Build.Set(wizard.GetComponent<RoleWizard>(), "_prefab_call", Effect("call"));

            GameObject giant = Unit("giant", typeof(RoleGiant), RoleType.Giant, strip);
            // run loops, so its event at 0.5 fires on every pass of the clip.
            Clip(giant, "run", 1f, true, Event(0.5f, "onGiantWalk", 0));
            Clip(giant, "attack", 1.2f, false, Event(0.7f, "onAttackAction", 1), Event(1.2f, "onAttackAction", 4));
            Clip(giant, "attack_2", 1.2f, false, Event(0.7f, "onAttackAction", 2), Event(1.2f, "onAttackAction", 4));
            Clip(giant, "duodi", 1.4f, false, Event(0.9f, "onAttackAction", 3), Event(1.4f, "onAttackAction", 4));
            Build.Set(giant.GetComponent<RoleGiant>(), "_prefabShock", Effect("shock"));

            foreach (GameObject unit in new[] { miner, swordsman, archer, warrior, wizard, giant })
                Engine.RegisterAsset("Prefabs/" + unit.name, unit);
            Engine.RegisterAsset("Prefabs/statue_normal", Engine.Prefab("statue_normal", typeof(MeshFilter)));
            // These materials are registered under Textures/, not Prefabs/.
            Engine.RegisterAsset("Textures/body_black", new Material((Shader)null) { name = "body_black", color = Color.black });
            Engine.RegisterAsset("Textures/body_red", new Material((Shader)null) { name = "body_red", color = Color.red });
        }

        /// <summary>
        /// This overload sets only intParameter; the string overload below sets only
        /// stringParameter.
        /// </summary>
        static AnimationEvent Event(float time, string function, int value)
        {
            return new AnimationEvent { time = time, functionName = function, intParameter = value };
        }

        static AnimationEvent Event(float time, string function, string value)
        {
            return new AnimationEvent { time = time, functionName = function, stringParameter = value };
        }

        static void Clip(GameObject unit, string state, float length, bool loop, params AnimationEvent[] events)
        {
            // The Animator comes from Unit, so Clip works only on objects built by Unit.
            Engine.AddClip(unit.GetComponent<Animator>(), state, length, loop, events);
        }

        /// <summary>A particle effect that plays for a second.</summary>
        public static GameObject Effect(string name)
        {
            return Engine.Prefab(name, typeof(ParticleSystem));
        }

        /// <summary>An arrow: it flies and hits what its trigger touches.</summary>
        public static GameObject Arrow()
        {
            GameObject arrow = Engine.Prefab("arrow", typeof(SphereCollider), typeof(WeaponArrow));
            // As a trigger, the arrow's hits arrive through trigger contacts, not collisions.
            arrow.GetComponent<SphereCollider>().isTrigger = true;
            arrow.GetComponent<SphereCollider>().radius = 0.3f;
            arrow.GetComponent<WeaponArrow>()._can_fly = true;
            return arrow;
        }

        /// <summary>The health bar over a unit or statue, with its buff flag and the numbers that pop up.</summary>
        public static GameObject BloodStrip()
        {
            GameObject strip = Engine.Prefab("blood_strip");
            Transform canvas = Build.Ui(strip.transform, "Canvas", 100, 20).transform;
            // The buff icon starts hidden.
            Build.Ui(Build.Ui(canvas, "panel_debuff", 40, 20).transform, "buff", 20, 20, typeof(Image)).SetActive(false);
            Build.Ui(canvas, "ani_node", 100, 40);
            Transform bar = Build.Ui(canvas, "blood_strip", 100, 20).transform;
            Build.Text(bar, "text_value");
            Build.Ui(bar, "blood_value", 100, 20, typeof(Image));
            // blood_number is a separate prefab. It is given to the strip as _prefab_blood rather
            // than built as a child.
            GameObject number = Engine.Prefab("blood_number", typeof(RectTransform));
            number.AddComponent<Text>();
            strip.AddComponent<BloodStrip>();
            Build.Set(strip.GetComponent<BloodStrip>(), "_prefab_blood", number);
            return strip;
        }

        /// <summary>
        /// A unit, placed for the left side behind its statue: a character controller, an animator
        /// with the states every unit plays, its sounds, its script with the blood strip, the
        /// Sphere001 body and the Bip002 bones ChangeClothes dresses, each with its level_1 to
        /// level_3 pieces (and a swordsman's 0_level_ ones).
        /// </summary>
        static GameObject Unit(string name, Type script, RoleType type, GameObject strip)
        {
            GameObject unit = Engine.Prefab(name, typeof(CharacterController), typeof(Animator), typeof(AudioSource), typeof(AudioClient), script, typeof(ChangeClothes));
            // At x = -33 the unit is 5 units behind the left statue at x = -28, on the same z =
            // -7.5.
            unit.transform.localPosition = new Vector3(-33, 0, -7.5f);
            unit.GetComponent<CharacterController>().center = new Vector3(0, 1, 0);
            unit.GetComponent<CharacterController>().radius = 0.6f;
            foreach (string state in new[] { "run", "walk" })
                Clip(unit, state, 0.8f, true);
            Clip(unit, "back_up", 0.8f, false);
            Clip(unit, "die", 1f, false);
            // The script passed in must implement IRole for this lookup to find it.
            Build.Set(unit.GetComponent<IRole>(), "prefabBloodStrip", strip);
            unit.GetComponent<ChangeClothes>().type = type;
            Build.Node(unit.transform, "Sphere001", typeof(SkinnedMeshRenderer));
            // Only a swordsman gets the extra 0_level_ pieces.
            bool swordsman = type == RoleType.Swordsman;
            // This builds the chain Bip002, then Bip002 Pelvis, then Bip002 Spine.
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

        /// <summary>
        /// Only Spine1, Head, the Calf, Clavicle and Forearm bones and weapon get level pieces.
        /// Thigh, UpperArm, Hand, Pelvis and the others get none, even when pieces is true.
        /// </summary>
        static Transform Bone(Transform parent, string name, bool pieces)
        {
            Transform bone = Build.Node(parent, name).transform;
            if (bone.name == "Bip002 Spine1" || bone.name == "Bip002 Head" || bone.name.EndsWith("Calf") || bone.name.EndsWith("Clavicle") || bone.name.EndsWith("Forearm") || bone.name == "weapon")
            {
                // Each gets level_1 to level_3; a swordsman's also gets 0_level_1 to 0_level_3.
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
            // OK sits 120 units left of centre and cancel 120 units right, both 120 units down.
            Build.Button(bg, "btn_ok").GetComponent<RectTransform>().anchoredPosition = new Vector2(-120, -120);
            Build.Button(bg, "btn_cancle").GetComponent<RectTransform>().anchoredPosition = new Vector2(120, -120);
            return dialog;
        }

        /// <summary>The music object, tagged AudioManager, with blank clips.</summary>
        public static GameObject Music()
        {
            GameObject music = Engine.Prefab("bg_music", typeof(AudioSource));
            music.tag = "AudioManager";
            // Background music loops. Each blank clip below is 60 seconds long.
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
            // There is one flag per PropType value below Count; Count itself gets no flag.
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
            // The two wheels are circle_0 and circle_1.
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
            // This builds four flags, flag_0 to flag_3.
            for (int i = 0; i < 4; i++)
                Build.Ui(flags, "flag_" + i, 100, 100, typeof(Image));
            Transform delete = Build.Ui(slot.transform, "panel_delete", 400, 100).transform;
            Build.Button(delete, "btn_delete");
            // OK, cancel and the prompt start hidden, so only btn_delete shows.
            Build.Button(delete, "btn_ok").gameObject.SetActive(false);
            Build.Button(delete, "btn_cancel").gameObject.SetActive(false);
            Build.Text(delete, "text_prompt").gameObject.SetActive(false);
            Build.Text(slot.transform, "text_status");
            // text_content is raised 50 units above the centre.
            Build.Text(slot.transform, "text_content").GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 50);
            Build.Text(Build.Ui(slot.transform, "img_time", 200, 40, typeof(Image)).transform, "text_time");
            return slot;
        }
    }
}
