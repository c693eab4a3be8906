/*
 * Static helper that forwards a message to Unity's Debug.Log; its private constructor stops anyone
 * creating an instance.
 */
using UnityEngine;

namespace brarano
{
    public class Utils
    {

        private Utils()
        {
        }
        ~Utils()
        {
        }

        public static void Log(string info)
        {
            Debug.Log(info);
        }
    }
}
