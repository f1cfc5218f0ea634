namespace GALREVAN.Identity.Business
{
    using System;
    using System.Collections.Generic;

    public class BaseUserModel
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    public class UserCreateModel
    {
        public Guid ApplicationId { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public int Type { get; set; }
        public string Password { get; set; }
        public List<Guid> ListAddRoleId { get; set; }
    }

    public class BaseRoleModel
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class RoleCreateModel
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class RoleUpdateModel : RoleCreateModel
    {
    }

    public class RoleModel : RoleCreateModel
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
    }

    public class RoleDetailModel : RoleModel
    {
        public List<BaseUserModel> Users { get; set; }
        public List<BaseRightModel> Rights { get; set; }
    }

    public class RoleQueryModel : BaseQueryModel
    {
        public Guid? ApplicationId { get; set; }
    }

    public class BaseRightModel
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string GroupCode { get; set; }
    }

    public class RightCreateModel
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string GroupCode { get; set; }
        public string Description { get; set; }
    }

    public class RightUpdateModel : RightCreateModel
    {
    }

    public class RightModel : RightCreateModel
    {
        public Guid Id { get; set; }
        public Guid? ApplicationId { get; set; }
    }

    public class RightDetailModel : RightModel
    {
        public List<BaseUserModel> Users { get; set; }
        public List<BaseRoleModel> Roles { get; set; }
    }

    public class RightQueryModel : BaseQueryModel
    {
        public Guid? ApplicationId { get; set; }
    }

    public class RightGroupModel
    {
        public RightGroupModel(string groupCode)
        {
            GroupCode = groupCode;
        }

        public string GroupCode { get; set; }
        public List<RightModel> Rights { get; set; }
    }
}
