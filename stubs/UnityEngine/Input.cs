// Stand-in for the game engine: the key events that OnGUI reads.
namespace UnityEngine
{
    public enum EventType
    {
        KeyDown, KeyUp
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Return = 13,
        Escape = 27,
        Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadEnter = 271
    }

    public class Event
    {
        public static Event current { get; internal set; }

        public EventType type { get; internal set; }
        public KeyCode keyCode { get; internal set; }
        /// <summary>
        /// Always true here; Unity gives false for non-key events.
        /// </summary>
        public bool isKey { get { return true; } }
    }
}
