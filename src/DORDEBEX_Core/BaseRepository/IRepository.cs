/*
 * Declares the data access every repository offers: predicate queries for one row or a list, add,
 * update and delete of one row or many with an int result, and a delete that first copies the rows
 * into history with an operate type.
 */
using System.Linq.Expressions;
using DORDEBEX_Core.Enums;

namespace DORDEBEX_Core.BaseRepository
{
    public interface IRepository<T> where T : class
    {
        T QueryFirst(Expression<Func<T, bool>> where);

        List<T> QueryData(Expression<Func<T, bool>> where);

        int AddData(T entity);

        int AddData(List<T> entities);

        int UpdateData(T entity);

        int UpdateData(List<T> entities);

        int DeleteData(T entity);

        int DeleteData(List<T> entities);

        int DeleteAndMoveIntoHty(T entity, OperateType operateType);

        int DeleteAndMoveIntoHty(List<T> entities, OperateType operateType);
    }
}
