namespace BrateLin.Engine
{
    /// <summary>
    /// Phán quyết quét file sau khi chạy đủ 6 engine.
    /// Có bổ sung Fatal và Error.
    /// </summary>
    public enum ScanVerdict
    {
        /// <summary>
        /// Clean is 0, so an uninitialised or default verdict reads as Clean.
        /// </summary>
        Clean,
        Infected,
        Error,
        Fatal,
    }
}
