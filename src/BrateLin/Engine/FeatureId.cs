namespace BrateLin.Engine
{
    /// <summary>
    /// Định danh tính năng theo 18 gói nghiệp vụ (CALRITRO 2026-08-01, Phụ lục)
    /// lớn hơn bản BIG_FEATURE — giá trị số KHÔNG đổi thứ tự/giá trị đã dùng
    /// (FileGuard=1..OnDemandScan=5, QuarantineVault=6) để wire format hiện
    /// có không vỡ. Mã mới giữ nguyên số theo bản gói 02 bên dưới.
    /// </summary>
    public enum FeatureId
    {
        // ---- Lõi chống mã độc hiện có ----
        FileGuard = 1,
        /// <summary>
        /// Values 1 to 6 belong to the existing wire format, so this group must keep its order and
        /// numbers.
        /// </summary>
        ProcessGuard = 2,
        AmsiGuard = 3,
        /// <summary>Cập nhật tự động (mã cũ — tên lịch sử VirusDefinitionDownloader).</summary>
        VdbAutoUpdate = 4,
        OnDemandScan = 5,
        /// <summary>Kho cách ly (mã cũ — tên lịch sử VaultManager).</summary>
        QuarantineVault = 6,

        // ---- Tiêu chuẩn bản 01 BIG_FEATURE (x10) ----
        /// <summary>Điều khiển USB (governance — ép giảm cho phép)</summary>
        UsbGuard = 20,
        /// <summary>Quét nâng cao khi khởi động</summary>
        BootScan = 21,
        /// <summary>Cache file sạch (không phải mục 1-6 của bản 01)</summary>
        ScanCache = 22,
        /// <summary>Root sweep: ổ đĩa/C:\BrateLinAgent/script đến C:\</summary>
        WeeklyRootSweep = 23,
        /// <summary>Cửa sổ chờ/bàn giao kiểu wizard khi bật mạnh</summary>
        HardenWizard = 24,

        // ---- Tiêu chuẩn bản 02 — Bảo vệ chống ransomware (logic C#) ----
        /// <summary>Chống ransomware hành vi (theo dõi tiến trình ghi số lượng lớn)</summary>
        RansomGuardBehavior = 40,
        /// <summary>Phát hiện tiến trình đáng ngờ</summary>
        RansomGuardProHunt = 41,
        /// <summary>Phục hồi tệp sau ransomware</summary>
        RansomRollback = 42,

        // ---- Tiêu chuẩn bản 02 — Bộ lọc mạng (logic C#) ----
        /// <summary>Bộ lọc mạng (Windows Firewall)</summary>
        Firewall = 60,
        /// <summary>Bảo vệ truy cập web cơ bản</summary>
        WebProtection = 61,
        /// <summary>Safe Banking/Transaction Shield</summary>
        SafeBanking = 62,
        /// <summary>
        /// The network group runs from 60 to 67. New members belong above 67 and below 80, where
        /// the next group starts.
        /// </summary>
        AntiPhishing = 63,
        /// <summary>Network Process Inspector</summary>
        NetworkInspector = 64,
        /// <summary>Cửa sổ cảnh báo chống mã độc tống tiền.</summary>
        RansomAlertWindow = 65,
        /// <summary>Tham vấn reputation IP/CIDR.</summary>
        IpReputation = 66,
        /// <summary>Lọc Web đầy đủ (Enterprise).</summary>
        WebProtectionFull = 67,

        // ---- Tiêu chuẩn bản 02 — Tiện ích giám sát gia đình (1 module = 1 ID) ----
        WSL2Vault = 80,
        /// <summary>
        /// Family utilities use consecutive codes from 80 to 86, one per module, so a new module
        /// takes the next free code.
        /// </summary>
        ParentalControls = 81,
        CloudBackup = 82,
        PasswordManager = 83,
        VPN = 84,
        Optimizer = 85,
        AntiTheft = 86,

        // ---- Tiêu chuẩn bản 02 — Trạm rà soát an ninh — Enterprise độc quyền phần mềm ----
        SystemGuard = 90,
        SysGuardDeepFileInspect = 91,
        SysGuardForceUnlock = 92,
        /// <summary>
        /// No member uses 93 or 95. A code that has already been sent over the wire must always
        /// keep its meaning.
        /// </summary>
        SysGuardPersistence = 94,
        /// <summary>Phát hiện rootkit Enterprise.</summary>
        SysGuardRootkit = 96,
        /// <summary>Quản trị driver Enterprise.</summary>
        SysGuardDriverGuard = 97,
    }
}
