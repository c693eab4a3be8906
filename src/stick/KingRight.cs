/*
 * Drives the right-side king as an AI opponent. Initialize links to the sibling statue_left and
 * loads AI skill levels plus the level's stage table, reinforcement list and statue type;
 * KingUpdate then runs the strategy every frame. Units are bought with Gold into a queue that
 * trains one item at a time, and _trainCount tracks how many of each type are still queued so they
 * are not ordered twice. With a statue, the king alternates between gathering a stage's army and
 * attacking, and may call reinforcements once. Without a statue, each stage is a wave that attacks
 * until all its soldiers are gone; running out of stages ends the game.
 */
using stick.dao;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace stick
{
    public class KingRight : IKing
    {
        private int _stage;
        [SerializeField]
        private Mesh[] statueMesh;      //雕像的模型文件
        private bool hasStatue = true;
        /// <summary>
        /// One row per stage, each listing unit types with target counts; _stage indexes the row
        /// currently being assembled.
        /// </summary>
        private StageItem[][] _strategyInfo;
        private StageItem[] reinforcement;
        private bool usedReinforcement;
        private bool isEnd;

        /// <summary>
        /// A class rather than a struct, so decrementing rest_time on the queue's front item
        /// changes the stored entry itself.
        /// </summary>
        private class __Train_item
        {
            public RoleType type;
            public float rest_time;
            public __Train_item(RoleType t, float r)
            {
                type = t;
                rest_time = r;
            }
        }

        private dsa.Queue<__Train_item> _trainQueue;
        /// <summary>
        /// Seeded with zero for every RoleType below None, so indexing it by any trainable type
        /// never throws a missing-key exception.
        /// </summary>
        private Dictionary<RoleType, int> _trainCount;

        private KingRight()
        {
            baseSerialNumber = 10240;
            _trainQueue = new dsa.Queue<__Train_item>(40);
            _trainCount = new Dictionary<RoleType, int>();
            for (int i = 0; i < (int)RoleType.None; ++i)
            {
                _trainCount.Add((RoleType)i, 0);
            }
        }

        protected override void Initialize()
        {
            enemyKing = transform.parent.Find("statue_left").GetComponent<IKing>();
            var id = GameTmpConfigure.getInstance().getCurrentLevelID();
            _skillLevels = Server.getInstance().getAiSkillLevel(id);
            initKingInfo();

            CurrHP = TotalHP;

            var levelConfigure = XMLConfigure.getInstance().getLevelConfigureById(id);
            _strategyInfo = levelConfigure.stageInfo;

            reinforcement = levelConfigure.reinforcement;

            // A statueType of -1 selects wave mode: _stage starts at 1, so row 0 of the stage
            // table is never used, and the king is moved to x = 90.
            if (levelConfigure.statueType == -1)
            {
                hasStatue = false;
                _stage = 1;
                transform.position = new Vector3(90, transform.position.y, transform.position.z);
            }
            else
            {
                var t = levelConfigure.statueType;
                // The mesh is swapped only for types 0 to 5 that also have a matching entry in
                // statueMesh; otherwise the existing mesh stays.
                if (0 <= t && t <= 5 && statueMesh != null && statueMesh.Length > t)
                {

                    GetComponent<MeshFilter>().mesh = statueMesh[t];
                }
            }

        }

        void ai_add_solider(RoleType type)
        {
            var roleInfo = getTrainInfo(type);
            // When the king cannot afford the unit, nothing is queued or counted; the caller
            // retries on a later frame because the unit is still missing.
            if (roleInfo.price > Gold)
            {
                return;
            }

            Gold -= roleInfo.price;
            _trainQueue.enqueue(new __Train_item(type, roleInfo.time));
            _trainCount[type]++;
        }

        protected override void KingUpdate()
        {
            if (isEnd)
            {
                return;
            }

            // Only the front item counts down, so training is serial: items needing 3 s and 2 s
            // finish 3 s and 5 s after the first one starts. A finished unit is spawned before its
            // count is decremented and it is dequeued.
            if (!_trainQueue.empty())
            {
                var item = _trainQueue.front();
                item.rest_time -= Time.deltaTime;
                if (item.rest_time <= 0)
                {
                    addSoliderToKing(item.type, false);
                    _trainCount[_trainQueue.front().type]--;
                    _trainQueue.dequeue();
                }
            }

            if (hasStatue)
            {
                // Reinforcements fire at most once, only while the enemy attacks with more than
                // six extra soldiers and this king is below half HP. For example, 10 against 3 is
                // a lead of 7. Each reinforcement entry is expanded into count copies of its type.
                if (enemyKing != null && !usedReinforcement && enemyKing._currInstruction == Instruction.Attack && enemyKing.SoliderCount - SoliderCount > 6 && CurrHP < TotalHP / 2f)
                {
                    usedReinforcement = true;
                    List<RoleType> tmpRoleTypes = new List<RoleType>();
                    foreach (var tmpSpawn in reinforcement)
                    {
                        for (int i = 0; i < tmpSpawn.count; i++)
                        {
                            tmpRoleTypes.Add(tmpSpawn.type);
                        }
                    }
                    StartCoroutine(intervalAddSolider(tmpRoleTypes.ToArray()));
                }


                bool find = true;
                // Stage 0 spawns its whole row for free and at once, without gold or training.
                // Setting find to false stops an attack on that same frame.
                if (_stage == 0)
                {
                    find = false;
                    for (int i = 0; i < _strategyInfo[0].Length; i++)
                    {
                        var roleType = _strategyInfo[0][i].type;
                        int count = _strategyInfo[0][i].count;
                        while (count-- > 0)
                        {
                            addSoliderToKing(roleType, false);
                        }
                    }
                    ++_stage;
                }
                else if (_currInstruction != Instruction.Attack)
                {
                    // An order is placed while living plus queued units are below the target, but
                    // the stage counts as ready only when living units alone reach it.
                    foreach (var item in _strategyInfo[_stage])
                    {
                        if (_soliders[item.type].Count + _trainCount[item.type] < item.count)
                        {
                            ai_add_solider(item.type);
                        }

                        if (_soliders[item.type].Count < item.count)
                        {
                            find = false;
                        }
                    }
                }

                // Once the army is ready, the king attacks and moves to the next row, clamped to
                // the last index so the final stage repeats for every later cycle.
                if (find && _currInstruction != Instruction.Attack)
                {
                    _currInstruction = Instruction.Attack;
                    ++_stage;
                    if (_stage >= _strategyInfo.Length)
                    {
                        _stage = _strategyInfo.Length - 1;
                    }
                }

                // Only these six unit types count as an attacking force; when none remain, the
                // king returns to defending.
                if (_currInstruction == Instruction.Attack && (_soliders[RoleType.Wizard_son].Count + _soliders[RoleType.Swordsman].Count
                    + _soliders[RoleType.Giant].Count + _soliders[RoleType.Wizard].Count + _soliders[RoleType.Warrior].Count + _soliders[RoleType.Archer].Count < 1))
                {
                    _currInstruction = Instruction.Defense;
                }
            }
            else
            {
                // find stays true while attacking or after the last stage, so the instruction
                // below remains Attack in those cases.
                bool find = true;
                if (_currInstruction != Instruction.Attack && _stage < _strategyInfo.Length)
                {
                    foreach (var item in _strategyInfo[_stage])
                    {
                        if (_soliders[item.type].Count + _trainCount[item.type] < item.count)
                        {
                            ai_add_solider(item.type);
                        }

                        if (_soliders[item.type].Count < item.count)
                        {
                            find = false;
                        }
                    }
                }



                if (find)
                {
                    _currInstruction = Instruction.Attack;
                }

                // A wave ends when the king has no soldiers left. Stepping past the last row sets
                // isEnd, which stops all later updates, and calls endGame(true).
                if (_currInstruction == Instruction.Attack && SoliderCount == 0)
                {
                    ++_stage;
                    if (_stage >= _strategyInfo.Length)
                    {
                        isEnd = true;
                        _ui.endGame(true);
                    }
                    else
                    {
                        _currInstruction = Instruction.Defense;
                    }
                }
            }

        }

        /// <summary>
        /// Spawns the reinforcement list one unit every 0.2 s, so 5 units take about 0.8 s after
        /// the first.
        /// </summary>
        IEnumerator intervalAddSolider(RoleType[] roles)
        {
            for (int i = 0; i < roles.Length; i++)
            {
                addSoliderToKing(roles[i], false);
                yield return new WaitForSeconds(0.2f);
            }
            yield return null;
        }
    }
}
