/*
 * Pause menu that maps its buttons to dialog events and its two toggles to the audio manager's
 * volumes. Resume and close both send Resume. Exit first opens a confirmation DialogNormal child,
 * whose reply is turned back into ReturnMap or Resume. Awake sets the toggles from the current
 * volumes after their listeners are attached.
 */
using UnityEngine;
using stick.utils;
using UnityEngine.UI;

namespace stick.ui {
	public class DialogPause : IDialog {
		[SerializeField]
		private Button btn_resume, btn_retry, btn_exit, btn_close;
		[SerializeField]
		private Toggle _toggleMusic, _toggleEffect;
		[SerializeField]
		private GameObject prefab_dialog;
		private GameObject prompt_dialog;
		private AudioClient _audioClient;
		private AudioManager _audioManager;
		void Awake() {
			GameObject obj = GameObject.FindGameObjectWithTag("uiAudio");
			if (obj) {
				_audioClient = obj.GetComponent<AudioClient> ();
			}
			btn_resume.onClick.AddListener(() => { onBtnClick(EDialogEvent.Resume); });
			btn_retry.onClick.AddListener(() => { onBtnClick(EDialogEvent.Retry); });
			btn_exit.onClick.AddListener(() => { onBtnClick(EDialogEvent.ReturnMap); });
			btn_close.onClick.AddListener(() => { onBtnClick(EDialogEvent.Resume); });

			GameObject _gameAudioMgr = GameObject.FindGameObjectWithTag("AudioManager");
			if (null != _gameAudioMgr) {
				_audioManager = _gameAudioMgr.GetComponent<AudioManager>();
			} else {
				Debug.LogError("DialogPause.Awake(), get AudioManager failed!!!");
			}

			_toggleEffect.onValueChanged.AddListener((a) => {
				onToggleValueChanged("effect");
			});
			_toggleMusic.onValueChanged.AddListener((a) => {
				onToggleValueChanged("music");
			});
			// The listeners are already attached, so if isOn changes here they run and write
			// defaultVolume or 0 to the manager.
			if (null != _audioManager) {
				_toggleEffect.isOn = _audioManager.EffectVolume != 0;
				_toggleMusic.isOn = _audioManager.MusicVolume != 0;
			}
		}
		 void onToggleValueChanged(string type) {
			if (type == "effect") {
				bool bChecked = _toggleEffect.isOn;
				// The toggles are on/off only: on restores AudioManager.defaultVolume and off sets
				// 0.
				_audioManager.EffectVolume = bChecked ? AudioManager.defaultVolume : 0;
			} else if (type == "music") {
				bool bChecked = _toggleMusic.isOn;
				_audioManager.MusicVolume = bChecked ? AudioManager.defaultVolume : 0;
			} else {

			}
		}

		void onBtnClick(EDialogEvent type) {
			if (_audioClient) _audioClient.playEffect ("musics/effect_btn_click");
			if (type == EDialogEvent.ReturnMap) {
				// Open standard dialog
				if (null == prompt_dialog) {
					prompt_dialog = GameObject.Instantiate<GameObject>(prefab_dialog, this.transform);
					prompt_dialog.GetComponent<IDialog>().addDialogListener(dialog_prompt_callback);
				}
				prompt_dialog.GetComponent<ui.DialogNormal>().showDialog("确定要退出游戏吗？这将失去本关已有的游戏进度。");
			} else {
				distributeEvent(type);
				closeDialog();
			}
		}

		void dialog_prompt_callback(EDialogEvent type) {
			// Either answer closes the pause dialog; OK means leave to the map, and Cancel means
			// resume.
			closeDialog ();
			if (type == EDialogEvent.OK) {
				distributeEvent (EDialogEvent.ReturnMap);
			} else {
				distributeEvent (EDialogEvent.Resume);
			}
		}

		public override void closeDialog() {
            this.gameObject.SetActive(false);
        }
	}
}
