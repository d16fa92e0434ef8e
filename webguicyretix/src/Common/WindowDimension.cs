namespace Common
{
    /// <summary>
    /// It contains width and hight components
    /// </summary>
    public class WindowDimension
    {
        public WindowDimension()
        {
        }
        /// <summary>
        /// Width and height are plain integers with no range check, so zero or negative values are
        /// kept as given.
        /// </summary>
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
