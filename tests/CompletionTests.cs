/*
 * Checks what TaskCompleted and RelocationTaskCompleted leave in the database for each task type:
 * stock placed or deleted, location status moved on, and rows copied to the history tables. It
 * also checks the location and quantity change records that are written. Most tests build the
 * starting state by hand. The front and deep location tests create their tasks through
 * GenerateOutboundTask, so the location rules of a real order apply.
 */
using DORDEBEX_Core.Enums;
using DORDEBEX_Model.Models;
using Xunit;

namespace RenmeVia.Tests
{
    public class CompletionTests
    {
        [Fact]
        public void InboundCompletionStoresTheStockOnItsLocationAndMovesTheTaskToHistory()
        {
            using var host = new WmsHost();
            var stock = host.AddStock("P3", null, StockStatusEmun.入库中, 0, ("M1", 4));
            host.SetLocation("R01-002-001-001-01", LocationStatusEnum.Lock);
            // The stock waits unplaced in 入库中 with one detail of 4 M1, while its target location
            // is held as Lock, the state an inbound request leaves.
            host.Add(new Dt_Task { TaskNum = 10, TaskType = (int)TaskTypeEnum.Inbound, PalletCode = "P3", TargetAddress = "R01-002-001-001-01", TaskStatus = (int)InTaskStatusEnum.新建 });

            Assert.True(host.Post("TaskCompleted?taskNum=10").Status());

            var stored = Assert.Single(host.Rows<Dt_StockInfo>());
            Assert.Equal(("R01-002-001-001-01", (int)StockStatusEmun.Storage), (stored.LocationCode, stored.StockStatus));
            Assert.Equal((int)LocationStatusEnum.InStock, host.Location("R01-002-001-001-01").LocationStatus);
            Assert.Empty(host.Rows<Dt_Task>());
            var hty = Assert.Single(host.Rows<Dt_Task_Hty>());
            // The history row keeps task number 10 and records the finished inbound status, with
            // 自动作业 as operate type.
            Assert.Equal((10, (int)InTaskStatusEnum.InFinish, (int)OperateType.自动作业), (hty.TaskNum, hty.TaskStatus, hty.OperateType));
            var record = Assert.Single(host.Rows<Dt_LocationStatusChangeRecord>());
            // Location records take StockChangeType values as change type, here Entry. AfterStatus
            // is InStock because the location is updated before its record is written.
            Assert.Equal(((int)LocationStatusEnum.Lock, (int)LocationStatusEnum.InStock, (int)StockChangeType.Entry), (record.BeforeStatus, record.AfterStatus, record.ChangeType));
            var quantity = Assert.Single(host.Rows<Dt_StockQuantityChangeRecord>());
            Assert.Equal(("P3", "M1", 4m, (int)StockChangeType.Entry), (quantity.PalletCode, quantity.MaterielCode, quantity.StockQuantity, quantity.ChangeType));
            // The detail still points at the same stock Id, so completion updates that stock in
            // place rather than recreating it.
            Assert.Equal(stock.Id, Assert.Single(host.Rows<Dt_StockInfoDetail>()).StockId);
        }

        [Fact]
        public void EmptyPalletsInboundOneAfterTheOtherGetTheirOwnKtpCodes()
        {
            using var host = new WmsHost();
            foreach (var pallet in new[] { "E1", "E2" })
            {
                var reply = host.Post("GenerateInventoryInformation", new { PalletCode = pallet, SourceAddress = "R01-003-041-011-01" });
                Assert.True(host.Post($"TaskCompleted?taskNum={reply.GetProperty("data").GetProperty("taskNum").GetInt32()}").Status());
            }

            var codes = host.Rows<Dt_StockInfo>().Select(x => x.PalletCode).ToList();
            // Completion is expected to replace the scanned codes E1 and E2 with codes starting
            // KTP. A distinct count of 2 shows the second completion did not repeat the first
            // code.
            Assert.All(codes, x => Assert.StartsWith("KTP", x));
            Assert.Equal(2, codes.Distinct().Count());
        }

        [Fact]
        public void ACompletionWithoutItsStockOrLocationAnswersWhichIsMissingAndChangesNothing()
        {
            using var host = new WmsHost();
            host.AddStock("P3", null, StockStatusEmun.入库中, 0, ("M1", 4));
            // Task 10 targets a location code the test expects to be absent, and task 11 names
            // pallet P4, which has no stock.
            host.Add(new Dt_Task { TaskNum = 10, TaskType = (int)TaskTypeEnum.Inbound, PalletCode = "P3", TargetAddress = "R09-002-001-001-01" },
                new Dt_Task { TaskNum = 11, TaskType = (int)TaskTypeEnum.Outbound, PalletCode = "P4", SourceAddress = "R01-002-001-001-01" });

            // Each reply carries the message for the record it lacks, and the strings must match
            // exactly.
            Assert.Equal("未找到货位信息", host.Post("TaskCompleted?taskNum=10").Message());
            Assert.Equal("未找到组盘信息", host.Post("TaskCompleted?taskNum=11").Message());

            // The stock keeps its null location and 入库中 status, and both tasks remain, so a
            // refused completion writes nothing.
            Assert.Equal(((string)null, (int)StockStatusEmun.入库中), host.Rows<Dt_StockInfo>().Select(x => (x.LocationCode, x.StockStatus)).Single());
            Assert.Equal(2, host.Rows<Dt_Task>().Count);
        }

        [Fact]
        public void PalletInboundCompletionMakesTheEmptyPalletStockAndMarksThePalletLocation()
        {
            using var host = new WmsHost();
            // No stock is set up: completion is expected to create the Storage stock for KP1
            // itself and turn the PalletLock location into Pallet.
            host.SetLocation("R01-001-001-001-02", LocationStatusEnum.PalletLock);
            host.Add(new Dt_Task { TaskNum = 11, TaskType = (int)TaskTypeEnum.PalletInbound, PalletCode = "KP1", TargetAddress = "R01-001-001-001-02" });

            Assert.True(host.Post("TaskCompleted?taskNum=11").Status());

            var stock = Assert.Single(host.Rows<Dt_StockInfo>());
            Assert.Equal(("KP1", "R01-001-001-001-02", (int)StockStatusEmun.Storage), (stock.PalletCode, stock.LocationCode, stock.StockStatus));
            Assert.Equal((int)LocationStatusEnum.Pallet, host.Location("R01-001-001-001-02").LocationStatus);
            Assert.Equal(11, Assert.Single(host.Rows<Dt_Task_Hty>()).TaskNum);
            Assert.Empty(host.Rows<Dt_Task>());
        }

        [Fact]
        public void OutboundCompletionFreesTheLocationAndMovesStockDetailsAndTaskToHistory()
        {
            using var host = new WmsHost();
            // There are two details, M1 of 3 and M2 of 2, so exactly two quantity records must
            // follow, one per detail.
            var stock = host.AddStock("P4", "R01-001-002-001-02", StockStatusEmun.KW_FWCK, 1, ("M1", 3), ("M2", 2));
            host.SetLocation("R01-001-002-001-02", LocationStatusEnum.Lock);
            host.Add(new Dt_Task { TaskNum = 12, TaskType = (int)TaskTypeEnum.Outbound, PalletCode = "P4", SourceAddress = "R01-001-002-001-02", Depth = 2 });

            Assert.True(host.Post("TaskCompleted?taskNum=12").Status());

            Assert.Equal((int)LocationStatusEnum.Free, host.Location("R01-001-002-001-02").LocationStatus);
            Assert.Empty(host.Rows<Dt_StockInfo>());
            Assert.Empty(host.Rows<Dt_StockInfoDetail>());
            Assert.Empty(host.Rows<Dt_Task>());
            var stockHty = Assert.Single(host.Rows<Dt_StockInfo_Hty>());
            // The stock history row keeps the live stock's Id as SourceId and is written as
            // OutboundFinish, while the live stock and its details are deleted.
            Assert.Equal((stock.Id, "P4", (int)StockStatusEmun.OutboundFinish), (stockHty.SourceId, stockHty.PalletCode, stockHty.StockStatus));
            Assert.Equal(new[] { "M1", "M2" }, host.Rows<Dt_StockInfoDetail_Hty>().Select(x => x.MaterielCode).OrderBy(x => x));
            Assert.Equal((int)OutTaskStatusEnum.OutFinish, Assert.Single(host.Rows<Dt_Task_Hty>()).TaskStatus);
            // Outbound completions record the location change with the Out change type.
            Assert.Equal((int)StockChangeType.Out, Assert.Single(host.Rows<Dt_LocationStatusChangeRecord>()).ChangeType);
            Assert.Equal(2, host.Rows<Dt_StockQuantityChangeRecord>().Count);
        }

        /// <summary>
        /// Puts the pallets, each with one M1 on its location, out in one order through the route.
        /// </summary>
        private static Dictionary<string, int> OutInOneOrder(WmsHost host, params (string Pallet, string Location)[] pallets)
        {
            // The order detail asks for one M1 per pallet, so each stocked pallet's single unit
            // covers its share exactly. ToDictionary fails on a repeated pallet code.
            var detail = OutboundTests.Detail("M1", pallets.Length);
            host.Add(detail);
            foreach (var (pallet, location) in pallets)
            {
                OutboundTests.StockIn(host, pallet, location, "M1", 1);
            }
            Assert.True(host.Post($"GenerateOutboundTask?orderDetailId={detail.Id}", pallets.Select(x => new { PalletCode = x.Pallet, UseableQuantity = 1 }).ToArray()).Status());
            return host.Rows<Dt_Task>().ToDictionary(x => x.PalletCode, x => x.TaskNum);
        }

        [Fact]
        public void AFrontOutboundCompletionFreesItsLocationWhileTheFrontAcrossTheAisleIsStillTasked()
        {
            using var host = new WmsHost();
            var tasks = OutInOneOrder(host, ("P1", "R01-002-001-001-01"), ("P2", "R01-003-001-001-01"));

            Assert.True(host.Post($"TaskCompleted?taskNum={tasks["P1"]}").Status());

            Assert.Equal((int)LocationStatusEnum.Free, host.Location("R01-002-001-001-01").LocationStatus);
            // P1 and P2 sit in two separate front locations, so completing P1 frees only its own
            // location. P2's location stays locked by its open task.
            Assert.Equal((int)LocationStatusEnum.Lock, host.Location("R01-003-001-001-01").LocationStatus);
        }

        [Fact]
        public void AFrontAndTheDeepPalletBehindItGoingOutInOneOrderLeaveBothLocationsFree()
        {
            using var host = new WmsHost();
            var tasks = OutInOneOrder(host, ("P1", "R01-002-001-001-01"), ("P2", "R01-001-001-001-02"));

            Assert.True(host.Post($"TaskCompleted?taskNum={tasks["P1"]}").Status());
            // The front stays locked while the task behind it still runs through it.
            Assert.Equal((int)LocationStatusEnum.Lock, host.Location("R01-002-001-001-01").LocationStatus);
            // Completing the deep task is expected to release both its own location and the front
            // it passes through, which the lock above kept held.
            Assert.True(host.Post($"TaskCompleted?taskNum={tasks["P2"]}").Status());

            Assert.Equal((int)LocationStatusEnum.Free, host.Location("R01-002-001-001-01").LocationStatus);
            Assert.Equal((int)LocationStatusEnum.Free, host.Location("R01-001-001-001-02").LocationStatus);
            Assert.Empty(host.Rows<Dt_Task>());
        }

        [Fact]
        public void PalletOutboundCompletionDeletesTheStockYetWritesItsHistory()
        {
            using var host = new WmsHost();
            // An empty pallet stock with no details, on a location held as PalletLock.
            host.AddStock("KP2", "R02-001-001-001-02", StockStatusEmun.KW_FWCK, 2);
            host.SetLocation("R02-001-001-001-02", LocationStatusEnum.PalletLock);
            host.Add(new Dt_Task { TaskNum = 13, TaskType = (int)TaskTypeEnum.PalletOutbound, PalletCode = "KP2", SourceAddress = "R02-001-001-001-02", Depth = 2 });

            Assert.True(host.Post("TaskCompleted?taskNum=13").Status());

            // The stock row is deleted, yet a history row with its pallet code is still written,
            // and the location returns to Free.
            Assert.Empty(host.Rows<Dt_StockInfo>());
            Assert.Equal("KP2", Assert.Single(host.Rows<Dt_StockInfo_Hty>()).PalletCode);
            Assert.Equal((int)LocationStatusEnum.Free, host.Location("R02-001-001-001-02").LocationStatus);
            Assert.Equal(13, Assert.Single(host.Rows<Dt_Task_Hty>()).TaskNum);
        }

        [Fact]
        public void RelocationCompletionMovesTheStockAndFreesItsSource()
        {
            using var host = new WmsHost();
            // The stock is in RelocationTask status with both source and target locked. No task
            // row is added, because the completion works from the posted pallet code and
            // addresses.
            host.AddStock("P5", "R01-002-001-001-01", StockStatusEmun.RelocationTask, 1, ("M1", 1));
            host.SetLocation("R01-002-001-001-01", LocationStatusEnum.Lock);
            host.SetLocation("R01-003-001-001-01", LocationStatusEnum.Lock);

            var reply = host.Post("RelocationTaskCompleted", new { PalletCode = "P5", SourceAddress = "R01-002-001-001-01", TargetAddress = "R01-003-001-001-01" });

            Assert.True(reply.Status());
            var stock = Assert.Single(host.Rows<Dt_StockInfo>());
            // After the move, the stock sits on the target as Storage, the source is Free and the
            // target is InStock.
            Assert.Equal(("R01-003-001-001-01", (int)StockStatusEmun.Storage), (stock.LocationCode, stock.StockStatus));
            Assert.Equal((int)LocationStatusEnum.Free, host.Location("R01-002-001-001-01").LocationStatus);
            Assert.Equal((int)LocationStatusEnum.InStock, host.Location("R01-003-001-001-01").LocationStatus);
        }
    }
}
