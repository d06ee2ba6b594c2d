namespace SyneLio
{
    /// <summary>
    /// Data structure used for export frame information to platforms.
    /// </summary>
    public class FrameData
    {
        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>
        /// The constructor leaves both buffers null and FrameID at zero until a caller assigns
        /// them.
        /// </summary>
        public byte[] ImageForPreview { get; set; }
        public byte[] ImageForAlgo { get; set; }

        public int FrameID { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="width">Width of the camera</param>
        /// <param name="height">Height of the camera</param>
        public FrameData(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

}
