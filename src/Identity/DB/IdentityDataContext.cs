namespace GALREVAN.Identity.DB
{
    using Microsoft.EntityFrameworkCore;

    public class IdentityDataContext : DbContext
    {
        public IdentityDataContext(DbContextOptions<IdentityDataContext> options) : base(options)
        {
        }

        public DbSet<SystemParameter> SystemParameters { get; set; }
    }
}
