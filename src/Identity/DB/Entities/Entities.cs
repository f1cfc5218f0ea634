/*
 * Entity classes of the identity store. Applications, users, roles, rights and navigation entries
 * carry an Id and Name from BaseEntity. Each MapEntity subclass links two of them by id and
 * navigation and records the application in whose context the link was made.
 */
namespace GALREVAN.Identity.DB.Entities
{
    using System;

    public class SystemApplication : BaseEntity
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public Guid? ParentId { get; set; }
    }

    public class SystemUser : BaseEntity
    {
        public Guid ApplicationId { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public int Type { get; set; }
        public string PasswordHash { get; set; }
    }

    public class SystemRole : BaseEntity
    {
        public Guid ApplicationId { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
    }

    public class SystemRight : BaseEntity
    {
        /// <summary>
        /// This ApplicationId is nullable, unlike those of the other entities. The list filters
        /// only test the query's id for null, and RightService matches exact ids, so rights with no
        /// application are left out of its results.
        /// </summary>
        public Guid? ApplicationId { get; set; }
        public string Code { get; set; }
        public string GroupCode { get; set; }
        public string Description { get; set; }
    }

    /// <summary>A pair of ids, set in the context of an application; it goes with either of its two ends.</summary>
    public abstract class MapEntity
    {
        /// <summary>
        /// Each link row has its own Guid key, separate from the pair of ends it joins.
        /// </summary>
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
    }

    public class UserMapRole : MapEntity
    {
        public Guid UserId { get; set; }
        public SystemUser User { get; set; }
        public Guid RoleId { get; set; }
        public SystemRole Role { get; set; }
    }

    public class RightMapRole : MapEntity
    {
        public Guid RightId { get; set; }
        public SystemRight Right { get; set; }
        public Guid RoleId { get; set; }
        public SystemRole Role { get; set; }
    }

    public class RightMapUser : MapEntity
    {
        public Guid RightId { get; set; }
        public SystemRight Right { get; set; }
        public Guid UserId { get; set; }
        public SystemUser User { get; set; }
    }

    public class SystemNavigation : BaseEntity
    {
        public Guid ApplicationId { get; set; }
        public string Code { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// The seeders set ParentId to the parent entry's Id and Order to a 1-based position among
        /// siblings; for example, Users is 1 under System.
        /// </summary>
        public Guid? ParentId { get; set; }
        public int Order { get; set; }
    }

    public class NavigationMapRole : MapEntity
    {
        public Guid NavigationId { get; set; }
        public SystemNavigation Navigation { get; set; }
        public Guid RoleId { get; set; }
        public SystemRole Role { get; set; }
    }

    /// <summary>An application that a user manages, set in the context of another application.</summary>
    public class UserManageApp : MapEntity
    {
        public Guid UserId { get; set; }
        /// <summary>
        /// ManagedApplicationId names the application being managed, while the inherited
        /// ApplicationId names the context the link belongs to.
        /// </summary>
        public Guid ManagedApplicationId { get; set; }
        public SystemApplication ManagedApplication { get; set; }
    }
}
