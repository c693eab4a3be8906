/*
 * Base for dialogs: subclasses implement closeDialog and call distributeEvent to pass an
 * EDialogEvent to every listener added with addDialogListener; with no listeners, nothing happens.
 */
using UnityEngine;


namespace stick.ui
{
    public abstract class IDialog : MonoBehaviour
    {
        public abstract void     closeDialog();
        private event DialogAction dialog_event;

        public void addDialogListener(DialogAction action)
        {
            this.dialog_event += action;
        }

        public void removeDialogListener(DialogAction action)
        {
            this.dialog_event -= action;
        }

        protected void distributeEvent(EDialogEvent msg)
        {
            if (null != this.dialog_event)
            {
                this.dialog_event(msg);
            }
        }
    }
}
