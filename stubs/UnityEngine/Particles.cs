// Stand-in for UnityEngine's ParticleSystem: stores its settings and plays nothing. It counts as
// playing and alive from Play until its start delay plus duration have passed in scaled time
// (slowed by simulationSpeed), so code that waits on it goes on.

namespace UnityEngine
{
    // Not Unity API: scaled time that runs only while something plays.
    internal struct PlayClock
    {
        bool on;
        float elapsed;
        float stamp;

        public bool running
        {
            get { return on; }
        }

        public float Elapsed(float speed)
        {
            if (on)
            {
                elapsed += (Time.time - stamp) * speed;
            }
            stamp = Time.time;
            return elapsed;
        }

        public void Start(bool fromBeginning)
        {
            if (fromBeginning)
            {
                elapsed = 0f;
            }
            on = true;
            stamp = Time.time;
        }

        public void Halt(float speed, bool reset)
        {
            Elapsed(speed);
            on = false;
            if (reset)
            {
                elapsed = 0f;
            }
        }
    }

    public class ParticleSystem : Component
    {
        PlayClock clock;
        float speed = 1f;
        float delay;
        float dur = 5f;
        float lifetime = 5f;
        float size = 1f;
        float velocity = 5f;
        Color color = Color.white;
        int emitted;

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public bool isPlaying
        {
            get
            {
                if (clock.running && clock.Elapsed(speed) >= delay + dur)
                {
                    clock.Halt(speed, false);
                }
                return clock.running;
            }
        }

        public float duration
        {
            get { return dur; }
        }

        public float startDelay
        {
            get { return delay; }
        }

        public float startSpeed
        {
            get { return velocity; }
        }

        public Color startColor
        {
            set { color = value; }
        }

        public int particleCount
        {
            // Unity counts live particles, but this reports at least 1 whenever the system is
            // playing, even if nothing was emitted, and 0 otherwise, so particles from Emit
            // outside play are never counted.
            get { return isPlaying ? System.Math.Max(1, emitted) : 0; }
        }

        public bool IsAlive()
        {
            // Alive only while some system in the family is playing, whereas Unity also counts
            // particles still living after Stop.
            foreach (var ps in Family(true))
            {
                if (ps.isPlaying)
                {
                    return true;
                }
            }
            return false;
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (var ps in Family(withChildren))
            {
                if (!ps.isPlaying)
                {
                    ps.clock.Start(true);
                }
            }
        }

        public void Stop()
        {
            foreach (var ps in Family(true))
            {
                ps.clock.Halt(ps.speed, true);
            }
        }

        public void Clear()
        {
            foreach (var ps in Family(true))
            {
                ps.emitted = 0;
            }
        }

        public void Emit(int count)
        {
            // Only raises a counter: nothing is spawned and startLifetime never ends it, unlike
            // Unity's Emit.
            emitted += count;
        }

        ParticleSystem[] Family(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;

            internal MainModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public float duration
            {
                get { return ps.dur; }
                set { ps.dur = value; }
            }

            public MinMaxCurve startDelay
            {
                get { return ps.delay; }
                // Only the constant is stored, so the curve and random modes that Unity offers
                // have no effect here.
                set { ps.delay = value.constant; }
            }

            public MinMaxCurve startLifetime
            {
                get { return ps.lifetime; }
                set { ps.lifetime = value.constant; }
            }

            public MinMaxCurve startSize
            {
                get { return ps.size; }
                set { ps.size = value.constant; }
            }

            public MinMaxCurve startSpeed
            {
                get { return ps.velocity; }
                set { ps.velocity = value.constant; }
            }

            public MinMaxGradient startColor
            {
                get { return ps.color; }
                set { ps.color = value.color; }
            }

            // The clock is brought up to date first so time already played keeps the old speed.
            public float simulationSpeed
            {
                get { return ps.speed; }
                set
                {
                    ps.clock.Elapsed(ps.speed);
                    ps.speed = value;
                }
            }
        }

        public struct MinMaxCurve
        {
            public float constant { get; set; }

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }

            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }
    }
}
