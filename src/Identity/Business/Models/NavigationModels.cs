namespace GALREVAN.Identity.Business
{
    using System;
    using System.Collections.Generic;

    public class NavigationCreateModel
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public Guid? ParentId { get; set; }
        public int Order { get; set; }
    }

    public class NavigationUpdateModel : NavigationCreateModel
    {
    }

    public class NavigationModel : NavigationCreateModel
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public List<NavigationModel> Children { get; set; }
        /// <summary>Set only when the roles are asked for.</summary>
        public List<BaseRoleModel> Roles { get; set; }
    }
}
