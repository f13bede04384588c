// Stand-in for UnityEngine's Animator, AnimatorStateInfo and Animation: they keep parameters and
// the current state name and play nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
    }

    public class Animator : Behaviour
    {
        // Hashes of the state names played so far, so a saved hash can be played again.
        static readonly Dictionary<int, int> shortOfFull = new Dictionary<int, int>();

        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        AnimatorStateInfo state;

        public float speed { get; set; } = 1f;

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public bool GetBool(string name)
        {
            bool b;
            return bools.TryGetValue(name, out b) && b;
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            float f;
            return floats.TryGetValue(name, out f) ? f : 0f;
        }

        // Nothing consumes a trigger here; it is kept set like a bool.
        public void SetTrigger(string name)
        {
            bools[name] = true;
        }

        public void Play(string stateName)
        {
            Play(stateName, -1, 0f);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            int shortHash = Hash(stateName);
            int fullHash = Hash("Base Layer." + stateName);
            shortOfFull[fullHash] = shortHash;
            SetState(fullHash, shortHash, normalizedTime);
        }

        // Takes either hash the state info gave out.
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            int shortHash;
            if (shortOfFull.TryGetValue(stateNameHash, out shortHash))
            {
                SetState(stateNameHash, shortHash, normalizedTime);
                return;
            }
            foreach (var pair in shortOfFull)
            {
                if (pair.Value == stateNameHash)
                {
                    SetState(pair.Key, stateNameHash, normalizedTime);
                    return;
                }
            }
            SetState(stateNameHash, stateNameHash, normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return state;
        }

        void SetState(int fullHash, int shortHash, float normalizedTime)
        {
            state = new AnimatorStateInfo { fullPathHash = fullHash, shortNameHash = shortHash, normalizedTime = normalizedTime };
        }

        // FNV-1a over the name's characters: stable across runs.
        static int Hash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name)
            {
                h = (h ^ c) * 16777619;
            }
            return (int)h;
        }
    }

    // Stands for a looping clip that plays by itself while the component is enabled.
    public class Animation : Behaviour
    {
        public bool isPlaying
        {
            get { return enabled; }
        }
    }
}
