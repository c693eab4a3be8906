/*
 * Forwards ad and game-flow requests to static methods of a fixed Java class through Unity's
 * Android bridge, passing enum arguments as ints. Awake creates the bridge object, so every other
 * method depends on Awake having run.
 */
using UnityEngine;
using stick.dao;

namespace stick {
    public class AdverManager : MonoBehaviour
    {
        private const string className = "com.misatra.zalvefen.ad.UnityCallJava";
        private AndroidJavaClass jni;

        private void Awake() {
            jni = new AndroidJavaClass(className);
        }

        public int getAdverStrategy() {
            return jni.CallStatic<int>("getAdverStratety");
        }

        public void enterLevelAction(int type, int mode, int levelId) {
            jni.CallStatic("enterLevelAction", type, mode, levelId);
        }
        public void showAdver(EventSource source, string prompt = "", string succ = "", string failed = "")
        {
            // The optional strings default to empty and are sent to Java as they are.
            jni.CallStatic("showAdver", (int)source, prompt, succ, failed);
        }

        public bool canShowEncourage(stick.dao.EventSource type)
        {
            // Java answers with an int, and only 1 counts as true.
            return jni.CallStatic<int>("canShowEncourage", (int)type) == 1;
        }

        public void exitGame()
        {
            jni.CallStatic("exitGame");
        }

        public void updateGameData(string data)
        {
        }
    }
}
