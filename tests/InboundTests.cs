/*
 * Checks inbound requests: GenerateInboundTask with task types 200 and 204,
 * GenerateInventoryInformation for empty pallets, and the three Queryinventory endpoints. The
 * Queryinventory endpoints register a scanned barcode as stock under a matching inbound order. A
 * request should either create one task and reserve one location, or refuse with its message and
 * leave tasks, stock and locations untouched.
 */
using DORDEBEX_Core.Enums;
using DORDEBEX_Model.Models;
using Xunit;

namespace RenmeVia.Tests
{
    public class InboundTests
    {
        /// <summary>
        /// Station codes in roadways R01 and R02. Task 91 below keeps InStation1 busy, so later
        /// refusals post to InStation2 to reach the check they aim at.
        /// </summary>
        private const string InStation1 = "R01-003-041-001-01";
        private const string InStation2 = "R02-003-027-001-01";

        [Fact]
        public void GenerateInboundTaskForRegisteredStockLocksADeepLocationAndMovesTheStockIntoInbound()
        {
            using var host = new WmsHost();
            host.AddStock("P2", null, StockStatusEmun.等待入库, 1, ("M1", 5));

            // Task type 200 takes registered stock that is waiting for inbound and has at least
            // one detail, as P2 does here.
            var reply = host.Post($"GenerateInboundTask?stationCode={InStation1}&taskType=200&palletCode=P2");

            Assert.True(reply.Status());
            var task = Assert.Single(host.Rows<Dt_Task>());
            Assert.Equal((int)TaskTypeEnum.Inbound, task.TaskType);
            Assert.True(task.TaskNum > 0);
            var location = host.Location(task.TargetAddress);
            Assert.Equal(2, location.Depth);
            Assert.Equal((int)LocationStatusEnum.Lock, location.LocationStatus);
            Assert.Equal((int)StockStatusEmun.入库中, Assert.Single(host.Rows<Dt_StockInfo>()).StockStatus);
            var record = Assert.Single(host.Rows<Dt_LocationStatusChangeRecord>());
            // The record holds the location's status before the lock (0 on freshly loaded site
            // data), Lock afterwards, order number SO-P2 and the new task number.
            Assert.Equal((location.LocationCode, 0, (int)LocationStatusEnum.Lock, "SO-P2", task.TaskNum), (record.LocationCode, record.BeforeStatus, record.AfterStatus, record.OrderNo, record.TaskNum));
        }

        [Fact]
        public void InboundRequestsAreRefusedForATaskedPalletABusyStationAStockNotWaitingOrWithoutDetails()
        {
            using var host = new WmsHost();
            // Task 90 holds P10 at another source with status 100, and task 91 is a 新建 task
            // already at InStation1.
            host.Add(new Dt_Task { TaskNum = 90, PalletCode = "P10", SourceAddress = "R01-002-044-001-01", TaskStatus = 100 },
                new Dt_Task { TaskNum = 91, PalletCode = "OTHER", SourceAddress = InStation1, TaskStatus = (int)InTaskStatusEnum.新建 });
            host.AddStock("P11", null, StockStatusEmun.等待入库, 1, ("M1", 1));
            host.AddStock("P12", null, StockStatusEmun.Storage, 1, ("M1", 1));
            host.AddStock("P13", null, StockStatusEmun.等待入库, 1);

            // Each post trips one check in turn: P10 already has a task, InStation1 is busy, P12
            // is in Storage, P13 has no details, and P12 under type 204 is already in store. The
            // strings must match exactly.
            Assert.Equal("该托盘号已有任务", host.Post($"GenerateInboundTask?stationCode={InStation2}&taskType=200&palletCode=P10").Message());
            Assert.Equal("当前入库站台已有一条新建任务", host.Post($"GenerateInboundTask?stationCode={InStation1}&taskType=200&palletCode=P11").Message());
            Assert.Equal("该组盘状态不可入库", host.Post($"GenerateInboundTask?stationCode={InStation2}&taskType=200&palletCode=P12").Message());
            Assert.Equal("没有库存明细信息", host.Post($"GenerateInboundTask?stationCode={InStation2}&taskType=200&palletCode=P13").Message());
            Assert.Equal("该托盘已存在库内", host.Post($"GenerateInboundTask?stationCode={InStation2}&taskType=204&palletCode=P12").Message());
            // Only the two seeded tasks remain and every location is still Free, so each refusal
            // happens before any location is reserved.
            Assert.Equal(2, host.Rows<Dt_Task>().Count);
            Assert.All(host.Rows<Dt_LocationInfo>(), x => Assert.Equal((int)LocationStatusEnum.Free, x.LocationStatus));
        }

        [Fact]
        public void ADeepLocationIsAssignedOnlyWhileTheLocationInFrontOfItIsFree()
        {
            using var host = new WmsHost();
            // The fronts of the layer-1 pallet locations in rows 1 and 4 hold goods.
            host.SetLocation("R01-002-001-001-01", LocationStatusEnum.InStock);
            host.SetLocation("R01-003-001-001-01", LocationStatusEnum.InStock);

            // Type 204 accepts pallet P1 without stock. The deep location behind an InStock front
            // is passed over, and R01-001-001-002-02 is expected instead.
            host.Post($"GenerateInboundTask?stationCode={InStation1}&taskType=204&palletCode=P1");

            Assert.Equal("R01-001-001-002-02", Assert.Single(host.Rows<Dt_Task>()).TargetAddress);
        }

        [Fact]
        public void GenerateInventoryInformationMakesAnEmptyPalletStockAndAnInboundTaskToAPalletLocation()
        {
            using var host = new WmsHost();

            var reply = host.Post("GenerateInventoryInformation", new { PalletCode = "E1", SourceAddress = "R01-003-041-011-01" });

            Assert.True(reply.Status());
            var stock = Assert.Single(host.Rows<Dt_StockInfo>());
            // The empty pallet stock is registered with MaterialType 2 as waiting for inbound, and
            // its task number comes back in the reply's data.taskNum.
            Assert.Equal((2, (int)StockStatusEmun.等待入库), (stock.MaterialType, stock.StockStatus));
            var task = Assert.Single(host.Rows<Dt_Task>());
            Assert.Equal(reply.GetProperty("data").GetProperty("taskNum").GetInt32(), task.TaskNum);
            Assert.Equal(((int)TaskTypeEnum.Inbound, "E1", "R01-003-041-011-01"), (task.TaskType, task.PalletCode, task.SourceAddress));
            var location = host.Location(task.TargetAddress);
            // A station of type 5 takes empty pallets, so the type-9 target is reserved as PalletLock.
            Assert.Equal((9, (int)LocationStatusEnum.PalletLock, location.Depth), (location.LocationType, location.LocationStatus, task.Depth));
        }

        [Fact]
        public void QueryinventoryRegistersABarcodeOfAnInboundOrder()
        {
            using var host = new WmsHost();
            host.Add(new Dt_InboundOrder { OrderNo = "IO1", UpperOrderNo = "AB", OrderType = 1 });

            // The barcode is read as material code AB, matched to the order's UpperOrderNo, then
            // batch 12345678 up to the hash and serial 7 after it.
            var reply = host.Post("Queryinventory", new { PalletCode = "AB12345678#7" });

            Assert.Equal(1, reply.GetProperty("data").GetInt32());
            var stock = Assert.Single(host.Rows<Dt_StockInfo>());
            // The stock gets status 1 and MaterialType 0, and the reply's data is 1. The detail
            // takes the order's OrderNo IO1 as its material name.
            Assert.Equal(("AB12345678#7", 0, 1), (stock.PalletCode, stock.MaterialType, stock.StockStatus));
            var detail = Assert.Single(host.Rows<Dt_StockInfoDetail>());
            Assert.Equal((stock.Id, "AB", "IO1", "12345678", "7"), (detail.StockId, detail.MaterielCode, detail.MaterielName, detail.BatchNo, detail.SerialNumber));
        }

        [Fact]
        public void Queryinventory2RegistersAFourFieldBarcodeWithItsWeightAndBatchOrder()
        {
            using var host = new WmsHost();
            host.Add(new Dt_InboundOrder { OrderNo = "IO2", UpperOrderNo = "K1", OrderName = "Steel", OrderType = 1 },
                new Dt_InboundOrder { OrderNo = "BATCH-IO", UpperOrderNo = "20240101", OrderType = 1 });

            // Four fields split on asterisks: material K1, batch, serial S9 and weight 12.5.
            var reply = host.Post("Queryinventory2", new { PalletCode = "K1*XX20240101*S9*12.5" });

            Assert.Equal(1, reply.GetProperty("data").GetInt32());
            var stock = Assert.Single(host.Rows<Dt_StockInfo>());
            Assert.Equal((12.5m, 0), (stock.Materialweight, stock.MaterialType));
            var detail = Assert.Single(host.Rows<Dt_StockInfoDetail>());
            // K1 finds order IO2 for name and order number. The batch without its first two
            // characters matches the second order's UpperOrderNo, which gives BATCH-IO as
            // BatchNoName. The weight 12.5 fills both Materialweight and StockQuantity.
            Assert.Equal(("K1", "Steel", "IO2", "XX20240101", "BATCH-IO", "S9", 12.5m), (detail.MaterielCode, detail.MaterielName, detail.OrderNo, detail.BatchNo, detail.BatchNoName, detail.SerialNumber, detail.StockQuantity));
        }

        [Fact]
        public void Queryinventory2RefusesABarcodeWithoutExactlyFourFields()
        {
            using var host = new WmsHost();

            // Three fields and five fields are both refused, each with the fixed message followed
            // by the barcode itself.
            foreach (var code in new[] { "K1*XX20240101*S9", "K1*XX20240101*S9*1*2" })
            {
                var reply = host.Post("Queryinventory2", new { PalletCode = code });
                Assert.Equal("解析的托盘条码长度不足4,条码信息：" + code, reply.Message());
            }
            Assert.Empty(host.Rows<Dt_StockInfo>());
        }

        [Fact]
        public void Queryinventory3RegistersABarcodeUnderItsOrderNumber()
        {
            using var host = new WmsHost();
            host.Add(new Dt_InboundOrder { OrderNo = "IO3", UpperOrderNo = "CD", OrderType = 2 });

            Assert.True(host.Post("Queryinventory3", new { PalletCode = "CD87654321#5" }).Status());

            var detail = Assert.Single(host.Rows<Dt_StockInfoDetail>());
            // The whole barcode is expected as the detail's OrderNo, with the order's OrderNo IO3
            // as material name and batch and serial split at the hash.
            Assert.Equal(("CD", "IO3", "CD87654321#5", "87654321", "5"), (detail.MaterielCode, detail.MaterielName, detail.OrderNo, detail.BatchNo, detail.SerialNumber));
            Assert.Equal(detail.StockId, Assert.Single(host.Rows<Dt_StockInfo>()).Id);
        }
    }
}
