// Stand-in for the game engine: sound. Nothing is played; a clip has its length, and the game
// waits for it.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1;

        public void Play()
        {
        }

        public void Stop()
        {
        }
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }
}
