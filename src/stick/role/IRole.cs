/*
 * Runs each battle unit: its stats, health, buffs and debuffs, and a per-frame state machine whose
 * actions subclasses supply. Stats are rebuilt by updateRoleInfo from the base info, skill levels
 * and active buffs, and every buff or debuff change runs through that rebuild. Update stays idle
 * until setPause(false), then ticks the timers, applies damage-over-time once a second and hands
 * control to the status_ method for the current Status. Incoming hits arrive through beAttack,
 * which rolls for a block, lowers HP through subHP and then applies the debuffs it carries. A role
 * whose HP reaches zero tells its king once and destroys itself 1.5 seconds later.
 */
using stick.dao;
using stick.utils;
using stick.weapon;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace stick.role{

    /// <summary>
    /// Base for every unit. Awake builds the lists and Start computes the stats, so _king,
    /// _role_baseinfo and every skill level must be set before Start.
    /// </summary>
    public abstract class IRole : MonoBehaviour,IBeAttack {

        [SerializeField]
        private GameObject prefabBloodStrip;

        /// <summary>
        /// Mixed into the random seed, used by Equals and GetHashCode, and compared by archers so
        /// they skip their own collider.
        /// </summary>
        [HideInInspector]
        public int SerializationId; 
        [HideInInspector]
        public IKing _king;
        [HideInInspector]
        public IKing _enemyKing;
        [HideInInspector]
        public RoleStatus Status;
        [HideInInspector]
        public RoleType _role_type;
        /// <summary>
        /// Base values that updateRoleInfo multiplies by skill and buff factors; skills_id lists
        /// the skills whose levels are read.
        /// </summary>
        public RoleBaseInfo _role_baseinfo;

        /// <summary>
        /// Direction of the current move, set by the subclass status methods; zero while standing.
        /// </summary>
        [HideInInspector]
        public Vector3 MoveDir;

        protected Server _server;
        protected System.Random _random;
        protected bool _isOutofControl = false;
        /// <summary>
        /// Fraction of the remaining turn that Slerp covers each frame, so turns ease in over
        /// several frames instead of snapping.
        /// </summary>
        protected const float rotationSlerpInterval = 0.1f ;

        #region buff和debuff属性变量
        /// <summary>
        /// Each kind keeps an active list plus pending add and remove lists;
        /// update_buff_debuff_list merges the pending ones, so the active lists can be walked
        /// without changing underneath the loop.
        /// </summary>
        List<dao.Buff> _buff_list;
        List<dao.Buff> _buff_add_list;
        List<dao.Buff> _buff_remove_list;
        List<dao.Debuff> _debuff_list;
        List<dao.Debuff> _debuff_add_list;
        List<dao.Debuff> _debuff_remove_list;
        protected AudioClient _audioClient;


        #endregion

        /// <summary>
        /// Vector3.down marks "no knock-back centre"; be_back_up skips the push when it gets this
        /// value.
        /// </summary>
        protected readonly Vector3 _invalid_pos = Vector3.down;

        /// <summary>
        /// Starts true, so a freshly spawned role does nothing in Update until setPause(false) is
        /// called.
        /// </summary>
        private bool _isPause = true;
        /// <summary>
        /// Every health bar looks at this one fixed point, so all bars face the same way whatever
        /// the unit's rotation.
        /// </summary>
        Vector3 _faraway_position = new Vector3(0,-150f,500f);

        #region 士兵技能集
        /// <summary>
        /// Skill id mapped to level, filled through addSkillLevel and read by updateRoleInfo for
        /// every entry of skills_id.
        /// </summary>
        Dictionary<int, int> _skillLevel = new Dictionary<int, int>();
        public void setPause(bool is_pause)
        {
            _isPause = is_pause;
        }

        public void addSkillLevel(int skillId , int skillLevel)
        {
            // Dictionary.Add throws on a repeated skillId, so each skill may be registered only
            // once.
            _skillLevel.Add(skillId, skillLevel);
        }

        public int getSkillLevel(int skillId)
        {
            // Throws KeyNotFoundException for a skill never added, which would break
            // updateRoleInfo.
            return _skillLevel[skillId];
        }
        #endregion

        #region 实现Role接口
        public float Damage { get ; set ; }
        public float MoveSpeed { get; set; }
        public float MoveSpeedSlow{ get; set; }
        public float DamageReduction { get; set; }
        public float LifeSteal{ get; set; }
        public float AttackRate { get; set; }
        public int Armor{ get; set; }
        public int Block { get; set; }
        public int BagCapacity { get; set; }
        public int SonLimit { get; set; }
        public int CurrSon{ get; set;}

        public float CurrHP { get; set; }
        /// <summary>
        /// Caps the heal at the missing HP and returns the amount actually restored as an int.
        /// Example: CurrHP 90, TotalHP 100, hp 20 gives 10. A unit already at full health gets 0
        /// and its bar is left alone.
        /// </summary>
        public int addHP(float hp)
        {
            if(CurrHP + hp > TotalHP)
            {
                hp = TotalHP - CurrHP;
            }
            if(hp <= 0)
            {
                return 0;
            }
            CurrHP += hp;
            blood_strip.setCurrHP(CurrHP);
            return (int)hp;
        }
        /// <summary>
        /// Armor is subtracted first, then DamageReduction scales what is left. Example: 10 damage,
        /// Armor 3, reduction 0.2 gives (10−3)×0.8 = 5.6, so HP drops by 5.6 while 5 is returned.
        /// If Armor exceeds the damage, the result is negative and nothing changes.
        /// </summary>
        public int subHP(float damage)
        {
            damage -= Armor;
            if (DamageReduction > 0)
            {
                damage = (1 - DamageReduction) * damage;
            }
            if (CurrHP - damage <= 0)
            {//直接死亡不飙血
                // Clamping to CurrHP makes HP land on exactly zero, which Update reads as death.
                damage = CurrHP;
            }
            if (damage > 0)
            {
                CurrHP -= damage;
                blood_strip.setCurrHP(CurrHP);
                return (int)damage;
            }
            return 0;
        }

        public float TotalHP { get; set; }

        /// <summary>
        /// The buff waits in the add list until updateRoleInfo flushes it, which happens straight
        /// away, so the stats include it on return.
        /// </summary>
        public void addBuff(Buff buff)
        {
            _buff_add_list.Add(buff);
            updateRoleInfo();
        }

        protected void removeBuff(Buff buff)
        {
            _buff_remove_list.Add(buff);
            updateRoleInfo();
        }

        public void addDebuff(Debuff buff)
        {
            _debuff_add_list.Add(buff);
            updateRoleInfo();
        }

        public void removeDebuff(Debuff buff)
        {
            _debuff_remove_list.Add(buff);
            updateRoleInfo();
        }

        #endregion

        public BloodStrip blood_strip { get; set; }

        #region 更新战士状态
        /// <summary>
        /// Every multiplier starts at 1 and each skill adds its per-level bonus times its level.
        /// Example: an hp bonus of 0.1 at level 3 gives 1.3, so TotalHP is 1.3 × base hp. Buffs
        /// then add to these factors, and debuffs only change speed. AttackRate is the base
        /// interval divided by the rate factor: base 2 at factor 1.25 gives 1.6 seconds between
        /// attacks.
        /// </summary>
        internal void updateRoleInfo()
        {
            // Pending buffs and debuffs are merged first so the sums below see the current lists.
            update_buff_debuff_list();
            float hp = 1.0f, damage = 1.0f, block = 1.0f, rate = 1.0f, speed = 1.0f , bagCapacity = 1.0f;
            int limit = 0;
            int level_sum = 0;
            foreach (var skillId in _role_baseinfo.skills_id)
            {
                var ups = _server.getSkillById(skillId);
                int level = getSkillLevel(skillId);
                level_sum += level;
                hp += ups.hp * level;
                damage += ups.damage * level;
                block += ups.block * level;
                rate += ups.rate * level;
                speed += ups.speed * level;
                limit = ups.limit * level;
                bagCapacity += ups.bagCapacity * level;
            }

            // The armor multiplier comes from the server, using the summed skill levels and three
            // per skill as the second argument.
            int bonus_level = _server.compute_role_level(level_sum,_role_baseinfo.skills_id.Length * 3);
            Armor = bonus_level * _role_baseinfo.armor;

            float lifeSteal = 0;
            float damageReduction = 0;
            foreach(var buff in _buff_list)
            {    
                lifeSteal += buff.lifeSteal;
                damage += buff.damage;
                rate += buff.rate;
                speed += buff.speed;
                block += buff.block;
                damageReduction += buff.damageReduction;
            }
            LifeSteal = lifeSteal;
            DamageReduction = damageReduction;
            // An attack-rate multiplier above 1 speeds up the animation. For the archer it
            // also fixes the bag multiplier at 2 and overrides the skill bonus; otherwise that
            // multiplier is fixed at 1.
            if (rate > 1)
            {//攻速提高，播放动画加快
                if(null != _animation){
                    _animation.speed = rate;
                }
                if (RoleType.Archer == _role_type)
                {
                    bagCapacity = 2.0f;
                }
            }
            else
            {
                if( null != _animation){
                    _animation.speed = 1.0f;
                }
                if (RoleType.Archer == _role_type)
                {
                    bagCapacity = 1f;
                }
            }


            // Debuffs only adjust speed here; their damage is dealt in update_dot_buff.
            foreach (var buff in _debuff_list)
            {
                speed +=  buff.speed;
            }
            // TotalHP is recomputed on every call, but CurrHP is not, so a change to the maximum
            // leaves current HP where it is.
            TotalHP = _role_baseinfo.hp * hp ;
            
            Damage = _role_baseinfo.damage * damage;
            Block = (int)(_role_baseinfo.block * block);
            AttackRate = _role_baseinfo.rate / rate;
            MoveSpeed = _role_baseinfo.speed * speed;
            SonLimit = _role_baseinfo.sonLimit + limit;
            BagCapacity = (int)(_role_baseinfo.bagCapacity * bagCapacity);
            // The slowed speed, 60% of MoveSpeed, is what archers use while walking into their
            // firing spot.
            MoveSpeedSlow = MoveSpeed * 0.6f;
        }
        #endregion

        #region 定义动作及数值

        /// <summary>
        /// Collects time between DOT ticks; update_dot_buff subtracts it from each rest_time before
        /// Update resets it.
        /// </summary>
        private float _elapseDebuff = 0;

        /// <summary>
        /// Time since the last back-up; subclasses skip their status actions while it is below
        /// _durationBackup.
        /// </summary>
        protected float _elapseBackup;

        /// <summary>
        /// Time since the last attack, compared with AttackRate by subclasses and reset when a shot
        /// is released.
        /// </summary>
        protected float _elapseAttack; 

        protected const float _IntervalDebuff = 1f;
        protected const float _durationBackup = 1.8f; 

        public enum RoleStatus {
             Idle,
             MoveTo,
             FollowAttack,
             Attack,
             Die,
        }
        #endregion

        #region 内部变量
        protected Transform _aim;
        protected Transform _follow;
        protected Vector3 _pos; //移动目标位置
        protected CharacterController _character;
        protected Animator _animation;

        /// <summary>
        /// Distance from the centre on x. Start negates it for the left king, so it holds a signed
        /// x position: 29 or −29.
        /// </summary>
        protected int attackLine = 29;
        #endregion

        #region abstract function
        protected abstract void status_idle();
        protected abstract void status_moveTo();
        protected abstract void status_follow_attack();
        protected abstract void status_prepare();
        protected abstract void status_attack();
        protected abstract void status_die();
        protected abstract void Initialized();
        #endregion

        #region Unity Function

        private void Awake(){
            _debuff_list = new List<Debuff>();
            _debuff_remove_list = new List<Debuff>();
            _debuff_add_list = new List<Debuff>();
            _buff_list = new List<Buff>();
            _buff_remove_list = new List<Buff>();
            _buff_add_list = new List<Buff>();
            _elapseAttack = 0;
            _elapseBackup = 0;
            Status = RoleStatus.Idle;
            _elapseDebuff = 0;
            // The seed mixes the current millisecond with SerializationId, so units created in the
            // same millisecond with different ids get different block rolls and stand spots.
            _random = new System.Random(DateTime.UtcNow.Millisecond + SerializationId * 68454);
            _server = Server.getInstance(); 
            _audioClient = GetComponent<AudioClient>();
        }

        private void Start(){
            initBloodStrip();
            // Must follow the assignment of _king; after this, attackLine is on this king's side
            // of the field.
            attackLine = _king.isLeft ? -attackLine : attackLine;
            _character = GetComponent<CharacterController>();
            _animation = GetComponent<Animator>();
            // Initialized runs before updateRoleInfo and after _animation is fetched, so subclass
            // setup can use the animator and the first stat rebuild can set its speed.
            Initialized();
            updateRoleInfo();
            // TotalHP exists only after updateRoleInfo, so filling HP has to come after it.
            CurrHP = TotalHP;
            if (blood_strip)
            {
                blood_strip.setHpAmount(TotalHP);
                blood_strip.setCurrHP(CurrHP);
            }
        }

        private void Update(){
            if(_isPause)
            {
                return;
            }
            // The timers run only while unpaused, so pausing also freezes cooldowns and DOT ticks.
            _elapseAttack += Time.deltaTime;
            _elapseBackup += Time.deltaTime;
            _elapseDebuff += Time.deltaTime;
            
            #region 更新部分数据
            if (blood_strip)
            {
                blood_strip.transform.LookAt(_faraway_position);            
            }
            if(_elapseDebuff >= _IntervalDebuff)
            {
                update_dot_buff();
                _elapseDebuff = 0;
            }
            #endregion

            // sub_update runs even while out of control; everything after the next check,
            // including the death check, does not.
            sub_update();
           
            if(_isOutofControl){
                return;
            }
            
            #region 处于战斗环节
            if(CurrHP <= 0 )//死亡状态
            {
                Status = RoleStatus.Die;
            }
            switch (Status){
                case RoleStatus.Idle:
                    status_idle();
                    break;
                case RoleStatus.MoveTo:
                    status_moveTo();
                    break;
                case RoleStatus.FollowAttack:
                    status_follow_attack();
                    break;
                case RoleStatus.Attack:
                    status_attack();
                    break;
                case RoleStatus.Die:
                    // Pausing makes this branch run only once: later frames return at the top, so
                    // the king is told and the destroy coroutine started a single time.
                    _isPause = true;
                    StartCoroutine(delay_remove());
                    _king.soliderDied(this);
                    status_die();
                    _character.enabled = false;
                    break;
            }
            #endregion
        }

        IEnumerator delay_remove(){
            yield return new WaitForSeconds(1.5f);
            Destroy(gameObject);
            yield return null;
        }
        #endregion

        #region 描述局部动画行为

        protected virtual void sub_update(){ }

        /// <summary>
        /// Back-ups are limited to one per _durationBackup (1.8 s); a request inside that window is
        /// dropped without playing the animation. The push only happens for a real centre and a
        /// positive radius.
        /// </summary>
        virtual protected void be_back_up(Vector3 pos,float radius){
			if( _elapseBackup < _durationBackup){
				return;
			}
            _animation.Play("back_up");
            _elapseBackup = 0;
            if (_invalid_pos != pos && radius > 0)
            {
                StartCoroutine(backUpCoroutine(pos, radius));
            }
        }

        /// <summary>
        /// Pushes the unit straight away from pos on the ground plane while it faces pos. Speed is
        /// distance / 0.9, so the push takes about 0.9 s whatever its length; radius 1.8 moves at 2
        /// units per second. If the unit stands on the centre, it backs along its forward
        /// direction.
        /// </summary>
        IEnumerator backUpCoroutine(Vector3 pos,float distance)
        {
            Vector3 dir = transform.position - pos;
            dir.y = 0;
            if (dir == Vector3.zero)
            {
                dir = transform.forward;
            }
            else
            {
                dir = dir.normalized;
            }
            dir = dir.normalized;
            transform.rotation = Quaternion.LookRotation(-dir);
            float backSpeed = distance / 0.9f;
            while (distance > 0)
            { 
                _character.SimpleMove(dir * backSpeed);
                distance -= backSpeed * Time.deltaTime;
                yield return null;
            }
            yield return null;
        }
        #endregion

        #region 士兵外部行为 
        public void setType(RoleType type)
        {
            _role_type = type;
        }
        /// <summary>
        /// Example: for the right king (attackLine 29), a melee unit at x = 35 first walks to x =
        /// 27 on its own z; for the left king the target x is −27.
        /// </summary>
        public void Attack(Transform aim)
        {
            _aim = aim;
            // Melee units beyond the attack line first move to 2 units inside it, then attack.
            // Archers and castle archers attack from wherever they are.
            if(Math.Abs(transform.position.x) > Math.Abs(attackLine) && RoleType.Archer != _role_type && _role_type != RoleType.Archer_Castle)
            {
                _pos = new Vector3(_king.isLeft ? attackLine + 2 : attackLine - 2,0, transform.position.z);
                Status = RoleStatus.MoveTo;
            }else{
                Status = RoleStatus.Attack;
            }
        }
        
        public void FollowAttack(Transform followAim)
        {
            _follow = followAim;
            Status = RoleStatus.FollowAttack;
        }

        public void MoveTo(Vector3 position)
        {
            _pos = position;
            Status = RoleStatus.MoveTo;
        }

        /// <summary>
        /// Only writes a log line; it changes neither the target nor Status.
        /// </summary>
        public void MoveThenAttack(Vector3 pos,Transform aim)
        {
            Debug.Log("move to pos, and then attack...");
        }
        #endregion

        #region 实现 IBeAttack 接口

        /// <summary>
        /// Block is read as a chance out of 255: Next(0,255) returns 0 to 254, so Block 51 blocks
        /// about 20% of hits, and a Block of 255 or more blocks every hit. A block ignores the
        /// damage and every debuff. Only the first centre in the list is used for knock-back.
        /// </summary>
        public void beAttack(float damage,List<Debuff> debuffs,List<Vector3> center = null,float radius = 0)
        {
            if (Block > 0)
            {
                int result = _random.Next(0,255);
                if(result < Block)
                {
                    blood_strip.showBlock();
                    _audioClient.playEffect("musics/effect_warrior_block");
                    return;
                }
            }
            _audioClient.playEffect("musics/effect_common_beAttack");
            subHP(damage);
            // A killing blow or an empty or null list ends here, so dead units gain no debuffs.
            if (CurrHP <= 0 || null == debuffs || debuffs.Count == 0)
            {//死亡了，或者debuff列表为空
                 return;
            }
            for (int i = 0; i < debuffs.Count; i++)
            {
                switch (debuffs[i].debuffType)
                {
                    case DebuffType.AdditionalHarm:
                         // Extra harm is dealt at once through subHP, so Armor is taken off it as
                         // well.
                         subHP(debuffs[i].harm);
                        break;
                    case DebuffType.Stun:
                        var c = _invalid_pos;
                         if(null != center && center.Count > 0)
                         {
                            c = center[0] ;//取第一个中心
                         }
                        be_back_up(c,radius);
						break;
					default:
                        bool isEffect = false;
                        // The same serial_number and buff_id refreshes the remaining time instead
                        // of stacking a second copy. Checking only _debuff_list is enough, since
                        // addDebuff flushes the pending list right away.
                        foreach(Debuff d in _debuff_list)
                        {
                            if(d.serial_number == debuffs[i].serial_number && d.buff_id == debuffs[i].buff_id)
                            {//已经有了相同的技能效果
                                isEffect = true;
                                d.rest_time = debuffs[i].rest_time;
                                break;
                            }
                        }
                        if (!isEffect)
                        {
                            addDebuff(debuffs[i]);
                        }
						break;
	            }
            }
        }

        #endregion

        /// <summary>
        /// 这个方法读取持续性Buff和debuff
        /// </summary>
        public void update_buff_debuff_list()
        {
            // Removals are applied before additions, so an entry that sits in both pending lists
            // ends up active.
            foreach (Buff buff in _buff_remove_list)
            {
                _buff_list.Remove(buff);
            }
            _buff_remove_list.Clear();
            _buff_list.AddRange(_buff_add_list);
            _buff_add_list.Clear();

            foreach (Debuff buff in _debuff_remove_list)
            {
                _debuff_list.Remove(buff);
            }
            _debuff_remove_list.Clear();
            _debuff_list.AddRange(_debuff_add_list);
            _debuff_add_list.Clear();
            
        }
        /// <summary>
        /// 计算DOT Buff
        /// </summary>
        public void update_dot_buff()
        {
            update_buff_debuff_list();

            #region 先更新Debuff的伤害
            for (int i = _debuff_list.Count - 1; i >= 0; --i)
            {
                _debuff_list[i].rest_time -= _elapseDebuff; //一秒更新一次
                if (_debuff_list[i].harm > 0)
                {
                    subHP(_debuff_list[i].harm);
                }

                if (_debuff_list[i].rest_time <= 0)
                {
                    // removeDebuff goes through updateRoleInfo, which drops the entry at once, so
                    // the loop runs from the end.
                    removeDebuff(_debuff_list[i]);
                }
            }
            #endregion
            #region 再更新Buff的治疗
            for(int i = _buff_list.Count - 1;i >= 0;--i)
            {
                _buff_list[i].rest_time -= _elapseDebuff;
                if (_buff_list[i].rest_time <= 0){
                    removeBuff(_buff_list[i]);
                    Debug.Log("buff lose");
                }
            }
            #endregion
        }

        /// <summary>
        /// The bar is created as a child, placed 1.8 units up (the _durationBackup value) and
        /// scaled by the inverse of the unit's scale, so it keeps its own size. The left king's
        /// units get green bars, the others red.
        /// </summary>
        public void initBloodStrip()
        {           
            GameObject bloodGO = Instantiate(prefabBloodStrip,transform);
            bloodGO.transform.localPosition = new Vector3(0,_durationBackup,0);
            blood_strip = bloodGO.GetComponent<BloodStrip>();
            blood_strip.transform.localScale = new Vector3(1 / transform.localScale.x,1 / transform.localScale.y, 1 /transform.localScale.z);
            blood_strip.setBloodColor(_king.isLeft ? Color.green : Color.red);
        }

        /// <summary>
        /// While true, Update skips the state machine and the death check, but timers, DOT ticks
        /// and sub_update keep running.
        /// </summary>
        public void set_out_of_control(bool out_control)
        {
            _isOutofControl = out_control;
        }

        /// <summary>
        /// Equality needs the same id, the same HP values and the same move target. The hash uses
        /// only the id, so equal roles always share a hash.
        /// </summary>
        public override bool Equals(object obj)
        {
            var role = obj as IRole;
            return role != null && SerializationId == role.SerializationId && CurrHP == role.CurrHP && TotalHP == role.TotalHP && _pos.Equals(role._pos);
        }

        public override int GetHashCode()
        {
            var hashCode = 274309482;
            hashCode = hashCode * -1521134295 + SerializationId.GetHashCode();
            return hashCode;
        }
    }
}
