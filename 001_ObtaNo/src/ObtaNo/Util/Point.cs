namespace ObtaNo.Util
{
    /// <summary>
    /// A mutable 2D point. ZERO gives a new point on every read, so changing one never changes
    /// another.
    /// </summary>
    public class Point
    {
        public float x;
        public float y;

        public static Point ZERO
        {
            get { return new Point(); }
        }
    }
}
