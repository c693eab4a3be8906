/*
 * Shows a prompt with an OK button and an optional Cancel button. Start looks up the child widgets
 * and hides them. showDialog activates the object and starts a coroutine that waits for Start to
 * finish before it fills in the texts and lays out the buttons, so it can be called right after
 * instantiation. A click plays a sound, forwards the event through distributeEvent and hides the
 * dialog.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using stick.utils;

namespace stick.ui {
	public class DialogNormal : IDialog {
		private bool _initComplete;
		private Text text_prompt;
		private Button btn_ok, btn_cancel;
		private string _str_prompt;
		private float _ok_x;
		private AudioClient _audioClient;
		void Start () {
			// Init UI
			_initComplete = false;
			GameObject obj = GameObject.FindGameObjectWithTag("uiAudio");
			if (obj) {
				_audioClient = obj.GetComponent<AudioClient> ();
			}
			Transform tf = transform.Find("img_bg");
			text_prompt = tf.Find ("text_prompt").GetComponent<Text> ();
			btn_ok = tf.Find ("btn_ok").GetComponent<Button> ();
			// The OK button's designed x is kept so it can be restored after a single-button
			// layout has centred it.
			_ok_x = btn_ok.GetComponent<RectTransform> ().anchoredPosition.x;
			btn_cancel = tf.Find ("btn_cancle").GetComponent<Button> ();
			text_prompt.gameObject.SetActive (false);
			btn_ok.gameObject.SetActive (false);
			btn_cancel.gameObject.SetActive (false);
			// Register button event
			btn_ok.onClick.AddListener (() => {
				onBtnClick(EDialogEvent.OK);
			});
			btn_cancel.onClick.AddListener (() => {
				onBtnClick(EDialogEvent.Cancel);
			});
			_initComplete = true;
		}
		public void showDialog(string str="", bool can_select=true, string str_ok="确定", string str_cancel="取消") {
			this.gameObject.SetActive (true);
			_str_prompt = str;
			StartCoroutine (setText (can_select, str_ok, str_cancel));
		}

		IEnumerator setText(bool can_select, string str_ok, string str_cancel) {
			// Polls once per frame until _initComplete, because showDialog may run before Start on
			// a freshly activated object.
			while (true) {
				if (_initComplete) {
					
					btn_ok.gameObject.SetActive (true);
					btn_ok.transform.Find ("Text").GetComponent<Text> ().text = str_ok;
					btn_cancel.transform.Find ("Text").GetComponent<Text> ().text = str_cancel;

					if (can_select) {
						btn_cancel.gameObject.SetActive(true);
						RectTransform ok = btn_ok.GetComponent<RectTransform>();
						ok.anchoredPosition = new Vector2(_ok_x, ok.anchoredPosition.y);
					} else {
						btn_cancel.gameObject.SetActive(false);
						RectTransform rt = btn_ok.GetComponent<RectTransform>();
						rt.anchoredPosition = new Vector2(0, rt.anchoredPosition.y);
					}
					text_prompt.gameObject.SetActive (true);
					text_prompt.text = _str_prompt;
					break;
				} else {
					yield return null;
				}
			}
			yield return null;
		}

		void onBtnClick(EDialogEvent type) {
			if (_audioClient) {
				_audioClient.playEffect ("musics/effect_btn_click");
			}
			// The event goes out before hiding, so listeners run while the dialog is still active.
			distributeEvent (type);
			closeDialog ();
		}

		public override void closeDialog() {
            this.gameObject.SetActive(false);
        }
	}
}
