/*
 * Archer unit that fills in the IRole state machine with movement and a two-layer Animator. In
 * attack it chases the target along x, walks to a firing spot attackRange − 1 short of the target,
 * and then to a random nearby point that no other same-layer role occupies. A shot starts when it
 * faces the target, the cooldown has passed and no attack clip is playing. Animation event strings
 * reach onArchidonAttack, which releases an arrow from a reusable queue that addNotUseArrowToQueue
 * refills. Most actions wait out the back-up cooldown first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using stick.weapon;
using System;
using stick.dao;
using stick.utils;

namespace stick.role{

    public class RoleArcher : IRole {

        /// <summary>
        /// Selects the Animator bools and layer weights set by change_common_status.
        /// </summary>
        private enum EArcherStatus{
            Idle,
            StandAttack,
            WalkAttack,
            Run
        }

        #region 属性数据

        [SerializeField]
        private GameObject arrow_on_hand;
        [SerializeField]
        private GameObject arrowPerfab;//箭

        #region 阵法计算队形的范围计算
        /// <summary>
        /// Starting capacity of the arrow queue only; the queue grows beyond it if more arrows come
        /// back.
        /// </summary>
        private const int queue_capacity =20;
        private Queue _queue_arrow;
        /// <summary>
        /// Ranges are stored squared so they can be compared with sqrMagnitude without a square
        /// root.
        /// </summary>
        private float _sqrAttack;   //在攻击范围之内
        private float _sqrArrive;   //是否已经抵达攻击位置
        private float _sqrChase;    //追逐范围
        
        private const float half_z_stand = 0.5f; //z坐标的长度类似宽度
        private const float half_x_stand = 1f; //x坐标类似长度
        private const float interval_stand = 0.2f;//给定后排偏移点的间隔
        private int _myLayer;
        /// <summary>
        /// Starts below ground (y &lt; 0), which forces a new stand point to be picked the first
        /// time one is needed.
        /// </summary>
        private Vector3 _stand_pos = Vector3.down;//后排辅助计算站位点
        #endregion
        #endregion      

        #region 初始化战士属性
        protected override void Initialized()
        {
            _sqrAttack  =   _role_baseinfo.attackRange * _role_baseinfo.attackRange;
            _sqrChase   =   _role_baseinfo.chaseRange * _role_baseinfo.chaseRange;
            _sqrArrive  =   _role_baseinfo.arriveRange * _role_baseinfo.arriveRange;
            _queue_arrow = new Queue(queue_capacity);
			// Archers on the castle layer check overlaps against that layer; others use their
			// side's layer, so only same-side units count as taking a spot.
			int castleLayer = LayerMask.NameToLayer("ArcherCastle");
			if(gameObject.layer == castleLayer)
			{
				_myLayer = castleLayer;
			}else{
				_myLayer = LayerMask.NameToLayer(_king.isLeft ?"Mine" : "Enemy");
			}
        }
        #endregion

        /// <summary>
        /// On "attack" the hand arrow is hidden and a queued arrow reused, or a new one is made on
        /// the side's weapon layer. The arrow is placed at the hand's x and y but the archer's z,
        /// so it stays in the archer's lane. Resetting _elapseAttack starts the cooldown when the
        /// shot is released, not when the clip starts. "getArrow" shows the hand arrow again.
        /// </summary>
        private void onArchidonAttack(string e)
        {
            if (e.Equals("attack"))
            {
                arrow_on_hand.SetActive(false);
                GameObject go = null;
                if (_queue_arrow.Count == 0)
                {                    
                    go = Instantiate(arrowPerfab);
                    string layerStr = _king.isLeft ? "MineWeapon" : "EnemyWeapon";
                    go.layer = LayerMask.NameToLayer(layerStr);
                }
                else
                {
                    go = _queue_arrow.Dequeue() as GameObject;
                }
                // Parenting to the archer's parent lets the arrow move free of the archer after
                // release.
                go.transform.parent = transform.parent;

                go.transform.position = new Vector3(arrow_on_hand.transform.position.x, arrow_on_hand.transform.position.y, transform.position.z);
                go.SetActive(true);
                WeaponArrow arrow = go.GetComponent<WeaponArrow>();
                arrow.aimPos = _aim.position;//确定箭矢飞行的方向
                arrow.damage = Damage;
                arrow._archer = this;
                arrow.Active = true;
                _elapseAttack = 0;
            }else if (e.Equals("getArrow"))
            {                
                arrow_on_hand.SetActive(true);
            }
        }
        #region Archer动画部分改变

        /// <summary>
        /// Layer 1 carries the attack clips: its weight is 0 while running or idle and 1 while
        /// standing or walking to attack. StandAttack also sets "idle", so the legs stay still
        /// while the upper body shoots. Run and WalkAttack start their clips at once through Play.
        /// </summary>
        private void change_common_status(EArcherStatus act_status)
        {
            if (EArcherStatus.Run == act_status || EArcherStatus.Idle == act_status)
            {
                _animation.SetLayerWeight(1, 0);
            }
            else
            {
                _animation.SetLayerWeight(1, 1);//普通攻击动画播放由标志位控制
            }
            _animation.SetBool("idle", EArcherStatus.Idle == act_status || EArcherStatus.StandAttack == act_status);            
            _animation.SetBool("walk", EArcherStatus.WalkAttack == act_status);            
            _animation.SetBool("run",EArcherStatus.Run == act_status);
            if(act_status == EArcherStatus.Run)
            {
                _animation.Play("run");
            }
            if(act_status == EArcherStatus.WalkAttack)
            {
                _animation.Play("walk",0);
            }
        }
        #endregion

        /// <summary>
        /// Returned arrows are parented to the archer, turned off and queued for the next shot.
        /// </summary>
        public void addNotUseArrowToQueue(GameObject arrow)
        {
            arrow.transform.SetParent(this.transform);
            _queue_arrow.Enqueue(arrow);
            arrow.SetActive(false);
        }
        protected override void be_back_up(Vector3 pos, float radius)
        {
            // The attack layer is turned off even when the base method drops the request during
            // its cooldown.
            _animation.SetLayerWeight(1, 0);//手上确保在跑步动画，取消攻击动画播放的能力
            base.be_back_up(pos, radius);
        }

        #region 定义行为
        protected override void status_attack()
        {
            if(null == _aim)
            {//目标敌人已经死亡
                // Status is left unchanged, so this runs again every frame until another order
                // arrives.
                Debug.LogError("error: _aim is null.");
                return;
            }
            if (_elapseBackup < _durationBackup)
            {
                return;
            }

            Vector3 offset = _aim.position - transform.position;
            offset.y = 0;
            float _sqrDistance = offset.sqrMagnitude;
            bool isFacingAim = true;
            // A dot product below 0.96 means the target is more than about 16° off forward; the
            // archer turns and does not start a shot this frame.
            if (Vector3.Dot(offset.normalized, transform.forward) < 0.96f)
            {//转身动作
                isFacingAim = false;
                Quaternion lookDir = Quaternion.LookRotation(offset);
                transform.rotation = Quaternion.Slerp(transform.rotation, lookDir, rotationSlerpInterval);
            }
            Vector3 final_dest = _aim.position;//暂时定最终的
            if (_sqrDistance <= _sqrArrive)
            {//在攻击范围
                int shortAttackRange = _role_baseinfo.attackRange   - 1;
                Vector3 attack_pos = new Vector3();                
                attack_pos.y = 0;
                attack_pos.z = _aim.position.z;
                // If the target is further than attackRange − 1 on x, the spot is that far back
                // from the target on the archer's side; otherwise the archer keeps its x. Example:
                // attackRange 8, archer at x 0, target at x 12 gives spot x 5; a target at x 4
                // leaves the archer at x 0.
                attack_pos.x = Math.Abs(offset.x) > shortAttackRange ? offset.x > 0 ? _aim.position.x - shortAttackRange : _aim.position.x + shortAttackRange : transform.position.x;
                final_dest = attack_pos;
                // Only near the spot (within 1 on x and 0.5 on z) is a finer stand point chosen;
                // before that the archer walks to the spot itself.
                if (Math.Abs(transform.position.x - attack_pos.x) <= half_x_stand)
                {
                    if (Math.Abs(transform.position.z - attack_pos.z) <= half_z_stand)
                    {
                        bool isOccupied = false;//this position is occupied by another role
                        int try_count = 10;//最多尝试的位置点10个                            
                        // A stand point is kept while it stays inside the box around the spot and
                        // is free. Otherwise up to nine candidates are tried: x from spot −1.0 to
                        // +0.6 and z from −0.5 to +0.1, in 0.2 steps. If all nine are taken, the
                        // last one is used anyway.
                        while ((Math.Abs(_stand_pos.x - attack_pos.x) > half_x_stand || Math.Abs(_stand_pos.z - attack_pos.z) > half_z_stand
                            || _stand_pos.y < 0 || isOccupied) && --try_count > 0)
                        {
                            _stand_pos.x = attack_pos.x - half_x_stand + interval_stand * _random.Next(0, 9);
                            _stand_pos.z = attack_pos.z - half_z_stand + interval_stand * _random.Next(0, 4);
                            _stand_pos.y = 0;
                            #region 保证不会穿到敌人的身体
                            Collider[] colliders = Physics.OverlapBox(_stand_pos, new Vector3(half_x_stand, 0, half_z_stand), Quaternion.identity, 1 << _myLayer);
                            int other_occupied = 0;
                            for (int i = 0; i < colliders.Length; ++i)
                            {
                                var other_pos = colliders[i].transform.position;//other 物体的位置
                                var role = colliders[i].GetComponent<IRole>();
                                if (null == role || role.SerializationId == SerializationId)
                                {
                                    continue;
                                }
                                // Another role counts as taking the point only if it is within
                                // 0.08 on both x and z.
                                if (Math.Abs(other_pos.x - _stand_pos.x) <= 0.08f && Math.Abs(other_pos.z - _stand_pos.z) <= 0.08f)
                                {//这个位置已经被其他单位占据了或者某些障碍物遮挡了
                                    ++other_occupied;
                                }
                            }
                            isOccupied = other_occupied > 0;
                        #endregion
                        }
                        final_dest = _stand_pos;//确认最终位置
                    }
                }
                offset = final_dest - transform.position;
                // Farther than 0.1 units from the destination, the archer walks at the slowed
                // speed with canAttack off; closer than that it stops and stands to shoot.
                if(offset.sqrMagnitude > 0.01)
                {
                    _animation.SetBool("canAttack",false);
                    change_common_status(EArcherStatus.WalkAttack);
                    MoveDir = offset.normalized;
                    _character.SimpleMove(MoveDir * MoveSpeedSlow);
                }else{
                    MoveDir = Vector3.zero;
                    _animation.SetBool("canAttack",true);    
                    change_common_status(EArcherStatus.StandAttack);
                }
                int animeHash = _animation.GetCurrentAnimatorStateInfo(1).shortNameHash;
                // A new shot starts on layer 1 only when the archer faces the target, the cooldown
                // has passed and none of the three attack stages is already playing, so the chain
                // is not restarted mid-shot.
                if (isFacingAim && _elapseAttack > AttackRate && animeHash != Animator.StringToHash("attack_stage_0")
                    && animeHash != Animator.StringToHash("attack_stage_1") && animeHash != Animator.StringToHash("attack_stage_2"))
                {
                    _animation.Play("attack_stage_0",1);
                }
            }
            else
            {//追赶敌人
                change_common_status(EArcherStatus.Run);
                // Outside arrive range the chase runs only along x at full speed, keeping the
                // archer in its own z lane.
                offset.z = 0;
                MoveDir = offset.normalized;
                _character.SimpleMove(MoveDir * MoveSpeed);
            }
        }

        protected override void status_idle()
        {
            if (_elapseBackup < _durationBackup)
            {
                return;
            }
            MoveDir = Vector3.zero;
            change_common_status(EArcherStatus.Idle);
            // An idle archer keeps facing the enemy king.
            transform.LookAt(_enemyKing.transform);
        }

        protected override void status_moveTo()
        {
            if (_elapseBackup < _durationBackup)
            {
                return;
            }
            Vector3 offset = _pos - transform.position ;
			offset.y = 0;
            // Stops within 0.1 units of the target and falls back to Idle; otherwise it turns
            // gradually and runs at full speed.
            if (offset.sqrMagnitude > 0.01)
            {
                MoveDir = offset.normalized;
                if (Vector3.Dot(MoveDir, transform.forward) <0.96f)
                {
                    Quaternion lookDir = Quaternion.LookRotation(MoveDir);
                    transform.rotation = Quaternion.Slerp(transform.rotation, lookDir, rotationSlerpInterval);
                }
				change_common_status(EArcherStatus.Run);
                _character.SimpleMove(MoveDir * MoveSpeed);
            }else{
                Status = RoleStatus.Idle;
            }
        }

        protected override void status_follow_attack()
        {
            if (_elapseBackup < _durationBackup)
            {
                return;
            }
            change_common_status(EArcherStatus.Run);
            Vector3 offset = _follow.position - transform.position ;
			offset.y = 0;
			// Keeps running toward the followed unit until it is within attack range, then holds
			// still.
			if(offset.sqrMagnitude > _sqrAttack)
			{
                MoveDir = offset.normalized;
                _character.SimpleMove(MoveDir * MoveSpeed);
            }
			else{
                MoveDir = Vector3.zero;
			}
        }

        protected override void status_prepare()
        {
            MoveDir = Vector3.zero;
            Vector3 offset = _follow.position - transform.position;
            offset.y = 0;
            // Switches to Attack once the followed unit is beyond arrive range.
            if (offset.sqrMagnitude > _sqrArrive)
            {
                Status = RoleStatus.Attack;
            }
        }
        #endregion

        /// <summary>
        /// The attack layer is turned off so the die clip on layer 0 shows on the whole body.
        /// </summary>
        protected override void status_die(){
            _audioClient.playEffect("musics/effect_common_die");
            _animation.SetLayerWeight(1, 0);//手上确保在跑步动画，取消攻击动画播放的能力
			_animation.Play("die",0);
		}


    }
}
