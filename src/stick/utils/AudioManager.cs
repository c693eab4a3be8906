/*
 * Holds the game's volume settings and background music. It persists the effect and music volumes
 * in PlayerPrefs, pushes the effect volume to every registered AudioSource, and plays one of three
 * serialized clips on its own AudioSource. AudioClient instances register and unregister their
 * sources through addAudioSource and removeAudioSource. Awake must run before MusicVolume or
 * playBackGroundMusic is used, since both need the music source that Awake fetches.
 */
using System.Collections.Generic;
using UnityEngine;


namespace stick.utils
{
    public class AudioManager : MonoBehaviour
    {
        public enum BGM { Normal=0, Shop, Game}
        [SerializeField]
        private AudioClip bg_music;
        [SerializeField]
        private AudioClip bg_music_shop;
        [SerializeField]
        private AudioClip bg_music_game;

        private const string _keyEffectVolume = "keyEffectVolume";
        private const string _keyMusicVolume = "musicEffectVolume";
        public const float defaultVolume = 0.8f;

        private HashSet<AudioSource> _effect_sources;  // 音效
        private AudioSource _music_source;
        private float _effectVolume;
        private float _musicVolume;

        /// <summary>
        /// Creates the set of effect sources when the component is constructed, before Awake, so
        /// registrations always have a collection to go into.
        /// </summary>
        private AudioManager()
        {
            _effect_sources = new HashSet<AudioSource>();
        }

        void Awake()
        {
            _music_source = GetComponent<AudioSource>();

            // Only the effect key is checked. On the first run both keys are written with the
            // default 0.8 and saved.
            if (!PlayerPrefs.HasKey(_keyEffectVolume))
            {
                PlayerPrefs.SetFloat(_keyEffectVolume, defaultVolume);
                PlayerPrefs.SetFloat(_keyMusicVolume, defaultVolume);
                PlayerPrefs.Save();
            }
            // Going through the properties also applies the loaded values to the music source and
            // to any registered effect sources, and writes them back to PlayerPrefs.
            this.EffectVolume = PlayerPrefs.GetFloat(_keyEffectVolume);
            this.MusicVolume = PlayerPrefs.GetFloat(_keyMusicVolume);
        }

        public float EffectVolume
        {
            get { return _effectVolume; }
            set
            {
                _effectVolume = value;
                // Every source already registered takes the new value at once; a source registered
                // later picks it up in AudioClient's coroutine.
                foreach (AudioSource src in _effect_sources)
                {
                    src.volume = _effectVolume;
                }
                PlayerPrefs.SetFloat(_keyEffectVolume, _effectVolume);
                PlayerPrefs.Save();
            }
        }

        public float MusicVolume
        {
            get { return _musicVolume; }
            set
            {
                _musicVolume = value;
                _music_source.volume = _musicVolume;
                PlayerPrefs.SetFloat(_keyMusicVolume, _musicVolume);
                PlayerPrefs.Save();
            }
        }

        internal void addAudioSource(AudioSource audio_source)
        {
            // A null source is rejected, and a source that is already registered is not added
            // twice.
            if (null != audio_source && !_effect_sources.Contains(audio_source))
            {
                _effect_sources.Add(audio_source);
            }
        }

        internal void removeAudioSource(AudioSource audio_source)
        {
            if ((null != audio_source) && _effect_sources.Contains(audio_source))
            {
                _effect_sources.Remove(audio_source);
            }
        }

        public void playBackGroundMusic(BGM type=BGM.Normal) // 默认为开始界面
        {
            AudioClip newClip = null;

            switch (type)
            {
                case BGM.Shop: newClip = bg_music_shop; break;
                case BGM.Game: newClip = bg_music_game; break;
                case BGM.Normal:
                default: newClip = bg_music; break;
            }
            // Restarts playback only when the music is stopped or the clip differs, so requesting
            // the music that is already playing keeps it going uninterrupted. Unlisted enum values
            // fall back to the normal clip.
            if (!_music_source.isPlaying || (_music_source.clip != newClip))
            {
                _music_source.clip = newClip;
                _music_source.Play();
            }
        }
    }

}
