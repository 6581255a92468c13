namespace BrateLin.Engine
{
    /// <summary>
    /// Nhãn "bằng chứng" cho một hành
    /// động phá hoại. NGUỒN DUY NHẤT QUYẾT ĐỊNH hành động phá hoại là
    /// <see cref="VerdictEngine.AssertDestructive"/> — KHÔNG phải cờ (Injected/
    /// CodefxCoderInjection) ở <see cref="ThreatCandidate"/>.
    /// </summary>
    public enum ActionEvidence
    {
        /// <summary>
        /// Đoán chừng (chuỗi chữ ký giống shellcode, packer-section, ...) —
        /// KHÔNG bao giờ được hạ/quarantine/kill, kể cả trong Test Mode.
        /// </summary>
        HeuristicGuess,
        /// <summary>
        /// Một Detection Engine ĐỊNH LƯỢNG (Engine 1..6) đã dính
        /// (MALWARE_INFECTION_DETECTED) — đủ điều kiện đi tới hành động phá hoại.
        /// </summary>
        EngineDetection,
    }
}
