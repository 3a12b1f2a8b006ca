// Stand-in for UnityEngine.ParticleSystem and ParticleSystemRenderer: no particles are simulated
// headless, so Play and Stop show nothing; the system keeps the settings the code sets.
namespace UnityEngine
{
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        private Color _startColor = Color.white;

        public void Play() { }
        public void Stop() { }

        public MainModule main => new MainModule(this);

        /// <summary>Like Unity's, a view whose setters write through to its particle system.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system) { _system = system; }

            public MinMaxGradient startColor
            {
                get { return new MinMaxGradient(_system._startColor); }
                set { _system._startColor = value.color; }
            }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { this.color = color; }

            public Color color { get; set; }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }
}
