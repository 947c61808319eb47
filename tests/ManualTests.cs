/*
 * Drives the manual routes under api/Task through WmsHost. Each test seeds stock, detail, task and
 * location rows straight into the SQLite file, posts one route, then reads the rows back to check
 * tasks, location statuses and stock statuses. ManualOutbound and ManualOutbound2 post tasks on to
 * the WCS, so they start WmsHost with withWcs. The unreachable case keeps the default address and
 * checks that nothing is written. Cancelinventory is covered for outbound, inbound and stockless
 * pallet-inbound tasks, and IsRelocations for a deep location with a pallet in front of it.
 */
using DORDEBEX_Core.Enums;
using DORDEBEX_Model.Models;
using Xunit;

namespace RenmeVia.Tests
{
    public class ManualTests
    {
        [Fact]
        public void ManualOutboundPostsTheTasksToTheWcsAndLocksGoodsAndEmptyPallets()
        {
            // withWcs gives the program a live ReceiveWMSTask endpoint; without it the same post
            // fails, as the next test shows.
            using var host = new WmsHost(withWcs: true);
            // Material type 1 with one detail makes G1 a goods pallet on an InStock location,
            // while KP5 below has type 2, no detail and a Pallet location.
            host.AddStock("G1", "R01-002-001-002-01", StockStatusEmun.Storage, 1, ("M1", 1));
            host.SetLocation("R01-002-001-002-01", LocationStatusEnum.InStock);
            host.AddStock("KP5", "R01-003-001-002-01", StockStatusEmun.Storage, 2);
            host.SetLocation("R01-003-001-002-01", LocationStatusEnum.Pallet);

            // Both pallet codes go in one DelKeys array, so a single post handles goods and empty
            // pallets together.
            Assert.True(host.Post("ManualOutbound", new { DelKeys = new[] { "G1", "KP5" } }).Status());

            // ToDictionary throws on a repeated key, so this line also fails the test if a pallet
            // got two tasks.
            var tasks = host.Rows<Dt_Task>().ToDictionary(x => x.PalletCode);
            // The goods pallet and the empty pallet are expected at different targets, and each
            // must get its own task number.
            Assert.Equal("R01-002-044-001-01", tasks["G1"].TargetAddress);
            Assert.Equal("R01-002-043-001-01", tasks["KP5"].TargetAddress);
            Assert.NotEqual(tasks["G1"].TaskNum, tasks["KP5"].TaskNum);
            // A goods location goes to Lock, while the empty pallet's location goes to PalletLock.
            Assert.Equal((int)LocationStatusEnum.Lock, host.Location("R01-002-001-002-01").LocationStatus);
            Assert.Equal((int)LocationStatusEnum.PalletLock, host.Location("R01-003-001-002-01").LocationStatus);
            Assert.All(host.Rows<Dt_StockInfo>(), x => Assert.Equal((int)StockStatusEmun.KW_FWCK, x.StockStatus));
            // Only G1 has a detail row, so Single holds, and that detail's status follows its
            // stock row to KW_FWCK.
            Assert.Equal((int)StockStatusEmun.KW_FWCK, Assert.Single(host.Rows<Dt_StockInfoDetail>()).Status);
        }

        [Fact]
        public void ManualOutboundWithTheWcsUnreachableAnswersAnErrorAndChangesNoRow()
        {
            using var host = new WmsHost();
            host.AddStock("G1", "R01-002-001-002-01", StockStatusEmun.Storage, 1, ("M1", 1));
            host.SetLocation("R01-002-001-002-01", LocationStatusEnum.InStock);

            // This host has no WCS server, so the post to the default port-1 address fails.
            var reply = host.Post("ManualOutbound", new { DelKeys = new[] { "G1" } });

            Assert.False(reply.Status());
            // Only the fixed prefix of the message is checked, because the rest carries the error
            // text of the failed post.
            Assert.StartsWith("出库失败，报错信息：", reply.Message());
            // No task row, plus the unchanged stock and location statuses, shows that none of the
            // lock steps was kept after the failure.
            Assert.Empty(host.Rows<Dt_Task>());
            Assert.Equal((int)StockStatusEmun.Storage, Assert.Single(host.Rows<Dt_StockInfo>()).StockStatus);
            Assert.Equal((int)LocationStatusEnum.InStock, host.Location("R01-002-001-002-01").LocationStatus);
        }

        [Fact]
        public void ManualOutbound2SendsTheRawMaterialPalletsOfTheListAndCountsTheOnesFound()
        {
            using var host = new WmsHost(withWcs: true);
            host.AddStock("RM-3", "R02-002-001-002-01", StockStatusEmun.Storage, 0, ("R", 1));
            host.SetLocation("R02-002-001-002-01", LocationStatusEnum.InStock);

            // DelKeys holds a JSON array string of pallet codes followed by the string "2", which
            // matches the PLCTo asserted below. RM-4 has no stock, so the message counts two
            // listed and one sent.
            var reply = host.Post("ManualOutbound2", new { DelKeys = new object[] { "[\"RM-3\",\"RM-4\"]", "2" } });

            Assert.Equal("出库成功，出库总数：2，成功数量：1", reply.Message());
            var task = Assert.Single(host.Rows<Dt_Task>());
            // Material type 0 makes RM-3 a raw-material pallet, and its task gets the shared
            // raw-material target.
            Assert.Equal(("RM-3", "R02-002-027-011-01", 2), (task.PalletCode, task.TargetAddress, task.PLCTo));
            Assert.Equal((int)LocationStatusEnum.Lock, host.Location("R02-002-001-002-01").LocationStatus);
            Assert.Equal((int)StockStatusEmun.KW_FWCK, Assert.Single(host.Rows<Dt_StockInfo>()).StockStatus);
        }

        [Fact]
        public void ManualOutboundDeleteinventoryDeletesTheStockAndFreesItsLocation()
        {
            using var host = new WmsHost();
            host.AddStock("G2", "R01-002-002-002-01", StockStatusEmun.Storage, 1, ("M1", 1));
            host.SetLocation("R01-002-002-002-01", LocationStatusEnum.InStock);
            host.AddStock("KP6", "R01-003-002-002-01", StockStatusEmun.Storage, 2);
            host.SetLocation("R01-003-002-002-01", LocationStatusEnum.Pallet);

            // No WCS server is started, because this route removes stock instead of sending tasks.
            Assert.True(host.Post("ManualOutboundDeleteinventory", new { DelKeys = new[] { "G2", "KP6" } }).Status());

            Assert.Empty(host.Rows<Dt_StockInfo>());
            Assert.Empty(host.Rows<Dt_StockInfoDetail>());
            // Both the goods location and the empty-pallet location end Free, whatever their
            // earlier status.
            Assert.Equal((int)LocationStatusEnum.Free, host.Location("R01-002-002-002-01").LocationStatus);
            Assert.Equal((int)LocationStatusEnum.Free, host.Location("R01-003-002-002-01").LocationStatus);
        }

        [Fact]
        public void CancelinventoryOfAnOutboundPutsTheStockBackAndKeepsTheDeletedTaskInHistory()
        {
            using var host = new WmsHost();
            // The stock is already in KW_FWCK on a Lock location with a matching Outbound task,
            // the state a manual outbound leaves behind.
            host.AddStock("G3", "R01-002-003-002-01", StockStatusEmun.KW_FWCK, 1, ("M1", 1));
            host.SetLocation("R01-002-003-002-01", LocationStatusEnum.Lock);
            host.Add(new Dt_Task { TaskNum = 20, TaskType = (int)TaskTypeEnum.Outbound, PalletCode = "G3", SourceAddress = "R01-002-003-002-01" });

            // The task number goes in the query string, and the post has no body.
            var reply = host.Post("Cancelinventory?taskNum=20");

            Assert.Equal((true, "出库任务取消成功"), (reply.Status(), reply.Message()));
            Assert.Equal((int)LocationStatusEnum.InStock, host.Location("R01-002-003-002-01").LocationStatus);
            Assert.Equal((int)StockStatusEmun.Storage, Assert.Single(host.Rows<Dt_StockInfo>()).StockStatus);
            Assert.Equal((int)StockStatusEmun.Storage, Assert.Single(host.Rows<Dt_StockInfoDetail>()).Status);
            Assert.Empty(host.Rows<Dt_Task>());
            // The task row is deleted before it is moved into history; the history row is still written.
            var hty = Assert.Single(host.Rows<Dt_Task_Hty>());
            // The history row keeps task number 20 and is marked OperateType.Delete.
            Assert.Equal((20, (int)OperateType.Delete), (hty.TaskNum, hty.OperateType));
        }

        [Fact]
        public void CancelinventoryOfAnInboundDeletesItsStockAndFreesItsTargetLocation()
        {
            using var host = new WmsHost();
            // An inbound pallet has no location yet (null) and 入库中 status, while its target
            // location is held in Lock.
            host.AddStock("G4", null, StockStatusEmun.入库中, 1, ("M1", 1));
            host.SetLocation("R01-002-001-001-01", LocationStatusEnum.Lock);
            host.Add(new Dt_Task { TaskNum = 21, TaskType = (int)TaskTypeEnum.Inbound, PalletCode = "G4", SourceAddress = "R01-003-041-001-01", TargetAddress = "R01-002-001-001-01" });

            var reply = host.Post("Cancelinventory?taskNum=21");

            Assert.Equal((true, "入库任务取消成功"), (reply.Status(), reply.Message()));
            Assert.Empty(host.Rows<Dt_StockInfo>());
            Assert.Empty(host.Rows<Dt_StockInfoDetail>());
            Assert.Empty(host.Rows<Dt_Task>());
            // The cancel deletes the stock and its detail rather than restoring them, and it frees
            // the target location, not the source.
            Assert.Equal((int)LocationStatusEnum.Free, host.Location("R01-002-001-001-01").LocationStatus);
        }

        [Fact]
        public void CancelinventoryOfAPalletInboundWithoutStockFreesItsPalletLocation()
        {
            using var host = new WmsHost();
            // The task is built through the service itself, so its target and its lock come from
            // GenerateInboundTask. Per StartTests, taskType 204 gives a PalletInbound task.
            host.Post("GenerateInboundTask?stationCode=R01-003-041-001-01&taskType=204&palletCode=KP9");
            var task = Assert.Single(host.Rows<Dt_Task>());

            var reply = host.Post($"Cancelinventory?taskNum={task.TaskNum}");

            Assert.Equal((true, "入库任务取消成功"), (reply.Status(), reply.Message()));
            Assert.Empty(host.Rows<Dt_Task>());
            Assert.Equal(task.TaskNum, Assert.Single(host.Rows<Dt_Task_Hty>()).TaskNum);
            // With no stock to delete, the cancel only frees the location that GenerateInboundTask
            // locked.
            Assert.Equal((int)LocationStatusEnum.Free, host.Location(task.TargetAddress).LocationStatus);
        }

        [Fact]
        public void IsRelocationsMovesTheFrontPalletOfADeepLocationToAFreePalletLocation()
        {
            using var host = new WmsHost();
            // Only a task row sits at the deep location R01-001-003-001-02; no stock is added for
            // D2.
            host.Add(new Dt_Task { TaskNum = 30, TaskType = (int)TaskTypeEnum.Outbound, PalletCode = "D2", SourceAddress = "R01-001-003-001-02" });
            // G5 is at the front location, with the same column and layer in row 002, and it is
            // the pallet that must move.
            host.AddStock("G5", "R01-002-003-001-01", StockStatusEmun.Storage, 1, ("M1", 1));
            host.SetLocation("R01-002-003-001-01", LocationStatusEnum.InStock);

            // The new relocation task comes back in the reply's data field, which the lines below
            // read.
            var reply = host.Post("IsRelocations?TaskNum=30&SourceAddress=R01-001-003-001-02");

            Assert.True(reply.Status());
            var task = reply.GetProperty("data");
            // The relocation moves G5 from the front location, not D2, and has the task type 移库多.
            Assert.Equal(((int)TaskTypeEnum.移库多, "G5", "R01-002-003-001-01"), (task.GetProperty("taskType").GetInt32(), task.GetProperty("palletCode").GetString(), task.GetProperty("sourceAddress").GetString()));
            var target = host.Location(task.GetProperty("targetAddress").GetString());
            // The target must be a type-9 location, now locked for the relocation.
            Assert.Equal((9, (int)LocationStatusEnum.Lock), (target.LocationType, target.LocationStatus));
            Assert.Equal((int)LocationStatusEnum.Lock, host.Location("R01-002-003-001-01").LocationStatus);
        }
    }
}
