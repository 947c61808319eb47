/*
 * Stores tasks and hands out task numbers from a named counter row in Dt_Sequence.
 */
using DORDEBEX_Core;
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.DB;
using DORDEBEX_ITaskInfoRepository;
using DORDEBEX_Model.Models;
using Microsoft.EntityFrameworkCore;

namespace DORDEBEX_TaskInfoRepository
{
    public class TaskRepository : RepositoryBase<Dt_Task>, ITaskRepository, IDependency
    {
        public TaskRepository(WmsDbContext db) : base(db)
        {
        }

        public int GetTaskNum(string sequenceName)
        {
            // The insert creates the counter at 0 only when the name is missing, so the update
            // below always finds its row. A new name returns 1, then 2, and so on. Single throws
            // if the update returns anything but one value.
            Db.Database.ExecuteSql($"INSERT INTO Dt_Sequence (Name, Value) VALUES ({sequenceName}, 0) ON CONFLICT (Name) DO NOTHING");
            return Db.Database.SqlQuery<int>($"UPDATE Dt_Sequence SET Value = Value + 1 WHERE Name = {sequenceName} RETURNING Value").AsEnumerable().Single();
        }

        /// <summary>
        /// A task added with TaskNum 0 gets the next "SeqTaskNum" number.
        /// </summary>
        public override int AddData(Dt_Task entity)
        {
            if (entity.TaskNum == 0)
            {
                entity.TaskNum = GetTaskNum("SeqTaskNum");
            }
            return base.AddData(entity);
        }
    }
}
