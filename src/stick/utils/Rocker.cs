/*
 * Implements the EventSystem begin-drag, drag, end-drag and cancel handler interfaces, with empty
 * bodies, so these events reach the component and do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace stick.utils
{
    public class Rocker : MonoBehaviour,IDragHandler,IBeginDragHandler,IEndDragHandler, ICancelHandler
    {

        /// <summary>
        /// Unity creates MonoBehaviour instances itself, so this constructor runs through Unity
        /// rather than through new.
        /// </summary>
        public Rocker()
        {
        }


        // Use this for initialization,生命周期优先StartStop
        void Awake()
        {
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // 开始拖动时被调用一次
        }


        public void OnDrag(PointerEventData eventData)
        {
            // 拖动过程中被调用多次...
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // 拖动结束时被调用一次...
        }
        public void OnCancel(BaseEventData eventData)
        {

        }
    }
}
