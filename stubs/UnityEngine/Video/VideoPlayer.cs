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
