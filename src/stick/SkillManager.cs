/*
 * Keeps one shared training queue of soldier entries and a per-type table of training times.
 * setTrainTime must fill the table before startTrainSolider or getTrainTime read it, because both
 * index the dictionary directly. Entries are appended at the tail, read and removed at the head,
 * and cancelled from the tail.
 */
using UnityEngine;
using System.Collections.Generic;

namespace stick {
	public class TmpSkillInfo {
		public int type;	// 士兵类型
		public int space;	// 士兵间隔
		public float restTime;
		public TmpSkillInfo(int _type, int _space, float _rest) {
			type = _type;
			restTime = _rest;
			space = _space;
		}
	}
	public class SkillManager {
		private static SkillManager _instance = null;
		private Dictionary<int, float> skill_infos;
		private List<TmpSkillInfo> _currQueue;
		private SkillManager() {
			skill_infos = new Dictionary<int, float>();
			_currQueue = new List<TmpSkillInfo>();
		}

		public static SkillManager getInstance () {
			if (_instance == null) {
				_instance = new SkillManager();
			}
			return _instance;
		}

		public void reset() {
			_currQueue.Clear();
		}

		/// <summary>
		/// Accepts types 0 to 5 only; a type in that range that setTrainTime never set still throws
		/// KeyNotFoundException from the dictionary.
		/// </summary>
		public float getTrainTime(int type) {
			if (type<0 || type>5) {
				throw new System.Exception("SkillManager: unknow type.");
			}
			return skill_infos[type];
		}

		/// <summary>
		/// Index i of the array becomes the key for type i; a later, shorter array overwrites only
		/// its own keys and leaves higher ones as they were.
		/// </summary>
		public void setTrainTime(float[] train_times) {
			for (int i=0; i<train_times.Length; i++) {
				if (skill_infos.ContainsKey(i)) {
					skill_infos[i] = train_times[i];
				} else {
					skill_infos.Add(i, train_times[i]);
				}
			}
		}

		// 移除队列头部项
		public void removeHead(int type) {
			_currQueue.RemoveAt(0);
		}

		// 取消训练
		public void cancelTrainSolider(int type) {
			// Scans from the tail, so only the most recently queued entry of this type is removed.
			for (int i=_currQueue.Count-1; i>=0; i--) {
				if (_currQueue [i].type == type) {
					_currQueue.RemoveAt(i);
					break;
				}
			}
		}

		// 开始训练士兵
		public void startTrainSolider(int type, int space) {
			_currQueue.Add(new TmpSkillInfo(type, space, skill_infos [type]));
		}

		public TmpSkillInfo getHead() {
			TmpSkillInfo info = null;
			if (_currQueue.Count > 0) {
				info = _currQueue [0];
			}
			return info;
		}

		// 某士兵类型已有训练的数量
		public int getSameTypeCount(int type) {
			int count = 0;
			foreach (TmpSkillInfo info in _currQueue) {
				if (info.type == type) {
					count ++;
				}
			}
			return count;
		}

		// 总训练士兵
		public int getTrainCount() {
			int count = 0;
			foreach(TmpSkillInfo info in _currQueue) {
				// Sums space rather than counting entries, e.g. a queue with spaces 1, 2, 2 gives
				// 5.
				count += info.space;
			}
			return count;
		}
	}
}
