/*
 * Gives every entity service the repository it wraps, as BaseDal, and passes add and update calls
 * straight to it, returning the repository's count.
 */
using DORDEBEX_Core.BaseRepository;

namespace DORDEBEX_Core.BaseServices
{
    public class ServiceBase<T, TRepository> where T : class where TRepository : IRepository<T>
    {
        protected TRepository BaseDal { get; }

        public ServiceBase(TRepository BaseDal)
        {
            this.BaseDal = BaseDal;
        }

        public int AddData(T entity)
        {
            return BaseDal.AddData(entity);
        }

        public int UpdateData(T entity)
        {
            return BaseDal.UpdateData(entity);
        }

        public int UpdateData(List<T> entities)
        {
            return BaseDal.UpdateData(entities);
        }
    }
}
