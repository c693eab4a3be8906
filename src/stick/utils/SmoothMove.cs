/*
 * Handles drags on a background layer in one of two modes. In SmoothMove mode each drag step pans
 * the main camera horizontally, scaling the pointer's screen movement to world units and clamping
 * the camera x to ±23. In DrawLine mode the drag's start and current points, converted to world
 * space one unit beyond the near clip plane, are drawn each Update as a single LineRenderer
 * segment. Ending or cancelling a drag resets both points to a sentinel, which clears the line on
 * the next frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace stick.utils
{
    /// <summary>
    /// 否则实现拖动背景layer 显示相应的地图
    /// </summary>
    [RequireComponent(typeof(LineRenderer))]
    public class SmoothMove : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, ICancelHandler
    {
        public enum WorkMode
        {
            SmoothMove,
            DrawLine
        };

        private LineRenderer lineRenderer;

        private WorkMode workMode;

        private Vector3 startPos;

        private Vector3 endPos;

        /// <summary>
        /// Sentinel meaning "no point set"; Update compares against it to decide whether a line
        /// exists.
        /// </summary>
        private readonly Vector3 invalidPos = new Vector3(3000, 3000, 3000);

        private readonly Color LineColor = Color.black;



        /// <summary>
        /// A drag across the full screen width pans 41 world units.
        /// </summary>
        private const float mapWidth = 41.0f;

        /// <summary>
        /// The camera's x position is kept within [-23, 23].
        /// </summary>
        private const float cameraXRange = 23.0f;


        /// <summary>
        /// Switching to SmoothMove clears the line and both points; switching to DrawLine keeps any
        /// points already set.
        /// </summary>
        public void changeWorkMode(WorkMode mode)
        {
            workMode = mode;
            if (workMode == WorkMode.SmoothMove)
            {
                lineRenderer.positionCount = 0;
                startPos = invalidPos;
                endPos = invalidPos;
            }
        }


        /// <summary>
        /// Sets up a thin black segment in world coordinates that starts with no points, then
        /// enters SmoothMove mode.
        /// </summary>
        void Awake()
        {

            lineRenderer = GetComponent<LineRenderer>();

            lineRenderer.positionCount = 0;
            lineRenderer.startWidth = 0.01f;        // 开始端宽度
            lineRenderer.endWidth = 0.01f;          // 结束端宽度
            lineRenderer.startColor = LineColor;    // 开始端颜料
            lineRenderer.endColor = LineColor;      // 结束端颜料  如果是为了实线

            lineRenderer.useWorldSpace = true;

            startPos = invalidPos;
            endPos = invalidPos;

            changeWorkMode(WorkMode.SmoothMove);
        }

        // Use this for initialization
        void Start()
        {
        }

        /// <summary>
        /// The start point is recorded in both modes, though only DrawLine uses it.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            // 拖动开始时被调用一次

            startPos = Camera.main.ScreenToWorldPoint(new Vector3(eventData.position.x, eventData.position.y,
                Camera.main.nearClipPlane + 1));

        }


        public void OnDrag(PointerEventData eventData)
        {
            // 拖动中被多次调用...
            if (workMode == WorkMode.DrawLine)
            {
                // The end point is updated on every drag step, so the line follows the pointer.
                endPos = Camera.main.ScreenToWorldPoint(new Vector3(eventData.position.x, eventData.position.y,
                    Camera.main.nearClipPlane + 1));
            }
            else
            {
                // Dragging right moves the camera left, so the map follows the finger. Example: on
                // a 1080-pixel-wide screen, a delta of +54 px gives -54 × 41 / 1080 = -2.05 units.
                float xoffset = -eventData.delta.x * mapWidth / Screen.width;

                Vector3 pos = Camera.main.transform.position;
                // Trims the offset so the camera ends inside the range. Example: at x = 22.5, an
                // offset of +1 is cut to +0.5.
                if (pos.x + xoffset < -cameraXRange)
                {
                    xoffset = -cameraXRange - pos.x;
                }
                if (pos.x + xoffset > cameraXRange)
                {
                    xoffset = cameraXRange - pos.x;
                }
                // Translate moves along the camera's own right axis, so the clamp above matches
                // world x only while that axis lines up with it.
                Camera.main.transform.Translate(Vector3.right * xoffset);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {

            // Clearing both points empties the line on the next Update in DrawLine mode.
            startPos = invalidPos;
            endPos = invalidPos;

        }

        public void OnCancel(BaseEventData eventData)
        {
            // 事件取消被调用一次
            startPos = invalidPos;
            endPos = invalidPos;
            // Fully qualified because Utils lives in the brarano namespace.
            brarano.Utils.Log("SmoothMove.OnCancel()" + eventData);
        }



        // Update is called once per frame
        void Update()
        {
            // Rebuilds the line every frame from the current points: zero positions while either
            // point is unset, otherwise two.
            switch (workMode)
            {
                case WorkMode.DrawLine:
                    {
                        // 更新画线
                        if ((startPos == invalidPos) || (endPos == invalidPos))
                        {
                            lineRenderer.positionCount = 0; // NOTE:SetPosition 函数需要动态开辟新空间
                        }
                        else
                        {
                            // 更新线型位置

                            lineRenderer.positionCount = 2;
                            lineRenderer.SetPosition(0, startPos);
                            lineRenderer.SetPosition(1, endPos);
                        }
                    }
                    break;
                case WorkMode.SmoothMove:
                    { // 清除相应的画线
                        // Keeps the line empty every frame in SmoothMove mode, even if points were
                        // recorded.
                        lineRenderer.positionCount = 0;
                    }
                    break;

            }

        }
    }
}
