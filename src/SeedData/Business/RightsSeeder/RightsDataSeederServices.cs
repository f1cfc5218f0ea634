/*
 * Seeds the standard rights of each module group. The base class builds four codes from its group,
 * stores the ones the application lacks and saves. Each subclass only passes its group code to the
 * base constructor.
 */
namespace GALREVAN.SeedData.Business.RightsSeeder
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using GALREVAN.Framework.Common.Responses;
    using GALREVAN.Identity.Business;
    using GALREVAN.Identity.DB;
    using GALREVAN.Identity.DB.Entities;
    using Microsoft.EntityFrameworkCore;

    /// <summary>Seeds the rights of one module's group: viewing, creating, updating and deleting its records.</summary>
    public abstract class RightsSeederBase : BaseHandler, IRightDataSeederService
    {
        /// <summary>
        /// The group code shared by all four rights and used as their prefix.
        /// </summary>
        private readonly string _groupCode;

        protected RightsSeederBase(IdentityDataContext db, string groupCode) : base(db)
        {
            _groupCode = groupCode;
        }

        public async Task<Response> SeedData(Guid applicationId)
        {
            // Codes take the form Group.Action; for example, group PIM gives PIM.View, PIM.Create,
            // PIM.Update and PIM.Delete.
            var codes = new[] { "View", "Create", "Update", "Delete" }.Select(x => $"{_groupCode}.{x}").ToList();
            // Contains on the local list becomes an SQL IN over the four codes, so only this
            // group's rights are read.
            var existing = await _db.Rights.Where(x => x.ApplicationId == applicationId && codes.Contains(x.Code)).Select(x => x.Code).ToListAsync();
            // Except drops codes already stored, so a rerun adds nothing; Name and Code both take
            // the full code.
            _db.AddRange(codes.Except(existing).Select(code =>
                new SystemRight { ApplicationId = applicationId, Code = code, Name = code, GroupCode = _groupCode }));
            return await SaveAsync(new Response());
        }
    }

    public class UserManagementRightsDataSeederService : RightsSeederBase
    {
        public UserManagementRightsDataSeederService(IdentityDataContext db) : base(db, "UserManagement") { }
    }

    public class RoleManagementRightsDataSeederService : RightsSeederBase
    {
        public RoleManagementRightsDataSeederService(IdentityDataContext db) : base(db, "RoleManagement") { }
    }

    public class ResPartnerRightsDataSeederService : RightsSeederBase
    {
        public ResPartnerRightsDataSeederService(IdentityDataContext db) : base(db, "ResPartner") { }
    }

    public class AccoutingRightsDataSeederService : RightsSeederBase
    {
        public AccoutingRightsDataSeederService(IdentityDataContext db) : base(db, "Accouting") { }
    }

    public class CRMResRightsDataSeederService : RightsSeederBase
    {
        public CRMResRightsDataSeederService(IdentityDataContext db) : base(db, "CRMRes") { }
    }

    public class PIMRightsDataSeederService : RightsSeederBase
    {
        public PIMRightsDataSeederService(IdentityDataContext db) : base(db, "PIM") { }
    }
}
