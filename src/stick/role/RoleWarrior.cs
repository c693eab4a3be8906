/*
 * Controls a warrior melee unit through the status_ methods. From far off it runs toward the aim.
 * Within arriveRange it walks in at MoveSpeedSlow with the blood strip's buff flag on. Inside
 * attackRange it stabs, once facing the aim and past the AttackRate cooldown. Each stab sets
 * _isAttacking, which makes every status method except status_die return at once until
 * onAttackAction receives a type other than 1.
 */
using stick.dao;
using UnityEngine;

namespace stick.role
{
    public class RoleWarrior : IRole
    {
        enum EWarriorStatus
        {
            Idle,
            WalkFront,
            WalkUp,
            Run
        }
        /// <summary>
        /// The weapon object that Initialized moves onto this side's own layer.
        /// </summary>
        [SerializeField]
        GameObject _weapon;
        float _sqrAttack;
        float _sqrArrive;
        float _sqrChase;
        bool _isAttacking;

        public RoleWarrior()
        {
        }

        protected override void Initialized ()
        {
            _sqrAttack = _role_baseinfo.attackRange * _role_baseinfo.attackRange;
            _sqrArrive = _role_baseinfo.arriveRange * _role_baseinfo.arriveRange;
            _sqrChase = _role_baseinfo.chaseRange * _role_baseinfo.chaseRange;

            // The weapon goes on the side's own layer: "Mine" for the left king and "Enemy" for
            // the right.
            _weapon.layer = LayerMask.NameToLayer(_king.isLeft ? "Mine" : "Enemy");
        }

        public void onAttackAction(int type)
        {
            switch (type)
            {
                // The blow lands only within 1.5 times attackRange and about 30 degrees of facing,
                // with no debuffs or directions passed.
                case 1:
                    if(_aim != null)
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
                // Any type other than 1 ends the stab and unlocks the movement states.
                default:
                    _isAttacking = false;
                    break;
            }
        }

        /// <summary>
        /// Sets exactly one of the four Animator bools. For every state but Idle it also calls Play
        /// on the matching clip.
        /// </summary>
        void change_common_status (EWarriorStatus act_status)
        {
            _animation.SetBool ("idle", act_status == EWarriorStatus.Idle);
            _animation.SetBool ("run", act_status == EWarriorStatus.Run);
            _animation.SetBool ("walkFront", act_status == EWarriorStatus.WalkFront);
            _animation.SetBool ("walkUp", act_status == EWarriorStatus.WalkUp);

            if (act_status == EWarriorStatus.Run)
            {
                _animation.Play ("run");
            }
            else if (act_status == EWarriorStatus.WalkFront)
            {
                _animation.Play ("walk_Front");
            }
            else if (act_status == EWarriorStatus.WalkUp)
            {
                _animation.Play ("walk_UP");
            }
            else
            {

            }
        }

        protected override void status_attack ()
        {
            // While locked or backing up, the warrior returns without touching MoveDir.
            if (_isAttacking || _elapseBackup < _durationBackup)
            {
                return;
            }
            if (null == _aim)
            {
                Debug.LogError ("error: _aim is null.");
                return;
            }

            var force = _aim.position - this.transform.position;
            if (Vector3.Dot(force.normalized, transform.forward) < 0.96f)
            {
                Quaternion targetRotation = Quaternion.LookRotation (force.normalized);
                transform.rotation = Quaternion.Slerp (transform.rotation, targetRotation, rotationSlerpInterval);
            }
            float sqrDis = force.sqrMagnitude;
            // Beyond arriveRange the buff flag is turned off and the warrior runs at MoveSpeed
            // with z zeroed.
            if (sqrDis > _sqrArrive)
            {
                blood_strip.setBuff (false);
                change_common_status (EWarriorStatus.Run);
                force.z = 0;
                _character.SimpleMove(force.normalized * MoveSpeed);
            }
            else if (_sqrAttack < sqrDis && sqrDis < _sqrArrive)
            {
                // Between the two ranges it walks forward at MoveSpeedSlow with the buff flag on.
                // A distance exactly equal to arriveRange passes neither test and drops to the
                // standing branch.
                change_common_status (EWarriorStatus.WalkFront);
                blood_strip.setBuff (true);
                _character.SimpleMove(force.normalized * MoveSpeedSlow);
            }
            else
            {
                change_common_status(EWarriorStatus.Idle);
                blood_strip.setBuff (true);

                // The stab starts only once facing within about 16 degrees of the target and
                // after AttackRate since the last one; until then it keeps turning.
                if (Vector3.Dot(force.normalized, transform.forward) < 0.96f)
                {
                    Quaternion targetRotation = Quaternion.LookRotation (force.normalized);
                    transform.rotation = Quaternion.Slerp (transform.rotation, targetRotation, rotationSlerpInterval);
                }
                else if (_elapseAttack > AttackRate)
                {
                    _elapseAttack = 0f;
                    _isAttacking = true;
                    _animation.Play ("stab_attack");
                }
            }
        }

        protected override void status_idle ()
        {
            if (_isAttacking || _elapseBackup < _durationBackup)
            {
                return;
            }
            // When not locked, idle faces the enemy king.
            transform.LookAt (_enemyKing.transform);
            change_common_status(EWarriorStatus.Idle);
        }

        protected override void status_moveTo ()
        {
            if (_isAttacking || _elapseBackup < _durationBackup)
            {
                return;
            }
            var force = _pos - this.transform.position;
            force.y = 0;
            // Arrival is within 0.1 units on the ground plane, after which the warrior switches
            // itself to Idle.
            if (force.sqrMagnitude > 0.01f)
            {
                change_common_status(EWarriorStatus.Run);
                if (Vector3.Dot(force.normalized, transform.forward) < 0.96f)
                {
                    Quaternion targetRotation = Quaternion.LookRotation (force);
                    transform.rotation = Quaternion.Slerp (transform.rotation, targetRotation, rotationSlerpInterval);
                }
                _character.SimpleMove(force.normalized * MoveSpeed);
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
                return;
            }

            var dir = _follow.position - this.transform.position;
            dir.y = 0;
            // MoveDir stays zero unless the warrior actually moves. It turns toward the follow
            // point every frame and runs only when more than 0.5 units away (0.25 squared).
            MoveDir = Vector3.zero;
            if (Vector3.Dot(dir.normalized, transform.forward) < 0.96f)
            {
                Quaternion targetRotation = Quaternion.LookRotation (dir.normalized);
                transform.rotation = Quaternion.Slerp (transform.rotation, targetRotation, rotationSlerpInterval);
            }
            
            if (dir.sqrMagnitude > 0.25f)
            {
                MoveDir = dir.normalized;
                change_common_status(EWarriorStatus.Run);
                _character.SimpleMove(MoveDir * MoveSpeed);
            }
        }

        protected override void status_prepare ()
        {
            if (_isAttacking || _elapseBackup < _durationBackup)
            {
                return;
            }
            var dir = _follow.position - this.transform.position;
            dir.y = 0;

            // Switches to Attack once the follow target is farther than chaseRange.
            if (dir.sqrMagnitude > _sqrChase)
            {
                Status = IRole.RoleStatus.Attack;
            }
        }

        protected override void status_die ()
        {
            // Death only plays the die clip, with no lock check.
            _animation.Play ("die");
        }
    }
}
