// Stand-in for Unity: an animator that plays named states for their clip's length and calls the
// clip's animation events on the object's scripts when they are passed.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public int intParameter { get; set; }
        public string stringParameter { get; set; }
        public float floatParameter { get; set; }
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
        internal bool loop;
        internal readonly List<AnimationEvent> events = new List<AnimationEvent>();
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
    }

    public class Animator : Behaviour
    {
        sealed class LayerState
        {
            public AnimationClip clip;
            public float time;
        }

        internal List<AnimationClip> clips = new List<AnimationClip>();
        [NonSerialized] readonly Dictionary<int, LayerState> playing = new Dictionary<int, LayerState>();
        [NonSerialized] readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [NonSerialized] readonly Dictionary<int, float> weights = new Dictionary<int, float>();

        public float speed { get; set; } = 1f;

        /// <summary>FNV-1a of the name, the same in every run.</summary>
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name)
                hash = (hash ^ c) * 16777619;
            return (int)hash;
        }

        /// <summary>
        /// Starts the state on the layer (-1 means the first). With no time given, a state that is
        /// already playing goes on; with a time, it restarts at that fraction of its length.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (layer < 0)
                layer = 0;
            AnimationClip clip = clips.Find(c => c.name == stateName);
            if (clip == null)
            {
                Debug.LogWarning("Animator.GotoState: State could not be found: " + stateName + " on " + name);
                return;
            }
            bool timeGiven = !float.IsNegativeInfinity(normalizedTime);
            if (!timeGiven && playing.TryGetValue(layer, out LayerState current) && current.clip == clip)
                return;
            playing[layer] = new LayerState { clip = clip, time = timeGiven ? normalizedTime * clip.length : 0f };
        }

        /// <summary>
        /// These only store the value; nothing in this stub reads bools or weights, whereas in
        /// Unity a bool parameter drives the controller's transitions and a layer weight blends
        /// that layer.
        /// </summary>
        public void SetBool(string name, bool value) { bools[name] = value; }
        public void SetLayerWeight(int layerIndex, float weight) { weights[layerIndex] = weight; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { shortNameHash = playing.TryGetValue(layerIndex, out LayerState s) ? StringToHash(s.clip.name) : 0 };
        }

        /// <summary>Moves every layer's state on by dt times speed, firing the events passed.</summary>
        internal void Advance(float dt)
        {
            foreach (int layer in new List<int>(playing.Keys))
            {
                LayerState st = playing[layer];
                float from = st.time;
                st.time += dt * speed;
                float length = st.clip.length;
                while (true)
                {
                    bool ends = st.time >= length;
                    float to = ends ? length : st.time;
                    foreach (AnimationEvent e in st.clip.events.ToArray())
                    {
                        bool passed = e.time >= from && (e.time < to || (ends && !st.clip.loop && e.time <= to));
                        if (passed)
                        {
                            Fire(e);
                            if (!playing.TryGetValue(layer, out LayerState now) || now != st || destroyed)
                                goto nextLayer;
                        }
                    }
                    if (!ends)
                        break;
                    if (!st.clip.loop || length <= 0)
                    {
                        // A non-looping state that reaches its end is dropped from the layer, so
                        // GetCurrentAnimatorStateInfo then gives hash 0; in Unity the finished
                        // state stays current on its last frame.
                        playing.Remove(layer);
                        break;
                    }
                    st.time -= length;
                    from = 0;
                }
            nextLayer:;
            }
        }

        void Fire(AnimationEvent e)
        {
            bool received = false;
            foreach (Component c in gameObject.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || !mb.isActiveAndEnabled)
                    continue;
                MethodInfo m = Engine.FindMethod(mb.GetType(), e.functionName);
                if (m == null)
                    continue;
                received = true;
                ParameterInfo[] ps = m.GetParameters();
                object arg = null;
                if (ps.Length == 1)
                {
                    Type t = ps[0].ParameterType;
                    arg = t == typeof(int) ? e.intParameter : t == typeof(float) ? e.floatParameter : (object)e.stringParameter;
                }
                Engine.Send(mb, e.functionName, arg);
            }
            if (!received)
                Debug.LogError("AnimationEvent '" + e.functionName + "' on object '" + name + "' has no receiver!");
        }
    }
}
