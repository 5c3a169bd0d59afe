/*
 * Stand-in for the game engine's types that the mod calls. It is not the engine: nothing is drawn
 * to a screen, so a group has nothing to offset.
 */
namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        // Moving the top edge keeps the bottom edge where it is.
        public float yMin
        {
            get => y;
            set
            {
                height += y - value;
                y = value;
            }
        }

        public float yMax
        {
            get => y + height;
            set => height = value - y;
        }
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => a < b ? a : b;
    }

    public static class GUI
    {
        public static void BeginGroup(Rect position)
        {
        }

        public static void EndGroup()
        {
        }
    }

    public enum TextAnchor
    {
        UpperLeft,
        MiddleCenter
    }

    public class Texture2D
    {
    }
}
