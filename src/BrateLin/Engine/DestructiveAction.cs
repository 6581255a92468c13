namespace BrateLin.Engine
{
    /// <summary>
    /// Hành động phá hoại — chỉ được chạy nếu
    /// <see cref="VerdictEngine.AssertDestructive"/> cho phép
    /// (bằng chứng = <see cref="ActionEvidence.EngineDetection"/>).
    /// </summary>
    public enum DestructiveAction
    {
        /// <summary>
        /// These members have no explicit values and are numbered 0 to 3 in declaration order, so
        /// reordering them changes their numbers.
        /// </summary>
        Kill,
        Quarantine,
        ForceUnlock,
        /// <summary>Gỡ/vô hiệu hoá persistence nguy hiểm đã xác định
        /// (Run key, Startup folder, scheduled task, service). Chạy TRƯỚC khi
        /// kill tiến trình — nếu không, watchdog tái sinh nó ngay sau đó.</summary>
        StartupRemove,
    }
}
