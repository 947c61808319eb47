/*
 * Tests order-based and pallet outbounds. The helpers add an outbound order detail and stored
 * goods pallets. The tests then post GenerateOutboundTask or GenerateOutboundTasks and check the
 * task rows, the Dt_OutStockLockInfo rows, location and stock statuses, and each detail's
 * LockQuantity. A deep location with a pallet in front gets a relocation task for that front
 * pallet first, and a batch that fails at any detail keeps no row of it. PalletOutboundTask,
 * Empty_outbound and Rawmaterialout cover outbounds chosen by roadway, station and pallet-code
 * prefix, and none of these tests starts a WCS server.
 */
using DORDEBEX_Core.Enums;
using DORDEBEX_Model.Models;
using Xunit;

namespace RenmeVia.Tests
{
    public class OutboundTests
    {
        /// <summary>
        /// Every detail has OrderId 1 unless a test changes it, and the status defaults to Wait, so
        /// the detail still needs assigning.
        /// </summary>
        internal static Dt_OutboundOrderDetail Detail(string materiel, decimal quantity, OrderDetailStatusEnum status = OrderDetailStatusEnum.Wait)
        {
            return new Dt_OutboundOrderDetail { OrderId = 1, MaterielCode = materiel, OrderQuantity = quantity, OrderDetailStatus = (int)status };
        }

        /// <summary>
        /// Material type 1 and an InStock location make the pallet a stored goods pallet that an
        /// outbound can pick.
        /// </summary>
        internal static void StockIn(WmsHost host, string pallet, string location, string materiel, decimal quantity)
        {
            host.AddStock(pallet, location, StockStatusEmun.Storage, 1, (materiel, quantity));
            host.SetLocation(location, LocationStatusEnum.InStock);
        }

        [Fact]
        public void GenerateOutboundTaskTakesTheSelectedPalletsAndLocksThemForTheOrderDetail()
        {
            using var host = new WmsHost();
            // Ten are needed: P6 gives all 6 and P7 gives 4 of its 6, so the selections below add
            // up to exactly 10.
            var detail = Detail("M1", 10);
            host.Add(detail);
            StockIn(host, "P6", "R01-002-002-001-01", "M1", 6);
            StockIn(host, "P7", "R01-003-002-001-01", "M1", 6);

            // The body lists the chosen pallets with their quantities, and detail.Id was filled in
            // when Add saved the row.
            var reply = host.Post($"GenerateOutboundTask?orderDetailId={detail.Id}", new[] { new { PalletCode = "P6", UseableQuantity = 6 }, new { PalletCode = "P7", UseableQuantity = 4 } });

            Assert.True(reply.Status());
            var tasks = host.Rows<Dt_Task>();
            Assert.Equal(new[] { "P6", "P7" }, tasks.Select(x => x.PalletCode).OrderBy(x => x));
            Assert.All(tasks, x => Assert.Equal(((int)TaskTypeEnum.Outbound, "R01-002-044-001-01"), (x.TaskType, x.TargetAddress)));
            Assert.All(tasks, x => Assert.Equal((int)LocationStatusEnum.Lock, host.Location(x.SourceAddress).LocationStatus));
            Assert.All(host.Rows<Dt_StockInfo>(), x => Assert.Equal((int)StockStatusEmun.KW_FWCK, x.StockStatus));
            var locks = host.Rows<Dt_OutStockLockInfo>().OrderBy(x => x.PalletCode).ToList();
            // The lock rows carry each pallet's selected quantity, 6 and 4, not its stock quantity
            // of 6.
            Assert.Equal(new[] { 6m, 4m }, locks.Select(x => x.AssignQuantity));
            // Each lock row is numbered with the task of its own pallet.
            Assert.All(locks, x => Assert.Equal(tasks.Single(t => t.PalletCode == x.PalletCode).TaskNum, x.TaskNum));
            var saved = Assert.Single(host.Rows<Dt_OutboundOrderDetail>());
            // LockQuantity 10 equals OrderQuantity, so the detail reaches AssignOver.
            Assert.Equal(((int)OrderDetailStatusEnum.AssignOver, 10m), (saved.OrderDetailStatus, saved.LockQuantity));
        }

        [Fact]
        public void GenerateOutboundTasksAssignsTheOldestStockOfEachDetailWithDistinctTaskNumbers()
        {
            using var host = new WmsHost();
            var first = Detail("M1", 3);
            var second = Detail("M2", 2);
            host.Add(first, second);
            StockIn(host, "P8", "R02-002-001-001-01", "M1", 5);
            StockIn(host, "P9", "R02-003-001-001-01", "M2", 5);

            // The body holds only detail ids with no pallet selection, so the service picks the
            // stock for each detail itself.
            Assert.True(host.Post("GenerateOutboundTasks", new[] { first.Id, second.Id }).Status());

            var tasks = host.Rows<Dt_Task>();
            Assert.Equal(new[] { "P8", "P9" }, tasks.Select(x => x.PalletCode).OrderBy(x => x));
            Assert.Equal(2, tasks.Select(x => x.TaskNum).Distinct().Count());
            // Each detail locks exactly its order quantity, 3 and 2, although each pallet holds 5.
            Assert.Equal(new[] { 3m, 2m }, host.Rows<Dt_OutboundOrderDetail>().OrderBy(x => x.Id).Select(x => x.LockQuantity));
        }

        [Fact]
        public void EachGoodsPalletInFrontOfADeepRow4LocationOfABatchIsRelocatedBeforeTheOutbound()
        {
            using var host = new WmsHost();
            var detail = Detail("M1", 2);
            host.Add(detail);
            // D1 and D2 are the row-4 locations the order needs; each is blocked by a row-3 pallet
            // added below.
            StockIn(host, "D1", "R01-004-002-001-02", "M1", 1);
            StockIn(host, "D2", "R01-004-003-001-02", "M1", 1);
            // Row 3 stands in front of row 4.
            StockIn(host, "F1", "R01-003-002-001-01", "M9", 1);
            StockIn(host, "F2", "R01-003-003-001-01", "M9", 1);

            // An empty selection lets the service pick both M1 pallets on its own.
            Assert.True(host.Post($"GenerateOutboundTask?orderDetailId={detail.Id}", Array.Empty<object>()).Status());

            var tasks = host.Rows<Dt_Task>();
            var relocations = tasks.Where(x => x.TaskType == (int)TaskTypeEnum.Relocation).OrderBy(x => x.PalletCode).ToList();
            // F1 and F2 hold M9, which no order asks for, yet each gets a relocation task from its
            // front location.
            Assert.Equal(new[] { ("F1", "R01-003-002-001-01"), ("F2", "R01-003-003-001-01") }, relocations.Select(x => (x.PalletCode, x.SourceAddress)));
            Assert.All(relocations, x => Assert.Equal((int)LocationStatusEnum.Lock, host.Location(x.TargetAddress).LocationStatus));
            Assert.Equal(new[] { "R01-004-002-001-02", "R01-004-003-001-02" }, tasks.Where(x => x.TaskType == (int)TaskTypeEnum.Outbound).Select(x => x.SourceAddress).OrderBy(x => x));
            Assert.Equal((int)LocationStatusEnum.Lock, host.Location("R01-003-002-001-01").LocationStatus);
            // The relocated stock goes to RelocationTask, not to the KW_FWCK that outbound stock
            // gets.
            Assert.Equal((int)StockStatusEmun.RelocationTask, host.Rows<Dt_StockInfo>().Single(x => x.PalletCode == "F1").StockStatus);
            var locks = host.Rows<Dt_OutStockLockInfo>();
            // Only the two outbound pallets get lock rows, and each lock row's task belongs to its
            // own pallet, not to a relocation.
            Assert.Equal(2, locks.Count);
            Assert.All(locks, x => Assert.Equal(x.PalletCode, tasks.Single(t => t.TaskNum == x.TaskNum).PalletCode));
            // The relocation locks are recorded under the relocation task's number.
            var records = host.Rows<Dt_LocationStatusChangeRecord>();
            // Each relocation has exactly two change records, for its source and its target, both
            // under its own task number.
            Assert.All(relocations, x => Assert.Equal(new[] { x.TaskNum, x.TaskNum }, records.Where(r => r.LocationCode == x.SourceAddress || r.LocationCode == x.TargetAddress).Select(r => r.TaskNum)));

            // Completing F1's relocation (first after ordering) moves its stock to the target,
            // frees the front location and moves only that task into history.
            Assert.True(host.Post($"TaskCompleted?taskNum={relocations[0].TaskNum}").Status());

            Assert.Equal(relocations[0].TargetAddress, host.Rows<Dt_StockInfo>().Single(x => x.PalletCode == "F1").LocationCode);
            Assert.Equal((int)LocationStatusEnum.Free, host.Location("R01-003-002-001-01").LocationStatus);
            Assert.Equal(relocations[0].TaskNum, Assert.Single(host.Rows<Dt_Task_Hty>()).TaskNum);
        }

        [Fact]
        public void ASelectionAboveTheUnlockedQuantityIsRefused()
        {
            using var host = new WmsHost();
            var detail = Detail("M1", 5);
            // Three of the five are already locked, so only 2 remain, and a selection of 3 is
            // refused.
            detail.LockQuantity = 3;
            host.Add(detail);
            StockIn(host, "P6", "R01-002-002-001-01", "M1", 6);

            var reply = host.Post($"GenerateOutboundTask?orderDetailId={detail.Id}", new[] { new { PalletCode = "P6", UseableQuantity = 3 } });

            Assert.Equal("选择数量超出单据数量", reply.Message());
            Assert.Empty(host.Rows<Dt_Task>());
            // The refusal leaves the existing LockQuantity of 3 untouched.
            Assert.Equal(3m, Assert.Single(host.Rows<Dt_OutboundOrderDetail>()).LockQuantity);
        }

        [Fact]
        public void ABatchWithALocationThatCannotBeReachedRollsBackEveryTaskOfIt()
        {
            using var host = new WmsHost();
            var first = Detail("M1", 1);
            var second = Detail("M2", 1);
            host.Add(first, second);
            StockIn(host, "P8", "R02-002-001-001-01", "M1", 1);
            // P9 sits at a deep row-1 location whose front is locked below, while P8 on its own
            // could go out.
            StockIn(host, "P9", "R02-001-002-001-02", "M2", 1);
            // The front of P9's deep location is locked and no task takes from it.
            host.SetLocation("R02-002-002-001-01", LocationStatusEnum.Lock);

            var reply = host.Post("GenerateOutboundTasks", new[] { first.Id, second.Id });

            // The whole batch is refused: P8's location stays InStock and both details stay Wait.
            Assert.Equal("货位被锁定不可出库", reply.Message());
            Assert.Empty(host.Rows<Dt_Task>());
            Assert.Empty(host.Rows<Dt_OutStockLockInfo>());
            Assert.Equal((int)LocationStatusEnum.InStock, host.Location("R02-002-001-001-01").LocationStatus);
            Assert.All(host.Rows<Dt_OutboundOrderDetail>(), x => Assert.Equal((int)OrderDetailStatusEnum.Wait, x.OrderDetailStatus));
        }

        [Fact]
        public void ABatchWhoseStockLockFailsKeepsNoTaskOfIt()
        {
            using var host = new WmsHost();
            var first = Detail("M1", 1);
            var second = Detail("M1", 1);
            host.Add(first, second);
            // Both details get the one M1 pallet, and locking it twice fails.
            StockIn(host, "P8", "R02-002-001-001-01", "M1", 1);

            // Only the failed status is checked here, not the message.
            Assert.False(host.Post("GenerateOutboundTasks", new[] { first.Id, second.Id }).Status());

            Assert.Empty(host.Rows<Dt_Task>());
            // P8's location is back to InStock, so the first detail's lock did not survive the
            // failed second one.
            Assert.Equal((int)LocationStatusEnum.InStock, host.Location("R02-002-001-001-01").LocationStatus);
        }

        [Fact]
        public void AnAssignedDetailRebuildsItsTasksFromItsOwnLockRecords()
        {
            using var host = new WmsHost();
            // An AssignOver detail already has lock rows, so its tasks are rebuilt from those rows
            // instead of from a new stock pick.
            var detail = Detail("M1", 1, OrderDetailStatusEnum.AssignOver);
            // OrderId is set to 99, the same number as the L2 lock's OrderDetailId, so only
            // matching on OrderDetailId yields L1 alone.
            detail.OrderId = 99;
            host.Add(detail);
            StockIn(host, "L1", "R02-002-003-002-01", "M1", 1);
            StockIn(host, "L2", "R02-003-003-002-01", "M1", 1);
            host.Add(new Dt_OutStockLockInfo { OrderDetailId = detail.Id, PalletCode = "L1" }, new Dt_OutStockLockInfo { OrderDetailId = 99, PalletCode = "L2" });

            Assert.True(host.Post($"GenerateOutboundTask?orderDetailId={detail.Id}", Array.Empty<object>()).Status());

            Assert.Equal("L1", Assert.Single(host.Rows<Dt_Task>()).PalletCode);
        }

        [Fact]
        public void PalletOutboundTaskTakesTheEmptyPalletOfTheRoadwayToItsInStation()
        {
            using var host = new WmsHost();
            // KP3 is an empty pallet (type 2, no detail) on a Pallet location, picked by
            // roadwayNo=1.
            host.AddStock("KP3", "R01-001-001-002-02", StockStatusEmun.Storage, 2);
            host.SetLocation("R01-001-001-002-02", LocationStatusEnum.Pallet);

            Assert.True(host.Post("PalletOutboundTask?roadwayNo=1&endStation=R01-003-041-001-01").Status());

            var task = Assert.Single(host.Rows<Dt_Task>());
            Assert.Equal(((int)TaskTypeEnum.PalletOutbound, "KP3", "R01-003-041-001-01"), (task.TaskType, task.PalletCode, task.TargetAddress));
            // This route locks the location as Lock, while Empty_outbound below leaves PalletLock.
            Assert.Equal((int)LocationStatusEnum.Lock, host.Location("R01-001-001-002-02").LocationStatus);
            Assert.Equal((int)StockStatusEmun.KW_FWCK, Assert.Single(host.Rows<Dt_StockInfo>()).StockStatus);
            var record = Assert.Single(host.Rows<Dt_LocationStatusChangeRecord>());
            // One change record, from Pallet to Lock, under the new task's number.
            Assert.Equal(((int)LocationStatusEnum.Pallet, (int)LocationStatusEnum.Lock, task.TaskNum), (record.BeforeStatus, record.AfterStatus, record.TaskNum));
        }

        [Fact]
        public void EmptyOutboundSendsAStoredEmptyPalletToTheStation()
        {
            using var host = new WmsHost();
            host.AddStock("KP4", "R01-002-003-001-01", StockStatusEmun.Storage, 2);
            host.SetLocation("R01-002-003-001-01", LocationStatusEnum.Pallet);

            // Only the station is posted, and the service finds KP4 itself.
            Assert.True(host.Post("Empty_outbound", new { SourceAddress = "R01-002-041-001-01" }).Status());

            var task = Assert.Single(host.Rows<Dt_Task>());
            Assert.Equal(((int)TaskTypeEnum.PalletOutbound, "KP4", "R01-002-041-001-01"), (task.TaskType, task.PalletCode, task.TargetAddress));
            Assert.Equal((int)LocationStatusEnum.PalletLock, host.Location("R01-002-003-001-01").LocationStatus);
            Assert.Equal((int)StockStatusEmun.KW_FWCK, Assert.Single(host.Rows<Dt_StockInfo>()).StockStatus);
        }

        [Fact]
        public void RawmaterialoutTakesMatchingRawMaterialPalletsUpToTheCount()
        {
            using var host = new WmsHost();
            foreach (var (pallet, location) in new[] { ("RM-1", "R02-002-002-001-01"), ("RM-2", "R02-002-003-001-01"), ("XX-3", "R02-003-002-001-01") })
            {
                // Material type 0 with one R detail makes each a raw-material pallet.
                host.AddStock(pallet, location, StockStatusEmun.Storage, 0, ("R", 1));
                host.SetLocation(location, LocationStatusEnum.InStock);
            }

            // The code RM matches RM-1 and RM-2 but not XX-3, and outCount 2 caps the number of
            // tasks.
            Assert.True(host.Post("Rawmaterialout", new { PalletCode = "RM", TargetAddress = "R01-002-041-011-01", outCount = 2 }).Status());

            var tasks = host.Rows<Dt_Task>();
            Assert.Equal(new[] { "RM-1", "RM-2" }, tasks.Select(x => x.PalletCode).OrderBy(x => x));
            // Both tasks target R02-002-027-011-01 with PLCTo 1, although the posted TargetAddress
            // differs.
            Assert.All(tasks, x => Assert.Equal(("R02-002-027-011-01", 1), (x.TargetAddress, x.PLCTo)));
            Assert.All(tasks, x => Assert.Equal((int)LocationStatusEnum.Lock, host.Location(x.SourceAddress).LocationStatus));
            // XX-3 does not match the code, so its stock keeps Storage.
            Assert.Equal((int)StockStatusEmun.Storage, host.Rows<Dt_StockInfo>().Single(x => x.PalletCode == "XX-3").StockStatus);
        }
    }
}
