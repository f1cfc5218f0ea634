namespace GALREVAN.Framework.Common.Constants
{
    using System;

    public static class AppConstants
    {
        public static readonly Guid RootAppId = new Guid("00000000-0000-0000-0000-000000000001");
    }

    /// <summary>Permission codes of the rights routes, carried as "permission" claims.</summary>
    public static class FunctionCode
    {
        public const int NhomQuyen_Xem = 201;
        public const int NhomQuyen_PhanQuyen = 202;
        public const int NhomQuyen_CapNhat = 203;
        public const int NhomQuyen_Xoa = 204;
        public const int NhomQuyen_PhanCongNhomQuyen = 205;
        public const int NhomQuyen_PhanCongNguoiDung = 206;
    }

    /// <summary>Permission codes of the roles routes, carried as "permission" claims.</summary>
    public static class PermissionCode
    {
        public const int Role_View = 101;
        public const int Role_Create = 102;
        public const int Role_Update = 103;
        public const int Role_Delete = 104;
        public const int Role_Edit = 105;
        public const int Role_Remove = 106;
    }
}
