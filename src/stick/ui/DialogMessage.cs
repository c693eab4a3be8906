/*
 * Lists the events a dialog can report and the callback signature that receives one.
 */
using UnityEngine;

namespace stick.ui
{
    public enum EDialogEvent
    {
        OK,
        Cancel,
        Close,
        Resume,
        Pause,
        Continue,
        Retry,
        ReturnMap,
        ShopClose,
        ShopRequest
    }

    public delegate void DialogAction(EDialogEvent msg);
}
