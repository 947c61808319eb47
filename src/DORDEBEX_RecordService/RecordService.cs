/*
 * Writes audit rows for warehouse changes. There is one row for each location status change and
 * one row for each stock detail when quantities change. RecordService only bundles the two record
 * services, so callers can take both through one injected dependency. Each record service writes
 * through its own repository's AddData.
 */
using DORDEBEX_Core;
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_Core.Enums;
using DORDEBEX_IRecordService;
using DORDEBEX_Model.Models;

namespace DORDEBEX_RecordService
{
    public class RecordService : IRecordService, IDependency
    {
        public RecordService(ILocationStatusChangeRecordSetvice locationStatusChangeRecordSetvice, IStockQuantityChangeRecordService stockQuantityChangeRecordService)
        {
            LocationStatusChangeRecordSetvice = locationStatusChangeRecordSetvice;
            StockQuantityChangeRecordService = stockQuantityChangeRecordService;
        }

        public ILocationStatusChangeRecordSetvice LocationStatusChangeRecordSetvice { get; }
        public IStockQuantityChangeRecordService StockQuantityChangeRecordService { get; }
    }

    public class LocationStatusChangeRecordSetvice : ServiceBase<Dt_LocationStatusChangeRecord, IRepository<Dt_LocationStatusChangeRecord>>, ILocationStatusChangeRecordSetvice, IDependency
    {
        public LocationStatusChangeRecordSetvice(IRepository<Dt_LocationStatusChangeRecord> BaseDal) : base(BaseDal)
        {
        }

        /// <summary>
        /// AfterStatus is read from location.LocationStatus, so the caller must set the new status
        /// on the location before this call and pass the old one as beforeStatus. In the inbound
        /// completion test, a location goes from Lock to InStock, and the row records exactly that
        /// pair.
        /// </summary>
        public void AddLocationStatusChangeRecord(Dt_LocationInfo location, int beforeStatus, int changeType, string orderNo, int taskNum)
        {
            BaseDal.AddData(new Dt_LocationStatusChangeRecord
            {
                LocationId = location.Id,
                LocationCode = location.LocationCode,
                BeforeStatus = beforeStatus,
                AfterStatus = location.LocationStatus,
                ChangeType = changeType,
                OrderNo = orderNo,
                TaskNum = taskNum,
            });
        }
    }

    public class StockQuantityChangeRecordService : ServiceBase<Dt_StockQuantityChangeRecord, IRepository<Dt_StockQuantityChangeRecord>>, IStockQuantityChangeRecordService, IDependency
    {
        public StockQuantityChangeRecordService(IRepository<Dt_StockQuantityChangeRecord> BaseDal) : base(BaseDal)
        {
        }

        /// <summary>
        /// One row a detail of the stock.
        /// </summary>
        public void AddStockChangeRecord(Dt_StockInfo stockInfo, List<Dt_StockInfoDetail> details, decimal beforeQuantity, decimal afterQuantity, StockChangeType changeType)
        {
            // All rows share the pallet code and the caller's before and after quantities, while
            // StockQuantity is each detail's own. For example, two details M1 and M2 give two
            // rows, saved in one AddData call with the list.
            BaseDal.AddData(details.Select(x => new Dt_StockQuantityChangeRecord
            {
                PalletCode = stockInfo.PalletCode,
                MaterielCode = x.MaterielCode,
                BatchNo = x.BatchNo,
                SerialNumber = x.SerialNumber,
                OrderNo = x.OrderNo,
                StockQuantity = x.StockQuantity,
                BeforeQuantity = beforeQuantity,
                AfterQuantity = afterQuantity,
                ChangeType = (int)changeType,
            }).ToList());
        }
    }
}
