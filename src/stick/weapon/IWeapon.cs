/*
 * Base behaviour for weapons that strike one target per activation. While Active, trigger events
 * track touching objects that carry IBeAttack, and the next FixedUpdate hits the first of them,
 * then deactivates the weapon. WeaponArrow flies a ballistic arc toward aimPos and sticks in what
 * it hits or lands, then after two seconds is returned to its archer or destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using stick.role;
using stick.dao;
using stick.utils;
using UnityEngine;

namespace stick.weapon
{
    public abstract class IWeapon : MonoBehaviour
    {
        private bool active = false;
        public bool Active
        {
            get
            {
                return active;
            }
            // Setting false also empties the target list; setting true on a weapon with _can_fly
            // computes its launch through startFly.
            set
            {
                active = value;
                if (!active) _aimList.Clear();
                else if (_can_fly) startFly();
            }
        }
        public float damage;
        public List<Debuff> _debuffs;
        protected List<GameObject> _aimList;
        public bool _can_fly;

        protected IWeapon() { }
        void Start()
        {
            // The lists are created in Start, so Active must not be set to false before Start has
            // run. Debuffs set before Start are kept.
            _aimList = new List<GameObject>();
            _debuffs = _debuffs ?? new List<Debuff>();
        }
        void FixedUpdate()
        {
            if (!Active) return;
            for (int i = 0; i < _aimList.Count; ++i)
            {
                if (_aimList[i] == null) continue;
                var beAttacker = _aimList[i].GetComponent<IBeAttack>();
                if (beAttacker != null)
                {
                    // Deactivating first clears _aimList, which is why the loop breaks at once
                    // after the single hit.
                    Active = false;
                    if (_can_fly) endFly(beAttacker);
                    beAttacker.beAttack(damage, _debuffs);
                    break;
                }
            }
        }

        void OnTriggerEnter(Collider other)
        {
            if (!Active) return;
            var beAttack = other.transform.GetComponent<IBeAttack>();
            if (beAttack != null) _aimList.Add(other.gameObject);
        }
        void OnTriggerExit(Collider other)
        {
            if (!Active) return;
            var beAttack = other.transform.GetComponent<IBeAttack>();
            if (beAttack != null) _aimList.Remove(other.gameObject);
        }
        /// <summary>
        /// 对飞行武器，抛物线轨迹计算
        /// </summary>
        protected abstract void startFly();
        protected abstract void endFly(IBeAttack aim);
    }

    public class WeaponArrow : IWeapon
    {
        [HideInInspector]
        public RoleArcher _archer;

        private const float gravity = 9.8f;// 当前世界重力加速度
        public Vector3 aimPos;
        public int flySpeed = 18;
        private bool isFly;
        private float distance; //X轴射击距离
        private int dir;//射击反向

        private float theta;//俯仰角
        private float vx0;//初始速度水平方向
        private float vy0;//初始速度竖直方向
        private float flyTime;//飞行时间
        private Vector3 startPos;

        public WeaponArrow()
        {
        }
        protected override void endFly(IBeAttack aim)
        {
            _aimList.Clear();
            if (aim != null)
            {
                isFly = false;
                transform.SetParent(aim.blood_strip.transform.parent);
            }
            StartCoroutine(FadeArrow());
        }

        IEnumerator FadeArrow()
        {
            yield return new WaitForSeconds(2f);
            // Unity's bool test on _archer is false for a missing or destroyed archer; in that
            // case the arrow is destroyed instead of returned.
            if (_archer) _archer.addNotUseArrowToQueue(gameObject);
            else Destroy(this.gameObject);
        }

        protected override void startFly()
        {
            isFly = true;
            distance = transform.position.x - aimPos.x;
            // dir is +1 when the aim lies at larger x and -1 otherwise. distance is still signed
            // here, so the two-unit trim below applies only to aims at least 5 units toward
            // smaller x.
            dir = distance < 0 ? 1 : -1;
            if (dir == -1)
                this.transform.localEulerAngles = new Vector3(-90, 180, 190);
            else
                this.transform.localEulerAngles = new Vector3(-90, 180, 0);
            // 箭头调整-- 左右射击矫正
            if (distance >= 5) distance -= 2;
            // If g*d exceeds v², that is d > about 33 at speed 18, the 45-degree shot is taken.
            distance = Math.Abs(distance);

            // Lower root of range = v² sin(2θ)/g. Example at speed 18 and distance 10:
            // asin(98/324) ≈ 0.307, so θ ≈ 0.154 rad, vx0 ≈ 17.79 and vy0 ≈ 2.76. Airtime 2·vy0/g
            // ≈ 0.56 s covers about 10 units.
            theta = 0.5f * (float)(Math.Asin(Math.Min(1, gravity * distance / (flySpeed * flySpeed))));
            vx0 = flySpeed * (float)Math.Cos(theta);
            vy0 = flySpeed * (float)Math.Sin(theta);

            transform.localRotation = new Quaternion(0, 0, -1, theta + Mathf.PI);
            flyTime = 0;
            // Update derives the position from this start point and the total flyTime rather than
            // stepping it, so per-frame errors do not add up.
            startPos = this.transform.position;

        }

        void Update()
        {

            if (!isFly)
                return;
            // Reaching y ≤ 0 counts as landing: the arrow is deactivated and faded without a
            // target.
            if (transform.position.y <= 0)
            {
                Active = false;
                isFly = false;
                this.endFly(null);
            }
            flyTime += Time.deltaTime;
            float xOffset = dir * vx0 * flyTime;//偏移横坐标
            float yOffset = vy0 * flyTime - gravity / 2 * flyTime * flyTime;//偏移纵坐标
            transform.position = new Vector3(startPos.x + xOffset, startPos.y + yOffset, startPos.z);//移动物体
            // vy0 - g·t is the current vertical speed and dir·vx0 the horizontal one, so the
            // arctangent gives the path's slope in degrees. The dir > 0 branch adds 180 to face
            // the other way.
            if (dir > 0)
                transform.rotation = Quaternion.AngleAxis(-(float)(Math.Atan((vy0 - gravity * flyTime) / (dir * vx0)) * 180 / Math.PI + 180), Vector3.back);//旋转角度
            else
                transform.rotation = Quaternion.AngleAxis(-(float)(Math.Atan((vy0 - gravity * flyTime) / (dir * vx0)) * 180 / Math.PI), Vector3.back);//旋转角度
        }
    }

    public class WeaponSpear : IWeapon
    {
        public WeaponSpear() { }
        /// <summary>
        /// Empty flight hooks: a spear deals damage only through the trigger list and FixedUpdate.
        /// </summary>
        protected override void endFly(IBeAttack aim) { }
        protected override void startFly() { }
    }
}
