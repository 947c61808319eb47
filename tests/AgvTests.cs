/*
 * Exercises the AGV endpoints against cache points from the site data. Each carry request should
 * add exactly one AGV task and lock the cache point it uses. The AGV feedback should free the
 * source point, stock the target and move the task to history.
 */
using DORDEBEX_Core.Enums;
using DORDEBEX_Model.Models;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace RenmeVia.Tests
{
    public class AgvTests
    {
        private const string OutStation = "R01-002-044-001-01";

        /// <summary>
        /// Single fails the test if the point code is missing or appears twice.
        /// </summary>
        private static Dt_CachePoint Point(WmsHost host, string code) => host.Rows<Dt_CachePoint>().Single(x => x.PointCode == code);

        [Fact]
        public void ShelfOutboundCarryAddsAnAgvTaskFromTheOutStationToAFreeCachePoint()
        {
            using var host = new WmsHost();

            Assert.True(host.Post("ShelfOutboundCarry", new { TaskId = 5, PalletCode = "G6", TargetAddress = OutStation, OrderNo = "SO1" }).Status());

            var task = Assert.Single(host.Rows<Dt_Task>());
            // With every cache point free, the carry is expected to target A1-01, give the pallet
            // code an -AGV suffix and keep the request's TaskId as SourceKey.
            Assert.Equal(((int)TaskTypeEnum.AGV任务, "G6-AGV", OutStation, "A1-01", 5, "SO1"), (task.TaskType, task.PalletCode, task.SourceAddress, task.TargetAddress, task.SourceKey, task.OrderNo));
            Assert.True(task.TaskNum > 0);
            Assert.Equal((int)LocationStatusEnum.Lock, Point(host, "A1-01").PointStatus);
        }

        [Fact]
        public void CallMaterielBringsTheStockedCachePointsPalletToTheLinePoint()
        {
            using var host = new WmsHost();
            using (var db = host.Db())
            {
                // Written straight to the database, with Remark carrying the pallet code G7 that
                // the call task is expected to take. The context is disposed before the request is
                // posted.
                db.Dt_CachePoint.Where(x => x.PointCode == "A1-02").ExecuteUpdate(x => x.SetProperty(p => p.PointStatus, (int)LocationStatusEnum.InStock).SetProperty(p => p.Remark, "G7"));
            }

            Assert.True(host.Post("CallMateriel?endPoint=L01").Status());

            var task = Assert.Single(host.Rows<Dt_Task>());
            Assert.Equal(("G7", "A1-02", "L01"), (task.PalletCode, task.SourceAddress, task.TargetAddress));
            Assert.Equal((int)LocationStatusEnum.Lock, Point(host, "A1-02").PointStatus);
        }

        [Fact]
        public void MaterielCarryCarriesWhatStandsAtTheStartPointToAFreeCachePoint()
        {
            using var host = new WmsHost();

            Assert.True(host.Post($"MaterielCarry?startPoint={OutStation}").Status());

            var task = Assert.Single(host.Rows<Dt_Task>());
            // No pallet code is posted, so the task's pallet code is expected to be the start
            // point followed by -AGV.
            Assert.Equal((OutStation + "-AGV", OutStation, "A1-01"), (task.PalletCode, task.SourceAddress, task.TargetAddress));
            Assert.Equal((int)LocationStatusEnum.Lock, Point(host, "A1-01").PointStatus);
        }

        [Fact]
        public void AgvFeedbackFreesTheSourcePointStocksTheTargetAndMovesTheTaskToHistory()
        {
            using var host = new WmsHost();
            var task = new Dt_Task { TaskNum = 40, TaskType = (int)TaskTypeEnum.AGV任务, SourceAddress = "A1-01", TargetAddress = "A1-02" };
            host.Add(task);

            // TaskId is only known after host.Add saves the task, and the feedback sends it as a
            // string.
            var reply = host.Post("AGVTaskFeedBack", new { Task_id = task.TaskId.ToString() });

            Assert.Equal(200, reply.GetProperty("code").GetInt32());
            Assert.Equal((int)LocationStatusEnum.Free, Point(host, "A1-01").PointStatus);
            Assert.Equal((int)LocationStatusEnum.InStock, Point(host, "A1-02").PointStatus);
            Assert.Empty(host.Rows<Dt_Task>());
            Assert.Equal(task.TaskId, Assert.Single(host.Rows<Dt_Task_Hty>()).SourceId);
        }
    }
}
