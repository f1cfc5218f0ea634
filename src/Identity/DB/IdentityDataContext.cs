/*
 * EF Core context for the identity store, exposing one set per entity; the connection comes from
 * the options passed in.
 */
namespace GALREVAN.Identity.DB
{
    using GALREVAN.Identity.DB.Entities;
    using Microsoft.EntityFrameworkCore;

    public class IdentityDataContext : DbContext
    {
        public IdentityDataContext(DbContextOptions<IdentityDataContext> options) : base(options)
        {
        }

        public DbSet<SystemApplication> Applications { get; set; }
        public DbSet<SystemParameter> SystemParameters { get; set; }
        public DbSet<SystemUser> Users { get; set; }
        public DbSet<SystemRole> Roles { get; set; }
        public DbSet<SystemRight> Rights { get; set; }
        /// <summary>
        /// The map sets hold the link rows, which handlers and seeders query by application and by
        /// either end.
        /// </summary>
        public DbSet<UserMapRole> UserMapRoles { get; set; }
        public DbSet<RightMapRole> RightMapRoles { get; set; }
        public DbSet<RightMapUser> RightMapUsers { get; set; }
        public DbSet<SystemNavigation> Navigations { get; set; }
        public DbSet<NavigationMapRole> NavigationMapRoles { get; set; }
        public DbSet<UserManageApp> UserManageApps { get; set; }
    }
}
