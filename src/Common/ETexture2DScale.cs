namespace EVLETEC.Wonderland
{
    /// <summary>
    /// Filtering used by TextureExtensions.Scale: Auto is Linear when upscaling, Point otherwise
    /// </summary>
    public enum ETexture2DScale
    {
        Auto,
        /// <summary>
        /// Linear and Point force that filtering whatever the scale direction.
        /// </summary>
        Linear,
        Point
    }
}
