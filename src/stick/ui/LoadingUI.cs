/*
 * Runs the loading screen. On the first enter it hooks application quit so that Server and the JNI
 * helper are torn down. Two coroutines then run side by side: one copies the database and the
 * level XML from streaming assets into the persistent data folder, and the other issues async
 * Resources loads. Update polls both through the dataIsLoad flag and the resRequests array. Once
 * both are done and more than two seconds have passed, it starts loading MainScene and creates the
 * Server and XMLConfigure singletons, whose files are by then in the persistent folder.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.IO;

using stick.dao;

namespace stick.ui
{

    public class LoadingUI : MonoBehaviour
    {
        ResourceRequest[] resRequests;

        readonly string[] folders = new string[] { "musics", "Prefabs" };
        string sceneName = "MainScene";

        float elapseTime = 0.0f;
        bool dataIsLoad = false;

        LoadingUI()
        {
            // One request slot per folder entry. A slot stays null until delayLoad reaches it, and
            // Update reads a null slot as not loaded yet.
            resRequests = new ResourceRequest[folders.Length];
        }

        void Awake()
        {
            GameTmpConfigure configure = GameTmpConfigure.getInstance();
            if (configure.isFirstEnterGame())
            {
                // 如果是第一次启动游戏, 安装quit监听器, 销毁gameobject
                Application.quitting += () =>
                {
                    Server.destoryInstance();
                    utils.JNI.destroyInstance();
                };
                // 进入游戏, 设置值为not first start
                configure.enterGame();
            }

            GameObject adverManager = GameObject.FindGameObjectWithTag("AdverManager");
            if (null != adverManager)
            {
                // Keeps the ad object alive across the scene switch that Update starts.
                DontDestroyOnLoad(adverManager);
            }

            StartCoroutine(delayLoadRes());
            StartCoroutine(delayLoad());
        }

        IEnumerator delayLoad()
        {
            for (int i = 0; i < folders.Length; ++i)
            {
                // Requests are issued one after another: the next load starts only after the
                // previous one has completed.
                resRequests[i] = Resources.LoadAsync(folders[i]);
                yield return resRequests[i];
            }
        }

        IEnumerator delayLoadRes()
        {
            // 将要读取的database文件写入到持久文件夹中
            string dbpath = Application.persistentDataPath + "/stickwar.db";
            string xmlpath = Application.persistentDataPath + "/game_level_configure.xml";
            // 载入资料
            if (!File.Exists(dbpath))
            {
                WWW dbwww = new WWW(Application.streamingAssetsPath + "/stickwar.db");
                yield return dbwww;
                while (!dbwww.isDone)
                {
                    yield return null;
                }

                File.WriteAllBytes(dbpath, dbwww.bytes);

                // release
                dbwww.Dispose();
                dbwww = null;
            }

            if (!File.Exists(xmlpath))
            {
                WWW xmlwww = new WWW(Application.streamingAssetsPath + "/game_level_configure.xml");

                yield return xmlwww;

                while (!xmlwww.isDone)
                {
                    yield return null;
                }

                File.WriteAllBytes(xmlpath, xmlwww.bytes);

                // release
                xmlwww.Dispose();
                xmlwww = null;
            }

            // Set only after both copies are written, so Update cannot start the scene before the
            // files exist.
            dataIsLoad = true;
        }

        void Update()
        {
            elapseTime += Time.deltaTime;
            bool isSourceLoad = true;
            foreach (ResourceRequest rr in resRequests)
            {
                if (null == rr || !rr.isDone)
                {
                    isSourceLoad = false;
                    break;
                }
            }
            // The two-second floor keeps the loading screen visible even when everything is ready
            // at once.
            if (dataIsLoad && isSourceLoad && elapseTime > 2.0f)
            {
                // Pushes the timer far below 2 so this branch does not fire again on later frames,
                // which would start loading MainScene repeatedly.
                elapseTime = -100000;
                SceneManager.LoadSceneAsync(sceneName);
                Server.getInstance();                // 初始化程序中的Server
                XMLConfigure.getInstance();          // 初始化程序中的XMLConfigure
            }
        }
    }

}
