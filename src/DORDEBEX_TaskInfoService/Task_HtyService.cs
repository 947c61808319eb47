/*
 * Service for task history rows. Its Repository property exposes the underlying repository so
 * callers can reach methods the service base does not wrap.
 */
using DORDEBEX_Core;
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_ITaskInfoService;
using DORDEBEX_Model.Models;

namespace DORDEBEX_TaskInfoService
{
    public class Task_HtyService : ServiceBase<Dt_Task_Hty, IRepository<Dt_Task_Hty>>, ITask_HtyService, IDependency
    {
        public Task_HtyService(IRepository<Dt_Task_Hty> BaseDal) : base(BaseDal)
        {
        }

        public IRepository<Dt_Task_Hty> Repository => BaseDal;
    }
}
