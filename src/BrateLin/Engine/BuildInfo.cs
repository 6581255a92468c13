namespace BrateLin.Engine
{
    /// <summary>
    /// Phiên bản engine — hiển thị ở about/settings
    /// screen. Không có điều kiện biên dịch debug/release.
    /// </summary>
    public static class BuildInfo
    {
        /// <summary>
        /// A const is copied into every assembly that uses it, so those assemblies must be rebuilt
        /// after this changes.
        /// </summary>
        public const string Version = "1.0.9.226";
    }
}
