/*
 * Drives a wizard unit through per-state handlers plus a periodic summon. sub_update advances the
 * summon timer and, when a summon is due, plays the call animation and takes the unit out of
 * control. onWizardAction then reacts to event names: call shows the summon effect, attack
 * detonates at the target and stuns nearby enemies, and call_end restores control and adds a son
 * to the king. The attack, move and follow handlers hold still while any attack, backup or call
 * timer is still under its duration.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using stick.dao;
using System;

namespace stick.role {
	public class RoleWizard : IRole {
		[SerializeField]
		private GameObject _prefab_boom;
		private Transform _instance_boom;
		[SerializeField]
		private GameObject _prefab_call;
		private Transform _instance_call;
		private float _elapseCall;
		private const float _IntervalCall = 5;
		private const float _durationAttack = 1.2f;
		private const float _durationCall = 1.4f;
		private float _sqrAttack;
		private float _sqrArrive;
		private float _sqrChase;
		private List<IRole> _son_list;		// 召唤的小兵

		protected override void Initialized() {
			_elapseCall = 0;
			_instance_call = null;
			_instance_boom = null;
			_son_list = new List<IRole>();
			_sqrAttack = _role_baseinfo.attackRange * _role_baseinfo.attackRange;
			_sqrArrive = _role_baseinfo.arriveRange * _role_baseinfo.arriveRange;
			_sqrChase = _role_baseinfo.chaseRange * _role_baseinfo.chaseRange;
		}

		protected override void status_attack() {
			_animation.SetBool("idle", false);
			_animation.SetBool("run", false);
			if (null == _aim) {
				Debug.LogError("error: _aim is null.");
				return;
			}
			if (_elapseAttack < _durationAttack || _elapseBackup < _durationBackup || _elapseCall < _durationCall) {
				MoveDir = Vector3.zero;
				return;
			}

			Vector3 dir = _aim.position - this.transform.position;
			// A dot above 0.96 means the target lies within about 16 degrees of forward; below
			// that the unit turns part of the way by Slerp each frame instead of snapping.
			if (Vector3.Dot(dir.normalized, this.transform.forward) < 0.96f) {
				Quaternion rotation = Quaternion.LookRotation(dir.normalized);
				this.transform.rotation = Quaternion.Slerp(this.transform.rotation, rotation, rotationSlerpInterval);
			}
			float sqrDis = dir.sqrMagnitude;
			// Three bands by squared distance: beyond arrive range it runs with dir.z cleared,
			// between attack and arrive range it runs straight at the target, and otherwise it
			// stands and attacks if facing.
			if (sqrDis > _sqrArrive) {
				_animation.SetBool("run", true);
				_animation.Play("run");
				dir.z = 0;
				MoveDir = dir.normalized;
				_character.SimpleMove(MoveDir * MoveSpeed);
			} else if (_sqrAttack < sqrDis && sqrDis <= _sqrArrive) {
				_animation.SetBool("run", true);
				_animation.Play("run");
				MoveDir = dir.normalized;
				_character.SimpleMove(MoveDir * MoveSpeed);
			} else {
				MoveDir = Vector3.zero;
				_animation.SetBool("run", false);
				_animation.SetBool("idle", true);
				if (Vector3.Dot(dir.normalized, this.transform.forward) > 0.96f) {
					// Attack plays only when the unit is facing the target and _elapseAttack
					// exceeds AttackRate; resetting the timer to 0 also re-arms the 1.2 s movement
					// lock above.
					if (_elapseAttack > AttackRate) {
						_elapseAttack = 0;
						_animation.Play("attack");
					}
				}
			}
		}

		protected override void status_idle () {
			this.transform.LookAt(_enemyKing.transform);
			MoveDir = Vector3.zero;
			_animation.SetBool("run", false);
			_animation.SetBool("idle", true);
		}

		protected override void status_moveTo() {
			if (_elapseCall < _durationCall || _elapseAttack < _durationAttack || _elapseBackup < _durationBackup) {
				MoveDir = Vector3.zero;
				return;
			}
			Vector3 dir = _pos - this.transform.position;
			dir.y = 0;
			// With dir.y zeroed, height differences don't count; within about 0.1 units
			// horizontally the move ends and the unit turns Idle.
			if (dir.sqrMagnitude > 0.010000001f) {
				_animation.Play("run");
				_animation.SetBool("idle", false);
				_animation.SetBool("run", true);
				MoveDir = dir.normalized;
				if (Vector3.Dot(MoveDir, this.transform.forward) < 0.96f) {
					Quaternion rotation = Quaternion.LookRotation(MoveDir);
					this.transform.rotation = Quaternion.Slerp(this.transform.rotation, rotation, rotationSlerpInterval);
				}
				_character.SimpleMove(MoveDir * MoveSpeed);
			} else {
				Status = RoleStatus.Idle;
			}
		}

		protected override void status_follow_attack() {
			if (_elapseCall < _durationCall || _elapseAttack < _durationAttack || _elapseBackup < _durationBackup) {
				MoveDir = Vector3.zero;
				return;
			}
			_animation.Play("run");
			_animation.SetBool("run", true);
			_animation.SetBool("idle", false);
			Vector3 dir = _follow.position - this.transform.position;
			dir.y = 0;
			// Moves only while the follow target is farther than arriveRange horizontally.
			if (dir.sqrMagnitude > _role_baseinfo.arriveRange * _role_baseinfo.arriveRange) {
				MoveDir = dir.normalized;
				_character.SimpleMove(MoveDir * MoveSpeed);
			}
		}

		protected override void status_prepare () {
			MoveDir = Vector3.zero;
			_animation.SetBool("idle", true);
			_animation.SetBool("run", false);
			Vector3 dir = _follow.position - this.transform.position;
			dir.y = 0;
			// Waits in place until the follow target gets beyond chaseRange, then switches to
			// Attack.
			if (dir.sqrMagnitude > _role_baseinfo.chaseRange * _role_baseinfo.chaseRange) {
				Status = IRole.RoleStatus.Attack;
			}
		}

		protected override void status_die() {
			_animation.SetBool("idle", false);
			_animation.SetBool("run", false);
			_animation.Play("die");
			if (null != _instance_call) {
				Destroy(_instance_call.gameObject);
			}
			if (null != _instance_boom) {
				Destroy(_instance_boom.gameObject);
			}
		}

		protected override void sub_update() {
			// The summon timer advances even while the unit is out of control, so the interval
			// counts from the start of the previous summon.
			_elapseCall += Time.deltaTime;
			if (_isOutofControl) {
				return;
			}
			// A summon begins only after the 5 s interval, with fewer sons listed than SonLimit,
			// and not within 1.2 s of an attack; control comes back in onWizardAction on call_end.
			if (_elapseCall > _IntervalCall && _son_list.Count<SonLimit && _elapseAttack > _durationAttack) {
				MoveDir = Vector3.zero;
				_elapseCall = 0;
				_animation.Play("call");
				set_out_of_control(true);
			}
		}
		// 更新召唤使的小兵列表
		public void update_son_list() {
			// Dead sons (CurrHP below 1) are collected first and removed afterwards, because
			// removing from _son_list inside its own foreach would throw.
			List<IRole> remove_list = new List<IRole>();
			foreach(IRole son in _son_list) {
				if (son.CurrHP < 1) {
					remove_list.Add(son);
				}
			}
			foreach(IRole son in remove_list) {
				_son_list.Remove(son);
			}
		}

		public void onWizardAction(string type) {
			if (type.CompareTo("call") == 0) {
				if (null == _instance_call) {
					_instance_call = GameObject.Instantiate<GameObject>(_prefab_call, this.transform.parent).transform;
				}
				Vector3 pos = this.transform.position + this.transform.forward;
				pos.y = 1;
				_instance_call.position = pos;
				ParticleSystem particleSystem = _instance_call.GetComponent<ParticleSystem>();
				particleSystem.Play();
			} else if (type.CompareTo("attack") == 0 && null != _aim) {
				if (null == _instance_boom) {
					_instance_boom = GameObject.Instantiate<GameObject>(_prefab_boom, this.transform.parent).transform;
				}
				Vector3 pos = _aim.position;
				pos.y = 1;
				_instance_boom.position = pos;
				ParticleSystem particleSystem = _instance_boom.GetComponent<ParticleSystem>();
				particleSystem.Play();

				// 对敌兵进行硬直debuff
				string layerName = _king.isLeft ? "Enemy" : "Mine";
				// Every IBeAttack within 2 units of the blast point receives Damage plus a stun
				// debuff tagged with this unit's SerializationId.
				Collider[] cols = Physics.OverlapSphere(pos, 2f, 1<<(LayerMask.NameToLayer(layerName)));
				Debuff debuff = BuffFactory.buildDebuff(DebuffType.Stun, DamageType.Magic, 0, BuffFactory.DefaultTime);
				debuff.serial_number = SerializationId;
				List<Debuff> debuffs = new List<Debuff>(); debuffs.Add(debuff);
				List<Vector3> poslist = new List<Vector3>(); poslist.Add(pos);
				foreach(Collider col in cols) {
					IBeAttack target = col.GetComponent<IBeAttack>();
					if (target != null) {
						target.beAttack(Damage, debuffs, poslist, 1f);
					}
				}
			} else if (type.CompareTo("call_end") == 0) {
				set_out_of_control(false);
				// The son is placed one unit ahead of the wizard and tracked, so SonLimit can cap
				// later summons.
				IRole role = _king.addSoliderToKing(RoleType.Wizard_son, false);
				_son_list.Add(role);
				role.transform.position = this.transform.position + this.transform.forward;
			} else {
				Debug.LogErrorFormat("Unknow action callback: " + type);
			}
		}
	}

}
