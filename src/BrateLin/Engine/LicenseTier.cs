namespace BrateLin.Engine
{
    /// <summary>
    /// Cấp license offline — CALRITRO 2026-08-01 Giai đoạn 7. Mã số 0-5 khóa bất biến
    /// (đã ghi vào payload mã hóa của key và persist trong license.dat): KHÔNG
    /// đổi. Thêm cấp mới chỉ append mã số mới ở cuối.
    /// </summary>
    public enum LicenseTier : byte
    {
        /// <summary>
        /// The byte base limits codes to 0 to 255. Casting a stored byte that matches no member
        /// still succeeds without error.
        /// </summary>
        Free = 0,
        AV = 1,
        InternetSecurity = 2,
        TotalSecurity = 3,
        Enterprise = 4,

        /// <summary>
        /// LEGACY (CALRITRO 2026-08-02) — GIỮ pass-through ở
        /// <see cref="BrateLin.Engine.Licensing.LicenseGate.Allows"/>.
        /// Không còn cấp bán (
        /// <see cref="BrateLin.Engine.Licensing.LicenseTierPolicy"/> §15). Chỉ
        /// số dòng sáng xuất hiện ở các license cũ đã ký và <c>audit.log</c>
        /// lịch sử.
        /// </summary>
        Mobile = 5,
    }
}
