/*
 * Shows one of three equipment variants on a character's bone hierarchy. Start first caches the
 * bone transforms through initPosition, then sets _isLoaded and applies the stored body and weapon
 * levels, so levels set before Start are only remembered until then. setChild turns on the child
 * matching the level and turns off the other variants under a given bone. Wizard_son only reveals
 * a child named son, and Swordsman picks between two variant sets based on saved game progress.
 */
using UnityEngine;
using System.Collections;
using stick.dao;

namespace stick.role
{
    public class ChangeClothes : MonoBehaviour
    {

        Transform foot_left;                        //左脚
        Transform foot_right;                       //右脚
        Transform shoulder_left;                    //左肩
        Transform shoulder_right;                   //右肩
        Transform forearm_left;                     //左小臂
        Transform forearm_right;                    //右小臂
        Transform head;                             //头
        Transform belt;                             //腰带       
        Transform hand_left;                        //左手            
        Transform hand_right;                       //右手    
        Transform back;                              //背部

        public RoleType type;

        /// <summary>
        /// Guards the setters, because the cached bone fields stay null until initPosition has run.
        /// </summary>
        bool _isLoaded;

        [HideInInspector]
        public Level bodyLevel = Level.Level1;
        [HideInInspector]
        public Level weaponLevel = Level.Level1;


        /// <summary>
        /// Values 1 to 3 match the child suffixes level_1 to level_3 that setChild looks for.
        /// </summary>
        public enum Level : int
        {
            Level1 = 1,
            Level2 = 2,
            Level3 = 3,
        }


        // Use this for initialization
        void Start()
        {
            _isLoaded = false;
            initPosition();
            _isLoaded = true;
            setBodyLevel(bodyLevel);
            setWeaponLevel(weaponLevel);
        }

        public void setBodyLevel(Level level)
        {
            bodyLevel = level;
            if (_isLoaded)
            {
                // Covers eight body parts; hands and back are left to the weapon setters, which
                // act on their weapon child.
                setChild(forearm_left, level);
                setChild(forearm_right, level);
                setChild(foot_left, level);
                setChild(foot_right, level);
                setChild(shoulder_left, level);
                setChild(shoulder_right, level);
                setChild(belt, level);
                setChild(head, level);
            }

        }




        public void setWeaponLevel(Level level)
        {
            weaponLevel = level;
            if (_isLoaded)
            {
                // Only slots that actually have a weapon child are changed, so one- and two-handed
                // or back-mounted setups share this code.
                Transform tr_left = hand_left.Find("weapon");
                if (tr_left)
                {
                    setChild(tr_left, level);
                }

                Transform tr_right = hand_right.Find("weapon");
                if (tr_right)
                {
                    setChild(tr_right, level);
                }

                Transform tr_back = back.Find("weapon");
                if (tr_back)
                {
                    setChild(tr_back, level);
                }
            }
        }

        /// <summary>
        /// Changes only the left-hand weapon and does not store the level in weaponLevel, so a
        /// later setWeaponLevel call replaces it. The coroutine waits frame by frame until the
        /// bones are loaded.
        /// </summary>
        public void setLeftWeaponLevel(Level level)
        {
            StartCoroutine(delay_set_left_weapon_level(level));
        }
        IEnumerator delay_set_left_weapon_level(Level level)
        {
            while (true)
            {
                if (_isLoaded)
                {
                    Transform tr_left = hand_left.Find("weapon");
                    if (tr_left)
                    {
                        setChild(tr_left, level);
                    }
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
            yield return null;
        }


        void setChild(Transform root, Level level)
        {
            // For this type the level is ignored and son is only ever switched on, never hidden.
            if (type == RoleType.Wizard_son)
            {
                Transform son = root.Find("son");
                if (null != son)
                    son.gameObject.SetActive(true);
                return;
            }
            else if (type == RoleType.Swordsman)
            {
                // Progress is read from the server on every call. If currLevel is 2 or lower, the
                // 0_level_N variants are shown and the level_N ones hidden; for example, level 3
                // at progress level 4 shows level_3 only. When there is no progress record, the
                // normal level_N variants are used.
                bool isEarlyLevel = false;
                int pid = GameTmpConfigure.getInstance().getSelectedProgress();
                game_progress progressInfo = Server.getInstance().getGameProgress(pid);
                if (progressInfo != null)
                    isEarlyLevel = progressInfo.currLevel <= 2;
                Transform cooperate1 = root.Find("0_level_1");
                Transform cooperate2 = root.Find("0_level_2");
                Transform cooperate3 = root.Find("0_level_3");
                if (cooperate1)
                    cooperate1.gameObject.SetActive(level == Level.Level1 && isEarlyLevel);
                if (cooperate2)
                    cooperate2.gameObject.SetActive(level == Level.Level2 && isEarlyLevel);
                if (cooperate3)
                    cooperate3.gameObject.SetActive(level == Level.Level3 && isEarlyLevel);
                Transform tr1 = root.Find("level_1");
                Transform tr2 = root.Find("level_2");
                Transform tr3 = root.Find("level_3");
                if (tr1)
                    tr1.gameObject.SetActive(level == Level.Level1 && !isEarlyLevel);
                if (tr2)
                    tr2.gameObject.SetActive(level == Level.Level2 && !isEarlyLevel);
                if (tr3)
                    tr3.gameObject.SetActive(level == Level.Level3 && !isEarlyLevel);
            }
            else
            {
                // Each present variant is set explicitly, so exactly the matching one stays active
                // and missing children are skipped.
                Transform tr1 = root.Find("level_1");
                Transform tr2 = root.Find("level_2");
                Transform tr3 = root.Find("level_3");
                if (tr1)
                    tr1.gameObject.SetActive(level == Level.Level1);
                if (tr2)
                    tr2.gameObject.SetActive(level == Level.Level2);
                if (tr3)
                    tr3.gameObject.SetActive(level == Level.Level3);
            }
        }

        void initPosition()
        {
            // Each Find is chained without null checks, so the model must contain every named
            // Bip002 bone or loading throws before _isLoaded is set.
            Transform bip002 = transform.Find("Bip002");
            Transform pelvis = bip002.Find("Bip002 Pelvis");
            Transform spine = pelvis.Find("Bip002 Spine");
            foot_left = spine.Find("Bip002 L Thigh").Find("Bip002 L Calf");
            foot_right = spine.Find("Bip002 R Thigh").Find("Bip002 R Calf");
            belt = spine.Find("Bip002 Spine1");
            // Back weapons are looked up under the same Spine1 bone as the belt.
            back = belt;
            Transform neck = belt.Find("Bip002 Neck");
            head = neck.Find("Bip002 Head");
            // In this rig the clavicles are children of the neck bone, not of the spine.
            shoulder_left = neck.Find("Bip002 L Clavicle");
            shoulder_right = neck.Find("Bip002 R Clavicle");
            forearm_left = shoulder_left.Find("Bip002 L UpperArm").Find("Bip002 L Forearm");
            forearm_right = shoulder_right.Find("Bip002 R UpperArm").Find("Bip002 R Forearm");
            hand_left = forearm_left.Find("Bip002 L Hand");
            hand_right = forearm_right.Find("Bip002 R Hand");
        }
    }
}
