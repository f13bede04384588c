// Stand-in for UnityEngine's Texture, Texture2D and MovieTexture: sizes only, no pixels. A movie
// counts as playing for its duration of scaled time after Play.

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public void SetPixel(int x, int y, Color color)
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }
    }

    public class MovieTexture : Texture
    {
        PlayClock clock;

        // Stand-in only: how long the movie plays, in seconds.
        public float duration { get; set; } = 1f;

        public bool isPlaying
        {
            get
            {
                if (clock.running && clock.Elapsed(1f) >= duration)
                {
                    clock.Halt(1f, true);
                }
                return clock.running;
            }
        }

        // After Pause the movie goes on from where it was.
        public void Play()
        {
            clock.Start(false);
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
