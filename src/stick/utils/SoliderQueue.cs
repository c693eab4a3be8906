/*
 * Keeps units in a fixed 25-by-4 grid as consecutive blocks of rows: giants first, then swordsmen,
 * warriors and wizard sons, then wizards, then archers. Each block takes ceil(count/4) rows, and
 * the per-type counters in _cnt decide where every block starts. Counts must therefore change in
 * step with the grid: addSolider raises a counter before opening a row, and removeSolider lowers
 * it only after closing one. Rows stay left-packed, and miners, castles, archer castles and None
 * are ignored by both add and remove.
 */
using stick.role;
using stick.dao;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace stick.utils
{
    public class SoliderQueue
    {
        /// <summary>
        /// Indexed [row][column], with row 0 at the front. The arrays are allocated once and never
        /// grow.
        /// </summary>
        private IRole[][] _soliders;
        /// <summary>
        /// Every RoleType below None gets a key in the constructor, so lookups for any queued type
        /// always find one.
        /// </summary>
        private Dictionary<RoleType, int> _cnt = new Dictionary<RoleType, int>();

        private struct Pos
        {
            public int row, col;
            public Pos(int row = -1, int col = -1)
            {
                this.row = row;
                this.col = col;
            }
        }

        public const int columnCount = 4;
        public const int rowCount = 25;

        public SoliderQueue()
        {
            _soliders = new IRole[rowCount][];
            for (int i = 0; i < rowCount; ++i)
            {
                _soliders[i] = new IRole[columnCount];
                for (int j = 0; j < columnCount; ++j)
                {
                    _soliders[i][j] = null;
                }
            }

            for (byte i = 0; i < (byte)RoleType.None; ++i)
            {
                _cnt.Add((RoleType)i, 0);
            }
        }

        private int CountGiant { get { return _cnt[RoleType.Giant]; } }
        private int CountFront { get { return _cnt[RoleType.Wizard_son] + _cnt[RoleType.Warrior] + _cnt[RoleType.Swordsman]; } }
        private int CountWizard { get { return _cnt[RoleType.Wizard]; } }
        private int CountArcher { get { return _cnt[RoleType.Archer]; } }

        /// <summary>
        /// Rows needed for n units, rounded up: 0 gives 0, 1 to 4 give 1, and 5 gives 2.
        /// </summary>
        private int _row(int n) { return (n + columnCount - 1) / columnCount; }
        /// <summary>
        /// Example: 5 giants, 2 front units, no wizards and 9 archers give 2 + 1 + 0 + 3 = 6 rows.
        /// </summary>
        public int RowCount { get { return _row(CountGiant) + _row(CountFront) + _row(CountWizard) + _row(CountArcher); } }

        public IRole at(int row, int column)
        {
            return _soliders[row][column];
        }

        public int columnSize(int row)
        {
            return (_soliders[row][0] == null ? 0 : 1) +
                (_soliders[row][1] == null ? 0 : 1) +
                (_soliders[row][2] == null ? 0 : 1) +
                (_soliders[row][3] == null ? 0 : 1);
        }


        /// <summary>
        /// The counter goes up first, so every row computation below already includes the new unit.
        /// row ends up as the last row of that unit's block.
        /// </summary>
        public void addSolider(IRole role)
        {
            RoleType type = role._role_type;
            if (type == RoleType.Miner || type == RoleType.Archer_Castle || type == RoleType.Castle || type == RoleType.None)
                return;

            _cnt[type]++;

            int row = 0, col = 0;
            //1. gitant {swordsman warrior wizard_son} {wizard} {archer},兵种在兵的队列中的顺序初始摆放
            if (type == RoleType.Giant)
            {
                // Example: with 4 giants and 2 front units, adding a giant makes the count 5 and
                // row = 1. Since 5 % 4 == 1, increase(1) pushes the front row down to row 2 and
                // leaves row 1 empty for the new giant.
                row = _row(CountGiant) - 1;
                if (row < 0) row = 0;
                // A remainder of 1 means the new unit is the first in a fresh row (the 1st, 5th,
                // 9th and so on). Only then does a row need opening.
                if (_cnt[type] % columnCount == 1)
                {
                    increase(row);

                }
            }
            //插入“儿子法师”
            else if (type == RoleType.Wizard_son)
            {
                row = _row(CountGiant) + _row(CountFront) - 1;
                if (row < 0) row = 0;
                if (CountFront % columnCount == 1)
                {
                    increase(row);
                }

                //search pos
                int stIdx = _row(CountGiant) * columnCount;
                int enIdx = (_row(CountGiant) + _row(CountFront)) * columnCount;
                int tRow, tCol;
                for (; ; ++stIdx)
                {
                    tRow = stIdx / columnCount;
                    tCol = stIdx % columnCount;
                    var r = _soliders[tRow][tCol];
                    if (r == null || r._role_type != RoleType.Wizard_son)
                        break;
                    if (stIdx + 1 >= enIdx)
                        break;
                }
                // The new unit is swapped into the found cell. Each unit it displaces is carried
                // down the same column past filled cells, then rightward along the last row, and
                // whichever unit is still held at the end is placed by the code below.
                for (; tRow < row && _soliders[tRow][tCol] != null; ++tRow)
                {
                    swap(ref _soliders[tRow][tCol], ref role);
                }
                for (; tCol < columnCount - 1 && _soliders[row][tCol] != null; ++tCol)
                {
                    swap(ref _soliders[row][tCol], ref role);
                }
            }
            else if (type == RoleType.Swordsman || type == RoleType.Warrior)
            {
                row = _row(CountGiant) + _row(CountFront) - 1;
                if (row < 0) row = 0;
                if (CountFront % columnCount == 1)
                {
                    increase(row);
                }
            }
            else if (type == RoleType.Wizard)
            {
                row = _row(CountGiant) + _row(CountFront) + _row(CountWizard) - 1;
                if (row < 0) row = 0;
                if (CountWizard % columnCount == 1)
                {
                    increase(row);
                }
            }
            else if (type == RoleType.Archer)
            {
                row = _row(CountGiant) + _row(CountFront) + _row(CountWizard) + _row(CountArcher) - 1;
                if (row < 0) row = 0;
                if (CountArcher % columnCount == 1)
                {
                    increase(row);
                }
            }
            else
            {

            }
            // formatRow packs the row to the left and returns how many units it holds, which is
            // the index of the first free column.
            col = formatRow(row);
            _soliders[row][col] = role;
        }
        /// <summary>
        /// 此方法仅测试用，请使用removeSolider(IRole)
        /// </summary>
        [Obsolete("此方法仅测试用，请使用removeSolider(IRole)")]
        public void removeSoliderByPos(int row, int col)
        {
            IRole r = _soliders[row][col];
            this.removeSolider(r);
        }
        /// <summary>
        /// Finds the role by SerializationId within the rows of its type's block; if two roles
        /// there share an id, the first in reading order is removed.
        /// </summary>
        public void removeSolider(IRole role)
        {
            RoleType type = role._role_type;
            if (type == RoleType.Miner || type == RoleType.Archer_Castle || type == RoleType.Castle || type == RoleType.None)
                return;


            // Walks the gap left by the removed unit back to the block's last row. Each step pulls
            // in the unit directly behind; if that cell is empty, it pulls the rightmost unit of
            // the next row, and that unit's cell becomes the new gap. The gap's final cell is
            // cleared and its row returned.
            Func<int, int, int, int> moveForwardFromRow = (int vRow, int cCol, int cMaxRow) =>
            {
                for (; vRow < cMaxRow; ++vRow)
                {
                    if (_soliders[vRow + 1][cCol] != null) //正上方存在士兵，直接顺数上移
                    {
                        _soliders[vRow][cCol] = _soliders[vRow + 1][cCol];
                        _soliders[vRow + 1][cCol] = null;
                        continue;
                    }
                    //不存在，则从右往左，找到最近的兵，前移填补空位
                    int i;
                    for (i = columnCount - 1; i > 0; --i)
                    {
                        if (_soliders[vRow + 1][i] != null)
                            break;
                    }
                    _soliders[vRow][cCol] = _soliders[vRow + 1][i];
                    cCol = i;
                }
                _soliders[vRow][cCol] = null;
                return vRow;
            };

            // Scans rows [start, start + count) in reading order and returns (-1, -1) when no cell
            // matches the id.
            Func<int, int, int, Pos> findRoleInRow = (int start, int count, int id) =>
            {
                Pos pos = new Pos(-1, -1);
                // 1. find role[row][column] of target.
                for (int row = start; row < start + count; ++row)
                {
                    for (int column = 0; column < columnCount; ++column)
                    {
                        if (null == _soliders[row][column])
                            continue;
                        if (id == _soliders[row][column].SerializationId)
                        {
                            pos.row = row;
                            pos.col = column;
                            break;
                        }
                    }
                    // found.
                    if (pos.row != -1)
                    {
                        break;
                    }
                }
                return pos;
            };

            // 先找的对应的角色，然后覆盖式前移，并原地补空
            int startRow = 0, rowCount = 0, fromRow = 0;
            // Chooses the rows of the role's block using counts from before removal, which still
            // include the role.
            switch (type)
            {
                case RoleType.Giant:
                    startRow = 0;
                    rowCount = _row(CountGiant);
                    break;
                case RoleType.Warrior:
                case RoleType.Swordsman:
                case RoleType.Wizard_son:
                    startRow = _row(CountGiant);
                    startRow = startRow > 0 ? startRow : 0;
                    rowCount = _row(CountFront);
                    break;
                case RoleType.Wizard:
                    startRow = _row(CountGiant) + _row(CountFront);
                    startRow = startRow > 0 ? startRow : 0;
                    rowCount = _row(CountWizard);
                    break;
                case RoleType.Archer:
                    startRow = _row(CountGiant) + _row(CountFront) + _row(CountWizard);
                    startRow = startRow > 0 ? startRow : 0;
                    rowCount = _row(CountArcher);
                    break;
                case RoleType.Miner:
                    Debug.Log("miner in not allow in queue.");
                    break;
                default:
                    break;
            }
            // 已知需要找的角色可能所在哪几行[start, start + count), 现在找到目确切位置.
            Pos aim = findRoleInRow(startRow, rowCount, role.SerializationId);
            // 覆盖式上移，u only need move row. after move, provide the row that should be checked by 'deep formatRow'
            fromRow = moveForwardFromRow(aim.row, aim.col, startRow + rowCount - 1);

            // 部分前移后，需要关注行级别的格式化 formatRow.
            if (formatRow(fromRow) == 0) // 行全空了，需要整体前移后，行格式化. then the fromRow after move forward shuold been formated then.
            {
                //不需要deleteRow
                decrease(fromRow);
            }
            /// after remove the role. always decrease the counter.
            _cnt[type]--;
        }

        /// <summary>
        /// 给定下标位置，增加距离兵的行
        /// </summary>
        private void increase(int rowIndex)
        {
            // Copies rows down one, from the last occupied row toward rowIndex, then clears
            // rowIndex. Callers raise the count first, so RowCount - 1 is already the new last row
            // and no unit is lost off the bottom.
            for (int i = RowCount - 1; i > rowIndex; --i)
            {
                for (int j = 0; j < columnCount; ++j)
                {
                    _soliders[i][j] = _soliders[i - 1][j];
                }
            }
            for (int j = 0; j < columnCount; ++j)
            {
                _soliders[rowIndex][j] = null;
            }
        }

        /// <summary>
        /// Closes an empty row by shifting every later row up one and clearing the old last row.
        /// removeSolider lowers its counter only after this call, so RowCount still includes the
        /// vanishing row. Example: with 1 giant and 1 front unit, removing the giant empties row 0;
        /// RowCount is 2, so row 1 moves to row 0 and row 1 is cleared.
        /// </summary>
        private void decrease(int rowIndex)
        {
            int rowCount = RowCount; // row count will be dynamic that use,
                                     // so remember this row count value as the max row index of _soilders
             //删除该行----以rowIndex=0举例
            for (int j = 0; j < columnCount; ++j)
            {
                // A row that still holds a unit is refused with an exception rather than
                // overwritten.
                if (null != _soliders[rowIndex][j])
                {
                    throw new Exception("Error in SoliderQueue.decrease(): row is not null...");
                }
            }

            for (int i = rowIndex; i < rowCount - 1; ++i)
            {
                for (int j = 0; j < columnCount; ++j)
                {
                    _soliders[i][j] = _soliders[i + 1][j];
                }
            }
            for (int j = 0; j < columnCount; ++j)
            {
                _soliders[rowCount - 1][j] = null;
            }
        }

        /// <summary>
        /// 交换两个变量
        /// </summary>
        private void swap<T>(ref T arg1, ref T arg2)
        {
            T t = arg1; arg1 = arg2; arg2 = t;
        }

        /// <summary>
        /// Moves the row's units left over any gaps, keeping their order, and returns how many
        /// there are. Example: [-, A, -, B] becomes [A, B, -, -] and returns 2.
        /// </summary>
        private int formatRow(int row)
        {
            int noempty = 0;
            for (int j = 0; j < columnCount; ++j)
            {
                if (null != _soliders[row][j])
                {
                    if (noempty != j)
                    {
                        _soliders[row][noempty] = _soliders[row][j];
                        _soliders[row][j] = null;
                    }
                    ++noempty;
                }
            }
            return noempty;
        }

    }
}
