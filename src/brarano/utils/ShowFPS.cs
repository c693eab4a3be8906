/*
 * Shows a frames-per-second counter on screen. Update counts frames and, once more than 0.2
 * seconds of real time have passed, divides the count by the elapsed time and starts a new
 * interval. OnGUI draws the latest value, truncated to an integer, in a fixed rectangle with a
 * large bold label style.
 */
using UnityEngine;

namespace brarano.utils
{
    public class ShowFPS : MonoBehaviour
    {
        private Rect _textRect;
        private GUIStyle _textStyle;
        private const float _intervalUpdate = 0.2f;


        private float _lastTime;
        private int _frameCount;
        private float _currFPS;

        // Use this for initialization
        void Start()
        {
            _textRect = new Rect(100, 100, 200, 300);
            _textStyle = new GUIStyle();
            _textStyle.fontSize = 64;
            _textStyle.fontStyle = FontStyle.Bold;
            _textStyle.normal.textColor = new Color(0.5f, 0.2f, 0.4f);

            _lastTime = Time.realtimeSinceStartup;
            _frameCount = 0;
            // This value is shown until the first 0.2-second interval completes.
            _currFPS = 60.0f;
        }

        void OnGUI()
        {
            GUI.Label(_textRect, "FPS: " + (int)_currFPS, _textStyle);
        }

        // Update is called once per frame
        void Update()
        {
            _frameCount++;
            // 更新时间间隔
            if (Time.realtimeSinceStartup > _lastTime + _intervalUpdate)
            {
                // Real time since startup is used, so a changed time scale does not skew the
                // reading. Example: 13 frames over 0.21 s gives about 61.9, drawn as 61.
                _currFPS = _frameCount / (Time.realtimeSinceStartup - _lastTime);
                _frameCount = 0;
                _lastTime = Time.realtimeSinceStartup;
            }
        }
    }
}
