using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Model.Models;

namespace DORDEBEX_ITaskInfoRepository
{
    public interface ITaskRepository : IRepository<Dt_Task>
    {
        /// <summary>
        /// The next number of the named sequence, kept in the database.
        /// </summary>
        int GetTaskNum(string sequenceName);
    }
}
