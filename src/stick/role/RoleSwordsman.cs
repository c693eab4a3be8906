/*
 * Controls a swordsman melee unit. The status_ methods steer it with a CharacterController toward
 * a move point, a follow target or an attack aim, and set the animation through
 * change_common_status. status_attack adds a leap: when the cooldown is ready and the aim's
 * position predicted jumpTime ahead is 1.4 to 2.2 units away in front, it plays a jump attack. The
 * jump_move coroutine then pushes the unit forward. The _isAttacking lock set on each swing is
 * released by onAttackAction for any type other than 1, or by being backed up.
 */
using System.Collections;
using System.Collections.Generic;
using stick.dao;
using UnityEngine;

namespace stick.role
{
    public class RoleSwordsman : IRole
    {
        bool _isAttacking;
        float _sqrAttack;
        float _sqrArrive;
        float _sqrChase;
        /// <summary>
        /// Holds a bitmask rather than a layer index, ready for the overlap scan in
        /// status_follow_attack.
        /// </summary>
        int enemyLayerMask;

        // 剑士特殊角色：追击跳跃
        const float jumpSpeed = 3.5f;
        /// <summary>
        /// SimpleMove takes a speed per second, so the leap covers about 3.5 × 0.4 = 1.4 units.
        /// </summary>
        const float jumpTime = 0.4f;

        public RoleSwordsman()
        {
        }

        protected override void Initialized ()
        {
            _sqrAttack = _role_baseinfo.attackRange * _role_baseinfo.attackRange;
            _sqrArrive = _role_baseinfo.arriveRange * _role_baseinfo.arriveRange;
            _sqrChase = _role_baseinfo.chaseRange * _role_baseinfo.chaseRange;

            // Enemies are on "Enemy" for the left king's units and on "Mine" for the right's.
            enemyLayerMask = 1 << LayerMask .NameToLayer (_king.isLeft ? "Enemy" : "Mine");
        }

        enum ESwordStatus
        {
            Idle,
            Run,
            Walk,
            
        }
        /// <summary>
        /// Sets exactly one of the three Animator bools, and calls Play on the walk or run state.
        /// Idle only changes the bools.
        /// </summary>
        void change_common_status (ESwordStatus act_status)
        {
            _animation.SetBool ("run", act_status == ESwordStatus.Run);
            _animation.SetBool ("idle", act_status == ESwordStatus.Idle);
            _animation.SetBool ("walk", act_status == ESwordStatus.Walk);

            if (act_status == ESwordStatus.Walk)
            {
                _animation.Play ("walk");
            }
            if (act_status == ESwordStatus.Run)
            {
                _animation.Play ("run");
            }
        }

        /// <summary>
        /// Being pushed back releases the attack lock after the base handling, so status_attack can
        /// act again once backup time has passed.
        /// </summary>
        protected override void be_back_up (Vector3 pos, float radius)
        {
            base.be_back_up (pos, radius);
            _isAttacking = false;
        }

        public void onAttackAction(int type)
        {
            switch (type)
            {
                // Hit test when the blow lands. The aim must be within 1.5 times attackRange (2.25
                // times the squared range) and within about 30 degrees of facing (cos 30° ≈
                // 0.866). No debuffs or directions are passed.
                case 1:
                    if(null != _aim)
                    {
                        var dir = _aim.position - this.transform.position;
                        float dot = Vector3.Dot(dir.normalized, transform.forward);
                        if(dir.sqrMagnitude <= _sqrAttack * 1.5f*1.5f && dot > 0.866)
                        {
                            var ibeAttack = _aim.GetComponent<IBeAttack>();
                            ibeAttack.beAttack(Damage, null, null, 0f);
                        }
                    }
                    break;
                // Every other type ends the swing and frees the movement states.
                default:
                    _isAttacking = false;
                    break;
            }
        }

        protected override void status_attack ()
        {
            // The null check comes before the lock check, so a missing aim is logged even
            // mid-swing.
            if (null == _aim)
            {
                Debug.LogError ("error: _aim is null.");
                return;
            }

            if (_isAttacking || _elapseBackup < _durationBackup)
            {
                MoveDir = Vector3.zero;
                return;
            }
            // 追击动作，示意效果
            if (_role_type == RoleType.Swordsman && _elapseAttack > AttackRate)
            {
                // Leads the target: a moving IRole's position is pushed forward by MoveDir ×
                // MoveSpeed × jumpTime. At speed 2 that is 0.8 units ahead.
                var pos = _aim.position;
                var role = _aim.GetComponent<IRole>();
                if (null != role)
                {
                    pos = _aim.position + role.MoveDir * role.MoveSpeed * jumpTime;
                }

                var dir = pos - this.transform.position;
                var dis = dir.magnitude;
                // Leaps only if the predicted point is 1.4 to 2.2 units away and already within
                // about 16 degrees of facing. For example, a target 1.3 units off running straight
                // away at speed 2 predicts 2.1 and triggers the leap.
                if (1.4f < dis && dis < 2.2f && Vector3.Dot(dir.normalized, transform.forward) > 0.96f)
                {
                    MoveDir = dir.normalized;
                    _elapseAttack = 0f;
                    _isAttacking = true;
                    _animation.Play ("jump_attack");
                    // Started by name so that StopCoroutine("jump_move") in status_die can stop
                    // it. The lock stays set until onAttackAction or be_back_up clears it.
                    StartCoroutine("jump_move", MoveDir);
                    return;
                }
            }

            var force = _aim.position - this.transform.position;
            if (Vector3.Dot(force.normalized, transform.forward) < 0.96f)
            {
                Quaternion targetRotation = Quaternion.LookRotation (force.normalized);
                transform.rotation = Quaternion.Slerp (transform.rotation, targetRotation, rotationSlerpInterval);
            }
            float sqrDis = force.sqrMagnitude;
            // Beyond arriveRange, z is zeroed before running. Between attackRange and arriveRange,
            // the unit runs straight at the aim. Inside attackRange it stands.
            if (sqrDis > _sqrArrive)
            {

                change_common_status (ESwordStatus.Run);
                force.z = 0;
                MoveDir = force.normalized;
                _character.SimpleMove(MoveDir * MoveSpeed);
            }
            else if (_sqrAttack < sqrDis && sqrDis <= _sqrArrive)
            {
                change_common_status (ESwordStatus.Run);
                MoveDir = force.normalized;
                _character.SimpleMove(MoveDir * MoveSpeed);
            }
            else
            {
                MoveDir = Vector3.zero;

                change_common_status(ESwordStatus.Idle);
                // Swings only once the AttackRate cooldown has passed and the unit faces the aim
                // within about 16 degrees.
                if (_elapseAttack > AttackRate && Vector3.Dot(force.normalized, transform.forward) >= 0.96f)
                {
                    _elapseAttack = 0f;
                    _isAttacking = true;
                    // Next(100) yields 0-99: 51-99 (49 values) stab and 0-50 (51 values) hew.
                    if (_random.Next(100) > 50)
                    {
                        _animation.Play ("stab_attack");
                    }
                    else
                    {
                        _animation.Play ("hew_attack");
                    }
                }
            }
        }

        IEnumerator jump_move(Vector3 dir)
        {
            // Moves every frame at jumpSpeed along the fixed direction until jumpTime of frame
            // time has run out. At 60 fps that is about 24 frames.
            float elapseJumpTime = jumpTime;
            while (elapseJumpTime > 0)
            {
                _character.SimpleMove (dir * jumpSpeed);
                elapseJumpTime -= Time.deltaTime;
                yield return null;
            }
        }

        protected override void status_idle ()
        {
            change_common_status(ESwordStatus.Idle);
            MoveDir = Vector3.zero;
            // Idle has no lock check: it always clears MoveDir and faces the enemy king.
            transform.LookAt (_enemyKing.transform);
        }

        protected override void status_moveTo ()
        {
            if (_isAttacking || _elapseBackup < _durationBackup)
            {
                MoveDir = Vector3.zero;
                return;
            }
            var force = _pos - this.transform.position;
            force.y = 0;
            // Arrival is within 0.1 units on the ground plane, after which the unit switches
            // itself to Idle.
            if (force.sqrMagnitude > 0.01f)
            {
                change_common_status(ESwordStatus.Run);
                MoveDir = force.normalized;

                if (Vector3.Dot(MoveDir, transform.forward) < 0.96f)
                {
                    Quaternion targetRotation = Quaternion.LookRotation (MoveDir);
                    transform.rotation = Quaternion.Slerp (transform.rotation, targetRotation, rotationSlerpInterval);
                }
                _character.SimpleMove(MoveDir * MoveSpeed);
            }
            else
            {
                Status = IRole.RoleStatus.Idle;
            }
        }

        protected override void status_follow_attack ()
        {
            if (_isAttacking || _elapseBackup < _durationBackup)
            {
                MoveDir = Vector3.zero;
                return;
            }

            change_common_status(ESwordStatus.Run);

            var dir = _follow.position - this.transform.position;
            dir.y = 0f;

            // Retargets when there is no aim or the aim is beyond 1.5 times attackRange, the same
            // distance as the scan radius.
            if (null == _aim || (_aim.position - this.transform.position).sqrMagnitude > _sqrAttack * 2.25f)
            {
                var list = Physics.OverlapSphere(this.transform.position, _role_baseinfo.attackRange * 1.5f, enemyLayerMask);
                IRole kill_role = null;
                IKing king = null;
                // Keeps the first IRole and the first IKing found. A role then wins over a king
                // regardless of collider order.
                for (int i = 0; i < list.Length; i++)
                {
                    IBeAttack ibeAttack = list[i].GetComponent<IBeAttack>();
                    // 随机取敌人及君王
                    if (null == kill_role && null != ibeAttack as IRole)
                    {
                        kill_role = ibeAttack as IRole;
                    }
                    else if (null == king && ibeAttack as IKing != null)
                    {
                        king = ibeAttack as IKing;
                    }
                    else
                    {

                    }
                }

                if (null != kill_role)
                {
                    _aim = kill_role.transform;
                    status_attack ();
                }
                else if (null != king)
                {
                    _aim = king.transform;
                    status_attack ();
                }
                else
                {
                    MoveDir = dir.normalized;
                    if (Vector3.Dot(MoveDir, transform.forward) < 0.96f)
                    {
                        Quaternion targetRotation = Quaternion.LookRotation (MoveDir);
                        transform.rotation = Quaternion.Slerp (transform.rotation, targetRotation, rotationSlerpInterval);
                    }
                    // Moves toward the follow point only while more than 0.8 units away (0.64 is
                    // 0.8 squared).
                    if (dir.sqrMagnitude > 0.64f)
                    {
                        _character.SimpleMove(MoveDir * MoveSpeed);
                    }
                }

            }
            else
            {
                this.status_attack();
            }
        }

        protected override void status_prepare ()
        {
            // Prepare ignores the lock and only watches the follow target, switching to Attack
            // when it is beyond chaseRange.
            MoveDir = Vector3.zero;
            var dir = _follow.position - this.transform.position;
            dir.y = 0;

            if (dir.sqrMagnitude > _role_baseinfo.chaseRange * _role_baseinfo.chaseRange)
            {
                Status = IRole.RoleStatus.Attack;
            }
        }

        protected override void status_die ()
        {
            _animation.Play ("die");
            // Stopping by name matches the string-started coroutine, so a leap in progress stops
            // moving the unit.
            StopCoroutine ("jump_move");
        }
    }
}
