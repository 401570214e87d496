// Stand-in for UnityEngine.Video.VideoPlayer: keeps its url, target and playing state; decodes nothing.
namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        // Raised by Unity when the video reaches its end; nothing plays here, so it is never raised.
#pragma warning disable CS0067
        public event EventHandler loopPointReached;
#pragma warning restore CS0067

        public string url { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool isPlaying { get; private set; }
        public bool playOnAwake { get; set; } = true;

        bool m_Awoken;

        // As in Unity, the player starts when it first becomes active, unless playOnAwake is off.
        internal override void Activated()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                isPlaying = playOnAwake;
            }
        }

        public void Play()
        {
            isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }
    }
}
