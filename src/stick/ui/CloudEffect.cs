/*
 * Scrolls two equal-width UI cloud images rightward in a loop, placing them edge to edge and
 * moving whichever passes a full width back behind the other.
 */
using UnityEngine;
using UnityEngine.UI;

namespace stick.ui {
	public class CloudEffect : MonoBehaviour {
		private const float moveSpeed = 8f;
		private Vector2 size;
		private RectTransform[] clouds = new RectTransform[2];
		void Awake () {
			for (int i=0; i<clouds.Length; i++) {
				clouds[i] = transform.Find("cloud_" + i).GetComponent<RectTransform>();
			}
			size = clouds[0].rect.size;
			for (int i=0; i<clouds.Length; i++) {
				if (clouds[i].rect.size != size) {
					Debug.LogWarning("could rect is not equal.");
				}
			}
			for (int i=0; i<clouds.Length; i++) {
				clouds[i].anchoredPosition = new Vector2(-size.x * i, 0);
			}
		}

		void swap<T>(ref T a, ref T b) {
			T tmp = a;
			a = b;
			b = tmp;
		}

		void Update () {
			// Example with width 100: the lead at 100.1 and the trailer at 0.1 are swapped, and
			// the old lead is placed at 0.1 minus 100, which is -99.9.
			if (clouds[0].anchoredPosition.x > size.x) {
				swap<RectTransform>(ref clouds[0], ref clouds[clouds.Length-1]);
				clouds[clouds.Length - 1].anchoredPosition = new Vector2(clouds[0].anchoredPosition.x - (clouds.Length - 1) * size.x, 0);
			}
			float move_offset = Time.deltaTime * moveSpeed;
			foreach (RectTransform rect in clouds) {
				rect.anchoredPosition = new Vector2(rect.anchoredPosition.x + move_offset, rect.anchoredPosition.y);
			}
		}
	}
}
