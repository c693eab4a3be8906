/*
 * End-of-level result panel with a success or failure flag, prompt, diamond count and time.
 * showResult may arrive before Start: it stores its arguments, and Start calls it again with the
 * stored values once the widgets are found, so the display and result sound are applied when the
 * UI exists. On success a double-reward button appears only if an ad manager was found and it
 * allows the encouragement ad.
 */
using UnityEngine;
using stick.dao;
using UnityEngine.UI;
using stick.utils;

namespace stick.ui {
	public class DialogResult : IDialog {
		private GameObject flag_success, flag_failed;
		private Text text_prompt, text_diamond, text_time;
		private Button btn_next, btn_home, btn_retry, btn_shop, btn_double;
		private string _prompt = string.Empty;
		private bool _initComplete = false;
		private bool _isSucc = false;
		private int _diamond = 0;
		private int _time = 0;
		private AudioClient _audioClient;
		private string _resultClip = string.Empty;
		private AdverManager adManager;
		void Start () {
			_initComplete = false;
			GameObject obj = GameObject.FindGameObjectWithTag ("uiAudio");
			if (obj) {
				_audioClient = obj.GetComponent<AudioClient> ();
			}
			Transform tf = transform.Find ("image_bg");
			flag_success = tf.Find ("flag_success").gameObject;
			flag_failed = tf.Find ("flag_failed").gameObject;
			text_prompt = tf.Find ("img_prompt").Find ("text")
				.GetComponent<Text> ();
			text_diamond = tf.Find ("img_diamond").Find ("text")
				.GetComponent<Text> ();
			text_time = tf.Find ("img_time").Find ("text")
				.GetComponent<Text> ();
			btn_next = tf.Find ("btn_next").GetComponent<Button> ();
			btn_home = tf.Find ("btn_home").GetComponent<Button> ();
			btn_retry = tf.Find ("btn_retry").GetComponent<Button> ();
			btn_shop = tf.Find ("btn_shop").GetComponent<Button> ();
			btn_next.onClick.AddListener (() => {
				onBtnClick (EDialogEvent.ReturnMap);
			});
			btn_home.onClick.AddListener (() => {
				onBtnClick (EDialogEvent.ReturnMap);
			});
			btn_retry.onClick.AddListener (() => {
				onBtnClick (EDialogEvent.Retry);
			});
			btn_shop.onClick.AddListener (() => {
				onBtnClick (EDialogEvent.ShopRequest);
			});

			GameObject adObj = GameObject.FindGameObjectWithTag ("AdverManager");
			if(null!=adObj){
				adManager = adObj.GetComponent<AdverManager>();
			}


			btn_double = tf.Find("btn_double").GetComponent<Button>();
			btn_double.onClick.AddListener (doubleClick);

			// Start ends by replaying showResult with the stored fields; without an earlier call
			// these are the defaults, a failed result with an empty prompt and zeros.
			_initComplete = true;
			showResult(_isSucc, _prompt, _diamond, _time);
		}

		/// <summary>
		/// Unlike the other dialogs, a click here doesn't close the panel; the listener decides
		/// what follows.
		/// </summary>
		void onBtnClick(EDialogEvent type) {
			if (_audioClient) _audioClient.playEffect ("musics/effect_btn_click");
			distributeEvent (type);
		}

		public void showResult(bool is_success, string prompt, int diamond, int time) {
			_isSucc = is_success;
			_prompt = prompt;
			_diamond = diamond;
			_time = time;
			this._resultClip = is_success ? "musics/effect_result_success": "musics/effect_result_failed";
			this.gameObject.SetActive (true);
			if (_initComplete) {
				text_prompt.text = prompt;
				// Concatenating with string.Empty turns the ints into text, e.g. 25 becomes "25".
				text_diamond.text = string.Empty + diamond;
				text_time.text = string.Empty + time;
				flag_success.SetActive (is_success);
				flag_failed.SetActive (!is_success);
				// Success shows Next and failure shows Retry; Home and Shop keep their layout
				// state.
				btn_next.gameObject.SetActive (is_success);
				btn_retry.gameObject.SetActive (!is_success);
				btn_double.gameObject.SetActive (is_success && null != adManager && adManager.canShowEncourage (EventSource.ESEncourageD));
				if (_resultClip.Length > 0) {
					if (_audioClient) _audioClient.playEffect (_resultClip);
				}
			}
		}

		public override void closeDialog() {
            this.gameObject.SetActive(false);
		}

		/// <summary>
		/// Passes the ad manager a prompt, a success text naming the diamond count, and a failure
		/// text for the encouragement ad.
		/// </summary>
		private void doubleClick(){
			adManager.showAdver (EventSource.ESEncourageD , 
				"点击广告可获得双倍通关奖励" , 
				string.Format ("已获得{0}钻石奖励",_diamond), 
				"未成功点击广告，无法获取双倍奖励");
		}

		private void doubleReward(){
			// Credits _diamond once more through the server, then hides the double button.
			Server.getInstance ().updateDiamond (_diamond);
			btn_double.gameObject.SetActive (false);
		}

		private void OnDestroy(){
		}
	}
}
