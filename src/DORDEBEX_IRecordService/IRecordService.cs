/*
 * Declares the services that log changes. One records a location's status change together with the
 * order and task behind it. The other records a stock quantity change with its before and after
 * amounts.
 */
using DORDEBEX_Core.Enums;
using DORDEBEX_Model.Models;

namespace DORDEBEX_IRecordService
{
    /// <summary>
    /// Hands on the record services of the request.
    /// </summary>
    public interface IRecordService
    {
        ILocationStatusChangeRecordSetvice LocationStatusChangeRecordSetvice { get; }
        IStockQuantityChangeRecordService StockQuantityChangeRecordService { get; }
    }

    public interface ILocationStatusChangeRecordSetvice
    {
        void AddLocationStatusChangeRecord(Dt_LocationInfo location, int beforeStatus, int changeType, string orderNo, int taskNum);
    }

    public interface IStockQuantityChangeRecordService
    {
        void AddStockChangeRecord(Dt_StockInfo stockInfo, List<Dt_StockInfoDetail> details, decimal beforeQuantity, decimal afterQuantity, StockChangeType changeType);
    }
}
