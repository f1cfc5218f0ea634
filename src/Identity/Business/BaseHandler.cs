namespace GALREVAN.Identity.Business
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Threading.Tasks;
    using GALREVAN.Framework.Common;
    using GALREVAN.Framework.Common.Responses;
    using GALREVAN.Identity.DB;
    using GALREVAN.Identity.DB.Entities;
    using Microsoft.EntityFrameworkCore;
    using Newtonsoft.Json;

    public class BaseQueryModel
    {
        public int CurrentPage { get; set; } = 1;
        public int PageSize { get; set; } = 20;
        /// <summary>A property name, with "-" before it for descending order.</summary>
        public string Sort { get; set; }
    }

    /// <summary>Delete, find, page and list, as the handlers of entities with a query model offer them.</summary>
    public interface ICrudHandler<TQuery>
    {
        Task<Response> DeleteAsync(Guid id);
        Task<Response> DeleteRangeAsync(List<Guid> listId);
        Task<Response> FindAsync(Guid id);
        Task<Response> GetPageAsync(TQuery query);
        Task<Response> GetAllAsync(TQuery query);
    }

    public abstract class BaseHandler
    {
        protected readonly IdentityDataContext _db;

        protected BaseHandler(IdentityDataContext db)
        {
            _db = db;
        }

        /// <summary>Saves the changes, or none of them when a row breaks a key (an id that does not exist).</summary>
        protected async Task<Response> SaveAsync(Response response)
        {
            try
            {
                await _db.SaveChangesAsync();
                return response;
            }
            catch (DbUpdateException ex)
            {
                _db.ChangeTracker.Clear();
                return new ResponseError(Code.BadRequest, ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>Pairs the fixed end that owned selects with each id: adds the missing pairs and, to replace, removes the others.</summary>
        protected async Task<Response> MapAsync<TMap>(Expression<Func<TMap, bool>> owned, Func<TMap, Guid> other,
            IEnumerable<Guid> ids, Func<Guid, TMap> create, bool replace = false) where TMap : MapEntity
        {
            var rows = await _db.Set<TMap>().Where(owned).ToListAsync();
            if (replace)
            {
                _db.RemoveRange(rows.Where(x => !ids.Contains(other(x))));
            }

            _db.AddRange(ids.Distinct().Where(id => rows.All(x => other(x) != id)).Select(create));
            return await SaveAsync(new Response());
        }

        protected async Task<Response> UnmapAsync<TMap>(Expression<Func<TMap, bool>> named) where TMap : MapEntity
        {
            _db.RemoveRange(await _db.Set<TMap>().Where(named).ToListAsync());
            return await SaveAsync(new Response());
        }

        protected Task<Response> MapUsersToRoleAsync(Guid roleId, IEnumerable<Guid> listUserId, Guid applicationId, bool replace)
            => MapAsync<UserMapRole>(x => x.RoleId == roleId && x.ApplicationId == applicationId, x => x.UserId, listUserId,
                id => new UserMapRole { RoleId = roleId, UserId = id, ApplicationId = applicationId }, replace);

        protected Task<Response> MapRightsToRoleAsync(Guid roleId, IEnumerable<Guid> listRightId, Guid applicationId, bool replace)
            => MapAsync<RightMapRole>(x => x.RoleId == roleId && x.ApplicationId == applicationId, x => x.RightId, listRightId,
                id => new RightMapRole { RoleId = roleId, RightId = id, ApplicationId = applicationId }, replace);

        protected static async Task<List<TModel>> ToModelsAsync<TEntity, TModel>(IQueryable<TEntity> rows)
            => (await rows.ToListAsync()).AutoMap<List<TEntity>, List<TModel>>();

        protected Task<List<BaseUserModel>> UsersOfRoleAsync(Guid roleId, Guid applicationId)
            => ToModelsAsync<SystemUser, BaseUserModel>(_db.UserMapRoles
                .Where(x => x.RoleId == roleId && x.ApplicationId == applicationId).Select(x => x.User));

        protected Task<List<BaseRightModel>> RightsOfRoleAsync(Guid roleId, Guid applicationId)
            => ToModelsAsync<SystemRight, BaseRightModel>(_db.RightMapRoles
                .Where(x => x.RoleId == roleId && x.ApplicationId == applicationId).Select(x => x.Right));

        protected Task<List<BaseRoleModel>> RolesOfRightAsync(Guid rightId, Guid applicationId)
            => ToModelsAsync<SystemRole, BaseRoleModel>(_db.RightMapRoles
                .Where(x => x.RightId == rightId && x.ApplicationId == applicationId).Select(x => x.Role));

        protected Task<List<BaseUserModel>> UsersOfRightAsync(Guid rightId, Guid applicationId)
            => ToModelsAsync<SystemUser, BaseUserModel>(_db.RightMapUsers
                .Where(x => x.RightId == rightId && x.ApplicationId == applicationId).Select(x => x.User));
    }

    public abstract class BaseHandler<TEntity, TModel, TQuery> : BaseHandler, ICrudHandler<TQuery>
        where TEntity : BaseEntity
        where TQuery : BaseQueryModel
    {
        protected BaseHandler(IdentityDataContext db) : base(db)
        {
        }

        /// <summary>The rows that the query selects.</summary>
        protected virtual Expression<Func<TEntity, bool>> Filter(TQuery query) => x => true;

        protected Task<Response> CreateEntityAsync(object model, Action<TEntity> set)
        {
            var entity = model.AutoMap<object, TEntity>();
            set(entity);
            _db.Add(entity);
            return SaveAsync(new ResponseObject<TModel>(entity.AutoMap<TEntity, TModel>()));
        }

        protected async Task<Response> UpdateEntityAsync(Guid id, object model)
        {
            var entity = await _db.Set<TEntity>().FindAsync(id);
            if (entity == null)
            {
                return NotFound();
            }

            JsonConvert.PopulateObject(JsonConvert.SerializeObject(model), entity);
            return await SaveAsync(new ResponseUpdate(id));
        }

        public async Task<Response> DeleteAsync(Guid id)
        {
            var entity = await _db.Set<TEntity>().FindAsync(id);
            if (entity == null)
            {
                return NotFound();
            }

            _db.Remove(entity);
            return await SaveAsync(new ResponseDelete(id, entity.Name));
        }

        public async Task<Response> DeleteRangeAsync(List<Guid> listId)
        {
            var entities = await _db.Set<TEntity>().Where(x => listId.Contains(x.Id)).ToListAsync();
            _db.RemoveRange(entities);
            return await SaveAsync(new ResponseDeleteMulti(entities.Select(x => new ResponseDelete(x.Id, x.Name)).ToList()));
        }

        public async Task<Response> FindAsync(Guid id)
        {
            var entity = await _db.Set<TEntity>().FindAsync(id);
            return entity == null ? NotFound() : new ResponseObject<TModel>(entity.AutoMap<TEntity, TModel>());
        }

        public async Task<Response> GetPageAsync(TQuery query)
        {
            var rows = Sort(_db.Set<TEntity>().Where(Filter(query)), query.Sort);
            var content = await rows.Skip((query.CurrentPage - 1) * query.PageSize).Take(query.PageSize).ToListAsync();
            return new ResponsePagination<TModel>(new Pagination<TModel>
            {
                Content = content.AutoMap<List<TEntity>, List<TModel>>(),
                TotalRecords = await rows.CountAsync(),
                Page = query.CurrentPage,
                Size = query.PageSize
            });
        }

        public async Task<Response> GetAllAsync(TQuery query)
        {
            var rows = await Sort(_db.Set<TEntity>().Where(Filter(query)), query.Sort).ToListAsync();
            return new ResponseList<TModel>(rows.AutoMap<List<TEntity>, List<TModel>>());
        }

        protected static Response NotFound() => new ResponseError(Code.NotFound, typeof(TEntity).Name + "NotFound");

        private static IQueryable<TEntity> Sort(IQueryable<TEntity> rows, string sort)
        {
            var property = typeof(TEntity).GetProperty(sort?.TrimStart('-') ?? "",
                BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
            if (property == null)
            {
                return rows;
            }

            return sort.StartsWith('-')
                ? rows.OrderByDescending(x => EF.Property<object>(x, property.Name))
                : rows.OrderBy(x => EF.Property<object>(x, property.Name));
        }
    }
}
