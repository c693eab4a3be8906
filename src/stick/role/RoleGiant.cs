/*
 * Drives a giant unit through its per-state behaviour. The status_ methods steer it with a
 * CharacterController toward a move point, a follow target or an attack aim, and set the Animator
 * to match. onAttackAction responds to numbered attack steps with a ground shock that stuns every
 * enemy near a point ahead of the giant. The _isAttacking flag locks the two: status_attack sets
 * it when a swing starts, and the moving states stand still until onAttackAction receives type 4
 * and clears it. These methods read the squared ranges and the enemy layer that Initialized fills.
 */
using System.Collections.Generic;
using stick.dao;
using UnityEngine;

namespace stick.role
{
    public class RoleGiant : IRole
    {
        /// <summary>
        /// Effect prefab, cloned into _instanceShock on the first shock; that one clone is reused
        /// for every later shock.
        /// </summary>
        [SerializeField]
        GameObject _prefabShock;
        GameObject _instanceShock;
        bool _isAttacking;
        /// <summary>
        /// Ranges are stored squared so the distance checks can compare them directly against
        /// sqrMagnitude.
        /// </summary>
        float _sqrAttack;
        float _sqrArrive;
        float _sqrChase;
        int mineLayer;
        int enemyLayer;

        public RoleGiant()
        {
        }

        protected override void Initialized ()
        {
            _sqrAttack = _role_baseinfo.attackRange * _role_baseinfo.attackRange;
            _sqrArrive = _role_baseinfo.arriveRange * _role_baseinfo.arriveRange;
            _sqrChase = _role_baseinfo.chaseRange * _role_baseinfo.chaseRange;

            // Layers are chosen by side: for the left king's units, allies are on "Mine" and foes
            // on "Enemy", and the right side swaps them. enemyLayer is later turned into the mask
            // 1 << enemyLayer.
            mineLayer = LayerMask.NameToLayer(_king.isLeft ? "Mine" : "Enemy");
            enemyLayer = LayerMask.NameToLayer(_king.isLeft ? "Enemy" : "Mine");
        }

        /// <summary>
        /// Does nothing and does not call the base version, so being backed up leaves _isAttacking
        /// as it was.
        /// </summary>
        protected override void be_back_up (Vector3 pos, float radius)
        {
            
        }

        public void onAttackAction(int type)
        {
            // Types 1, 2 and 3 all fire the same shock, type 4 releases the attack lock, and any
            // other value is ignored.
            switch (type)
            {
                case 1:
                case 2:
                case 3:
                    {
                        _audioClient.playEffect("musics/effect_giant_attack");
                        if (null == _instanceShock)
                        {
                            _instanceShock = Object.Instantiate<GameObject>(_prefabShock);
                        }
                        // The shock centre is attackRange straight ahead of the giant, dropped to
                        // y = 0. With attackRange 2, at the origin and facing +z, it lands at
                        // (0,0,2).
                        var pos = transform.position + transform.forward * _role_baseinfo.attackRange;
                        pos.y = 0;
                        _instanceShock.transform.position = pos;
                        var particle_system = _instanceShock.GetComponent<ParticleSystem>();
                        particle_system.Play();
                        // A single stun debuff, tagged with this unit's SerializationId, is shared
                        // by every target hit. dirs holds only the giant's own position and is
                        // passed with each hit.
                        var debuff = BuffFactory.buildDebuff(DebuffType.Stun, DamageType.Physical, 0, BuffFactory.DefaultTime);
                        debuff.serial_number = this.SerializationId;
                        var debuffs = new List<Debuff>();
                        debuffs.Add(debuff);
                        var dirs = new List<Vector3>();
                        dirs.Add(transform.position);
                        // 范围伤害
                        var list = Physics.OverlapSphere(pos, _role_baseinfo.attackRange * 2, 1 << enemyLayer);
                        // The sphere has a radius of twice attackRange around the shock point.
                        // With attackRange 2 it reaches from 2 units behind the giant to 6 ahead.
                        // Only enemy-layer colliders are returned, and those without an IBeAttack
                        // are skipped.
                        for (int i = 0; i < list.Length; i++)
                        {
                            IBeAttack ibeAttack = list[i].GetComponent<IBeAttack>();
                            if (ibeAttack != null)
                            {
                                ibeAttack.beAttack(Damage, debuffs, dirs, 1f);
                            }
                        }
                        break;
                    }
                case 4:
                    // Within this class, the only place that releases the lock status_attack sets.
                    _isAttacking = false;
                    break;
            }
        }

        public void onGiantWalk()
        {
            _audioClient.playEffect("musics/effect_giant_walk");
        }

        protected override void status_attack ()
        {
            // While a swing plays or backup time is still running, the giant stands still and
            // skips steering.
            if (_isAttacking || _elapseBackup < _durationBackup)
            {
                MoveDir = Vector3.zero;
                return;
            }
            if (null == _aim)
            {
                Debug.LogError("error: _aim is null.");
                return;
            }

            var dir = _aim.position - this.transform.position;
            float sqrMag = dir.sqrMagnitude;
            // Outside attack range the giant runs toward the aim. Beyond arriveRange, the z
            // component of the heading is zeroed before it is normalized.
            if (sqrMag > _sqrAttack)
            {
                if (sqrMag > _sqrArrive)
                {
                    dir.z = 0;
                }
                _animation.SetBool("idle", false);
                _animation.SetBool("run", true);
                _animation.Play ("run");

                // 0.96 is the cosine of about 16 degrees, so the Slerp turn is applied only while
                // the heading is off by more than that.
                if (Vector3.Dot(dir.normalized, transform.forward) < 0.96f)
                {
                    Quaternion targetRotation = Quaternion.LookRotation (dir.normalized);
                    transform.rotation = Quaternion.Slerp (transform.rotation, targetRotation, rotationSlerpInterval);
                }
                _character.SimpleMove(dir.normalized * MoveSpeed);
            }
            else
            {
                // In range, the giant first turns to face the aim. The swing starts on the first
                // frame it already faces within that angle, and no AttackRate wait is checked
                // before the lock is set.
                if (Vector3.Dot(dir.normalized, transform.forward) < 0.96f)
                {
                    Quaternion targetRotation = Quaternion.LookRotation (dir.normalized);
                    transform.rotation = Quaternion.Slerp (transform.rotation, targetRotation, rotationSlerpInterval);
                }
                else
                {
                    _isAttacking = true;
                    _animation.SetBool("idle", true);
                    _animation.SetBool("run", false);
                    _elapseAttack = 0f;

                    // Next(300) gives 0 to 299. Values 0-99 play "attack" and 101-199 play
                    // "attack_2". The value 100 and 200-299 play "duodi", which makes "duodi"
                    // slightly the most likely.
                    var num = _random.Next(300);
                    if (num < 100)
                    {
                        _animation.Play ("attack");
                    }
                    else if (100 < num && num < 200)
                    {
                        _animation.Play ("attack_2");
                    }
                    else
                    {
                        _animation.Play ("duodi");
                    }
                }
            }
        }

        protected override void status_die ()
        {
            _audioClient.playEffect("musics/effect_giant_die");
            _animation.SetBool("idle", false);
            _animation.SetBool("run", false);
            _animation.Play ("die");

            // The shock is destroyed only if one was ever spawned.
            if (null != _instanceShock)
            {
                Object.Destroy(_instanceShock);
            }
        }

        protected override void status_follow_attack ()
        {
            // The same lock and backup guard as status_attack.
            if (_isAttacking || _elapseBackup < _durationBackup)
            {
                MoveDir = Vector3.zero;
                return;
            }

            _animation.SetBool("run", true);
            _animation.SetBool("idle", false);
            _animation.Play ("run");

            // The heading toward the follow point is flattened to the ground plane.
            var dir = _follow.position - this.transform.position;
            dir.y = 0f;
            // Retargets when there is no aim or the aim is beyond 1.5 times attackRange (2.25 is
            // 1.5 squared). With attackRange 2, that means beyond 3 units, which is also the scan
            // radius.
            if (null == _aim || (_aim.position - this.transform.position).sqrMagnitude > _sqrAttack * 2.25f)
            {
                var list = Physics.OverlapSphere(this.transform.position, _role_baseinfo.attackRange * 1.5f, 1 << enemyLayer);
                IRole kill_role = null;
                IKing king = null;
                // Keeps the first IRole and the first IKing found. After the loop a role is
                // preferred over a king, whatever order the colliders came in.
                for (int i = 0; i < list.Length; i++)
                {
                    IBeAttack ibeAttack = list[i].GetComponent<IBeAttack>();
                    // 随机取敌人及君王
                    if (null == kill_role && null != ibeAttack as IRole)
                    {
                        kill_role = ibeAttack as IRole;
                    }
                    else if (null == king && null != ibeAttack as IKing)
                    {
                        king = ibeAttack as IKing;
                    }
                    else
                    {

                    }
                }

                // A newly chosen aim is attacked in the same frame through status_attack.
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

                    // With no enemy near, the giant heads for the follow point, but moves only
                    // while more than 0.8 units away (0.64 is 0.8 squared).
                    MoveDir = dir.normalized;

                    if (Vector3.Dot(MoveDir, transform.forward) < 0.96f)
                    {
                        Quaternion targetRotation = Quaternion.LookRotation (MoveDir);
                        transform.rotation = Quaternion.Slerp (transform.rotation, targetRotation, rotationSlerpInterval);
                    }
                    if (dir.sqrMagnitude > 0.64f)
                    {
                        _character.SimpleMove(MoveDir * MoveSpeed);
                    }
                }

            }
            else
            {
                // The current aim is still within 1.5 times attack range, so the giant keeps
                // attacking it.
                this.status_attack();
            }
        }

        protected override void status_idle ()
        {
            // Idle only faces the enemy king and sets the idle bools. It neither moves nor clears
            // MoveDir.
            this.transform.LookAt(this._enemyKing.transform);
            _animation.SetBool("idle", true);
            _animation.SetBool("run", false);
        }

        protected override void status_moveTo ()
        {
            if (_isAttacking || _elapseBackup < _durationBackup)
            {
                MoveDir = Vector3.zero;
                return;
            }
            var force = _pos - this.transform.position;
            force.y = 0f;
            // Arrival is within 0.1 units on the ground plane (0.01 squared). Once there, the
            // giant switches itself to Idle.
            if (force.sqrMagnitude > 0.01f)
            {
                _animation.SetBool("idle", false);
                _animation.SetBool("run", true);
                _animation.Play ("run");

                if (Vector3.Dot(force.normalized, transform.forward) < 0.96f)
                {
                    Quaternion targetRotation = Quaternion.LookRotation (force);
                    transform.rotation = Quaternion.Slerp (transform.rotation, targetRotation, rotationSlerpInterval);
                }
                MoveDir = force.normalized;
                _character.SimpleMove(MoveDir * MoveSpeed);
            }
            else
            {
                Status = IRole.RoleStatus.Idle;
            }
        }

        protected override void status_prepare ()
        {
            // Holds the giant still while locked or backing up, and otherwise does nothing.
            if (_isAttacking || _elapseBackup < _durationBackup)
            {
                MoveDir = Vector3.zero;
                return;
            }
        }
    }
}
