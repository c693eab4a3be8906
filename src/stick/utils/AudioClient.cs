/*
 * Plays short effect clips, loaded from Resources by path, on this object's AudioSource. It also
 * registers that source with the AudioManager so effect-volume changes reach it. Start applies the
 * default volume and launches a coroutine that looks for the object tagged AudioManager up to ten
 * times, half a second apart; on success it adopts the manager's effect volume. OnDestroy
 * unregisters the source and stops the coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace stick.utils
{
    public class AudioClient : MonoBehaviour
    {
        private AudioSource _audioSource;

        // Use this for initialization
        void Start()
        {
            _audioSource = GetComponent<AudioSource>();
            if (null == _audioSource)
            {
                Debug.LogError("Please add AudioSource Component for this object...");
            }
            else
            {
                _audioSource.volume = AudioManager.defaultVolume;
                StartCoroutine(coroutine_addToManager());
            }
        }

        void OnDestroy()
        {

            removeFromAudioManager();
            StopAllCoroutines();
        }

        public void playEffect(string name)
        {
            // Resources.Load returns null for an unknown path, and then nothing plays. Assigning
            // the clip replaces whatever was playing. The method needs Start to have found an
            // AudioSource.
            var clip = Resources.Load<AudioClip>(name);
            if (clip != null)
            {
                _audioSource.clip = clip;
                _audioSource.Play();
            }
        }


        IEnumerator coroutine_addToManager()
        {
            int tries = 10; // 10次
            // The post-decrement test runs the body ten times, so the search covers about five
            // seconds before stopping without an error.
            while (tries-- > 0)
            {
                var mObj = GameObject.FindGameObjectWithTag("AudioManager");
                if (null != mObj)
                {
                    var mgr = mObj.GetComponent<AudioManager>();
                    _audioSource.volume = mgr.EffectVolume;
                    mgr.addAudioSource(_audioSource);
                    break;
                }
                yield return new WaitForSeconds(0.5f);  //注意一定要写yield, 不然是没效果的。
            }

            yield return null;
        }

        void removeFromAudioManager()
        {
            // 音量控制
            var mObj = GameObject.FindGameObjectWithTag("AudioManager");
            if (null != mObj && (null != _audioSource))
            {
                mObj.GetComponent<AudioManager>().removeAudioSource(_audioSource);
            }
        }

    }
}
