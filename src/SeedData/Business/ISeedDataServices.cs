namespace GALREVAN.SeedData.Business
{
    using System;
    using System.Threading.Tasks;
    using GALREVAN.Framework.Common.Responses;

    // Each seeder adds to the application only what it is missing.
    public interface IRightDataSeederService
    {
        Task<Response> SeedData(Guid applicationId);
    }

    public interface IRoleDataSeederService
    {
        Task<Response> SeedData(Guid applicationId);
    }

    public interface INavigationDataSeederService
    {
        Task<Response> SeedData(Guid applicationId);
    }

    public interface ISystemParameterSeederService
    {
        Task<Response> SeedData(Guid applicationId);
    }

    public interface ISeedDataHandler
    {
        /// <summary>The application's admin user, holding the Administrator role.</summary>
        Task<Response> SeedDataUser(Guid? applicationId);
    }
}
