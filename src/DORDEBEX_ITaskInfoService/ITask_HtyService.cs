/*
 * Declares access to the task history repository.
 */
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Model.Models;

namespace DORDEBEX_ITaskInfoService
{
    public interface ITask_HtyService
    {
        IRepository<Dt_Task_Hty> Repository { get; }
    }
}
