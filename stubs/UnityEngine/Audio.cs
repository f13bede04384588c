// Stand-in for UnityEngine's AudioSource and AudioClip and for UnityEngine.Audio's mixer types:
// nothing is heard. A source counts as playing until its clip's length of scaled time has passed.

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        // Stand-in only: the data layer makes silent clips of a given length this way.
        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public class AudioSource : Behaviour
    {
        PlayClock clock;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying
        {
            get
            {
                if (clock.running && (clip == null || clock.Elapsed(1f) >= clip.length))
                {
                    clock.Halt(1f, true);
                }
                return clock.running;
            }
        }

        // After Pause the clip goes on from where it was; otherwise it starts again.
        public void Play()
        {
            clock.Start(isPlaying);
        }

        public void Pause()
        {
            clock.Halt(1f, false);
        }

        public void Stop()
        {
            clock.Halt(1f, true);
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixerSnapshot : Object
    {
        public void TransitionTo(float timeToReach)
        {
        }
    }
}
