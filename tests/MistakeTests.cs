/*
 * Covers failure paths. Each route answers its own error message for an unknown or missing input
 * while still returning a successful HTTP status, and no task row is left behind. The second test
 * shows that task numbers carry on from the database when a new host opens the same file.
 */
using DORDEBEX_Model.Models;
using Xunit;

namespace RenmeVia.Tests
{
    public class MistakeTests
    {
        [Fact]
        public void AnEmptyOrUnknownCodeAnswersItsErrorMessageInEachRouteGroup()
        {
            using var host = new WmsHost();

            Assert.Equal("未找到该任务类型业务", host.Post("GenerateInboundTask?stationCode=R01-003-041-001-01&taskType=999&palletCode=P1").Message());
            Assert.Equal("未找到可分配货位", host.Post("GenerateInboundTask?stationCode=NOWHERE&taskType=204&palletCode=P1").Message());
            Assert.Equal("未找到任务信息", host.Post("TaskCompleted?taskNum=999").Message());
            Assert.Equal("未找到该类型的解析", host.Post("Queryinventory3", new { PalletCode = "ZZ00000000#1" }).Message());
            Assert.Equal("未找到出库单明细信息", host.Post("GenerateOutboundTask?orderDetailId=999", Array.Empty<object>()).Message());
            Assert.Equal("未找到空托盘库存", host.Post("PalletOutboundTask?roadwayNo=2&endStation=R02-003-027-001-01").Message());
            Assert.Equal("该巷道已无空托盘，巷道号:2巷道", host.Post("Empty_outbound", new { SourceAddress = "R02-002-027-011-01" }).Message());
            Assert.Equal("未找到任务号", host.Post("Cancelinventory?taskNum=999").Message());
            Assert.Equal("未找到该任务信息，任务号：999", host.Post("IsRelocations?TaskNum=999&SourceAddress=R01-001-001-001-02").Message());
            // AGVTaskFeedBack reports its error through a code field, 404 here, rather than
            // through status and message.
            Assert.Equal(404, host.Post("AGVTaskFeedBack", new { Task_id = "999" }).GetProperty("code").GetInt32());
            Assert.Empty(host.Rows<Dt_Task>());
        }

        [Fact]
        public void TaskNumbersGoOnAfterARestartOnTheSameDatabase()
        {
            using var first = new WmsHost();
            first.Post("GenerateInboundTask?stationCode=R01-003-041-001-01&taskType=204&palletCode=P1");
            // Both hosts delete this same file when disposed; File.Delete does not throw when the
            // file is already gone.
            using var restarted = new WmsHost(dbFile: first.DbFile);

            restarted.Post("GenerateInboundTask?stationCode=R02-003-027-001-01&taskType=204&palletCode=P2");

            // If numbering had started over after the restart, P2 would have reused 1 and this
            // sequence would fail.
            Assert.Equal(new[] { 1, 2 }, restarted.Rows<Dt_Task>().Select(x => x.TaskNum).OrderBy(x => x));
        }
    }
}
