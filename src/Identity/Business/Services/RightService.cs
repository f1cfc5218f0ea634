/*
 * Reads an application's rights straight from the context and maps them to RightModel through the
 * base helper.
 */
namespace GALREVAN.Identity.Business.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using GALREVAN.Identity.DB;
    using GALREVAN.Identity.DB.Entities;

    public interface IRightService
    {
        /// <summary>The application's rights.</summary>
        Task<IEnumerable<RightModel>> GetAllAsync(Guid applicationId, RightQueryModel filter);
    }

    public class RightService : BaseHandler, IRightService
    {
        public RightService(IdentityDataContext db) : base(db)
        {
        }

        public async Task<IEnumerable<RightModel>> GetAllAsync(Guid applicationId, RightQueryModel filter)
            => await ToModelsAsync<SystemRight, RightModel>(_db.Rights.Where(x => x.ApplicationId == applicationId));
    }
}
