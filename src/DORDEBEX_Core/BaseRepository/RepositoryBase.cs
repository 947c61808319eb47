/*
 * Implements IRepository over Entity Framework Core for any entity type. Queries run without
 * tracking, so the rows they return are detached. Adds and updates attach the rows and then clear
 * the change tracker, while deletes run as a direct database delete by primary key.
 * DeleteAndMoveIntoHty builds the history rows by reflection from the EF model, saves them and
 * only then deletes the source rows.
 */
using System.Linq.Expressions;
using DORDEBEX_Core.DB;
using DORDEBEX_Core.Enums;
using Microsoft.EntityFrameworkCore;

namespace DORDEBEX_Core.BaseRepository
{
    /// <summary>
    /// Runs each call at once in the request's database context; no tracked state is carried from
    /// one call to the next.
    /// </summary>
    public class RepositoryBase<T> : IRepository<T> where T : class
    {
        protected readonly WmsDbContext Db;

        public RepositoryBase(WmsDbContext db)
        {
            Db = db;
        }

        public T QueryFirst(Expression<Func<T, bool>> where)
        {
            return Db.Set<T>().AsNoTracking().FirstOrDefault(where);
        }

        public List<T> QueryData(Expression<Func<T, bool>> where)
        {
            return Db.Set<T>().AsNoTracking().Where(where).ToList();
        }

        public virtual int AddData(T entity)
        {
            Db.Set<T>().Add(entity);
            return Save();
        }

        public int AddData(List<T> entities)
        {
            Db.Set<T>().AddRange(entities);
            return Save();
        }

        public int UpdateData(T entity)
        {
            // Update marks every column as modified, so a row must be passed back whole: a
            // property left at its default overwrites the stored value.
            Db.Set<T>().Update(entity);
            return Save();
        }

        public int UpdateData(List<T> entities)
        {
            Db.Set<T>().UpdateRange(entities);
            return Save();
        }

        public int DeleteData(T entity)
        {
            return DeleteData(new List<T> { entity });
        }

        /// <summary>
        /// Deletes by key; a row that is already gone is no error.
        /// </summary>
        public int DeleteData(List<T> entities)
        {
            var key = KeyName();
            // Assumes an int primary key, and the cast throws for any other key type. Only the
            // first key column is used, and an empty list deletes nothing and returns 0.
            var ids = entities.Select(x => (int)typeof(T).GetProperty(key).GetValue(x)).ToList();
            // ExecuteDelete runs in the database right away, outside SaveChanges and the change
            // tracker.
            return Db.Set<T>().Where(x => ids.Contains(EF.Property<int>(x, key))).ExecuteDelete();
        }

        public int DeleteAndMoveIntoHty(T entity, OperateType operateType)
        {
            return DeleteAndMoveIntoHty(new List<T> { entity }, operateType);
        }

        /// <summary>
        /// Writes each row into its T_Hty table with the operate type and time, then deletes it.
        /// </summary>
        public int DeleteAndMoveIntoHty(List<T> entities, OperateType operateType)
        {
            var key = KeyName();
            // The history type is found by name, T's name plus _Hty, among the context's entity
            // types; Single throws when there is no match, so every T used here needs a registered
            // history set.
            var htyType = Db.Model.GetEntityTypes().Single(x => x.ClrType.Name == typeof(T).Name + "_Hty").ClrType;
            foreach (var entity in entities)
            {
                var hty = Activator.CreateInstance(htyType);
                // Columns are copied by name, skipping the key so that the history row gets its
                // own Id, and any column the history type lacks is skipped. For a Dt_StockInfo
                // with Id 7, the Dt_StockInfo_Hty row gets a new Id and SourceId 7.
                foreach (var property in Db.Model.FindEntityType(typeof(T)).GetProperties().Where(x => x.Name != key))
                {
                    htyType.GetProperty(property.Name)?.SetValue(hty, property.PropertyInfo.GetValue(entity));
                }
                htyType.GetProperty("SourceId").SetValue(hty, typeof(T).GetProperty(key).GetValue(entity));
                htyType.GetProperty("OperateType").SetValue(hty, (int)operateType);
                htyType.GetProperty("InsertTime").SetValue(hty, DateTime.Now);
                Db.Add(hty);
            }
            // History rows are saved before the delete runs, and the count returned is the number
            // of source rows deleted, not the number of history rows written.
            Save();
            return DeleteData(entities);
        }

        private string KeyName()
        {
            return Db.Model.FindEntityType(typeof(T)).FindPrimaryKey().Properties[0].Name;
        }

        private int Save()
        {
            try
            {
                return Db.SaveChanges();
            }
            finally
            {
                // Cleared even when saving throws, so no entity stays attached and a later Update
                // of the same key does not clash with an older tracked copy.
                Db.ChangeTracker.Clear();
            }
        }
    }
}
