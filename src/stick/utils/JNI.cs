/*
 * Singleton helper for calling static Java methods on Android through AndroidJavaClass. The first
 * call for a class name creates its wrapper and caches it in classMap for later calls.
 * destroyInstance disposes the cached wrappers and drops the singleton; without that call, the
 * finalizer disposes them instead.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 调用android function...
/// </summary>
namespace stick.utils
{
    public class JNI
    {
        private JNI()
        {

        }
        /// <summary>
        /// Releases the cached references on finalization; destroyInstance releases them at once
        /// and skips this.
        /// </summary>
        ~JNI()
        {
            foreach (var kv in classMap)
            {
                kv.Value.Dispose();
            }

            foreach (var kv in objMap)
            {
                kv.Value.Dispose();
            }
            classMap.Clear();
            objMap.Clear();
        }


        public static JNI getInstance()
        {
            // The instance is created lazily on the first request and then returned for every
            // later call.
            if (instance == null)
            {
                instance = new JNI();
            }
            return instance;
        }

        public static void destroyInstance()
        {
            if (instance != null)
            {
                foreach (var kv in instance.classMap) kv.Value.Dispose();
                foreach (var kv in instance.objMap) kv.Value.Dispose();
                // Finalization is suppressed because the wrappers were just disposed, so the
                // finalizer cannot dispose them a second time. The maps themselves are left as
                // they are.
                System.GC.SuppressFinalize(instance);
            }
            instance = null;
        }
        #region  public

        // 静态方法 不需要执行初始化

        public void CallStatic(string className, string methodName, params object[] args)
        {
            // The first call for a class name creates and caches its AndroidJavaClass; later calls
            // reuse it until destroyInstance.
            if (!classMap.ContainsKey(className))
            {
                classMap.Add(className, new AndroidJavaClass(className));
            }
            classMap[className].CallStatic(methodName, args);
        }

        public T CallStatic<T>(string className, string methodName, params object[] args)
        {
            if (!classMap.ContainsKey(className))
            {
                classMap.Add(className, new AndroidJavaClass(className));
            }
            // The result comes back converted to T by AndroidJavaClass.CallStatic<T>.
            return classMap[className].CallStatic<T>(methodName, args);
        }
        #endregion


        #region private_fild
        static JNI instance = null;

        private Dictionary<string, AndroidJavaClass> classMap = new Dictionary<string, AndroidJavaClass>();
        private Dictionary<string, AndroidJavaObject> objMap = new Dictionary<string, AndroidJavaObject>();
        #endregion
    }
}
