/*
 * Runs a miner's gather-and-deliver loop. status_attack walks to the aim, swings on an AttackRate
 * cooldown and adds Damage to bagGold. Once the bag reaches BagCapacity, it walks to the home
 * drop-off line and hands the gold to its king. _isAttacking locks the moving states during a
 * swing and is cleared only when onAttackAction receives type 2. status_moveTo also deposits
 * carried gold whenever the miner stands beyond x = ±30.
 */
using stick.dao;
using UnityEngine;

namespace stick.role
{
    public class RoleMiner : IRole
    {
        /// <summary>
        /// Gold being carried. status_attack keeps it between 0 and BagCapacity, and every deposit
        /// resets it to 0.
        /// </summary>
        [HideInInspector]
        public int bagGold;

        /// <summary>
        /// The drop-off line's x: -31 on the left king's side and +31 on the right.
        /// </summary>
        [HideInInspector]
        public const float putGoldLine = 31f;

        bool _isAttacking;

        public RoleMiner()
        {
        }

        protected override void Initialized ()
        {
            bagGold = 0;
        }

        /// <summary>
        /// Type 1 only plays the swing sound, type 2 releases the attack lock, and other values do
        /// nothing.
        /// </summary>
        public void onAttackAction(int type)
        {
            switch (type)
            {
                case 1:
                    _audioClient.playEffect("musics/effect_miner_attack");
                    break;
                case 2:
                    _isAttacking = false;
                    break;
            }
        }

        protected override void status_attack ()
        {
            if (_isAttacking || _elapseBackup < _durationBackup)
            {
                MoveDir = Vector3.zero;
                return;
            }
            // While the bag is not full the miner gathers from _aim; once full it delivers.
            if (bagGold < BagCapacity)
            {
                var dir = _aim.position - this.transform.position;
                dir.y = 0f;
                if (Vector3.Dot(dir.normalized, transform.forward) < 0.96f)
                {
                    Quaternion targetRotation = Quaternion.LookRotation (dir.normalized);
                    transform.rotation = Quaternion.Slerp (transform.rotation, targetRotation, rotationSlerpInterval);
                }
                // Outside attackRange the miner walks toward the aim. Inside it, the miner waits
                // until _elapseAttack exceeds AttackRate, then swings once.
                if (dir.sqrMagnitude > _role_baseinfo.attackRange * _role_baseinfo.attackRange)
                {
                    MoveDir = dir.normalized;

                    _character.SimpleMove(MoveDir * MoveSpeed);
                    _animation.SetBool("walk", true);
                    _animation.SetBool("idle", false);
                    _animation.Play("walk");
                }
                else
                {
                    if (_elapseAttack > AttackRate)
                    {
                        MoveDir = Vector3.zero;
                        _elapseAttack = 0f;
                        _isAttacking = true;
                        _animation.SetBool("idle", false);
                        _animation.SetBool("walk", false);
                        _animation.Play("attack", 0, 0f);

                        // Damage is truncated to int and the total is capped. With Damage 7.9 and
                        // BagCapacity 20, the bag goes 0, 7, 14, then 21 clipped to 20, which
                        // switches the miner to delivery.
                        bagGold += (int)Damage;
                        if (bagGold > BagCapacity)
                        {
                            bagGold = BagCapacity;
                        }
                    }
                }
            }
            else
            {
                _animation.SetBool("walk", true);
                _animation.SetBool("idle", false);
                _animation.Play("walk");
                // The target keeps the current z and changes only x to the drop-off line, so the
                // miner walks straight across.
                var pos = base.transform.position;
                pos.x = _king.isLeft ? -putGoldLine : putGoldLine;
                var dir = pos - base.transform.position;
                dir.y = 0f;
                if (Vector3.Dot(dir.normalized, transform.forward) < 0.96f)
                {
                    Quaternion targetRotation = Quaternion.LookRotation (dir.normalized);
                    transform.rotation = Quaternion.Slerp (transform.rotation, targetRotation, rotationSlerpInterval);
                }
                // Within 0.1 units of the line, the whole bag goes to the king at the miner's
                // position and the bag is emptied.
                if (dir.sqrMagnitude > 0.01f)
                {
                    MoveDir = dir.normalized;
                    _character.SimpleMove(MoveDir * MoveSpeed);
                }
                else
                {
                    _king.addGold(bagGold, transform.position);
                    bagGold = 0;
                }
            }
        }

        protected override void status_idle ()
        {
            // MoveDir is cleared even while locked. When not locked, the miner faces its own king.
            MoveDir = Vector3.zero;
            if (_isAttacking || _elapseBackup < _durationBackup)
            {
                return;
            }

            transform.LookAt(_king.transform);

            _animation.SetBool("walk", false);
            _animation.SetBool("idle", true);
        }

        protected override void status_moveTo ()
        {
            if (_isAttacking || _elapseBackup < _durationBackup)
            {
                MoveDir = Vector3.zero;
                return;
            }
            var dir = _pos - this.transform.position;
            dir.y = 0f;
            
            // On arrival the miner faces the enemy king and idles, but its Status stays as it is.
            if (dir.sqrMagnitude > 0.01f)
            {
                _animation.Play("walk");
                _animation.SetBool("walk", true);
                _animation.SetBool("idle", false);

                MoveDir = dir.normalized;

                if (Vector3.Dot(MoveDir, transform.forward) < 0.96f)
                {
                    Quaternion targetRotation = Quaternion.LookRotation (MoveDir);
                    transform.rotation = Quaternion.Slerp (transform.rotation, targetRotation, rotationSlerpInterval);
                }
                _character.SimpleMove(MoveDir * MoveSpeed);
            }
            else
            {
                transform.LookAt(_enemyKing.transform);
                _animation.SetBool("idle", true);
                _animation.SetBool("walk", false);
            }
            // This check runs whatever the movement did: past x = 30 on either side, any carried
            // gold is deposited.
            const float max = 30;
            if (transform.position.x > max || transform.position.x < -max)
            {
                if (bagGold > 0)
                {
                    _king.addGold(bagGold, transform.position);
                    bagGold = 0;
                }
            }
        }

        protected override void status_follow_attack ()
        {
            if (_isAttacking || _elapseBackup < _durationBackup)
            {
                MoveDir = Vector3.zero;
                return;
            }
            var dir = _follow.position - this.transform.position;
            dir.y = 0f;
            
            // Moves toward _follow only beyond arriveRange, without setting MoveDir or any
            // animation.
            if (dir.sqrMagnitude > _role_baseinfo.arriveRange * _role_baseinfo.arriveRange)
            {
                _character.SimpleMove(dir.normalized * MoveSpeed);
            }
        }

        protected override void status_prepare ()
        {
            if (_isAttacking || _elapseBackup < _durationBackup)
            {
                MoveDir = Vector3.zero;
                return;
            }
            var dir = _follow.position - this.transform.position;
            dir.y = 0f;
            // Once _follow is farther than chaseRange, the miner switches to Attack.
            if (dir.sqrMagnitude > _role_baseinfo.chaseRange * _role_baseinfo.chaseRange)
            {
                Status = IRole.RoleStatus.Attack;
            }
        }

        protected override void status_die ()
        {
            _animation.Play ("die");
        }
    }
}
