/*
 * Declares the stock services. One serves pallet stock rows through IStockInfoRepository and the
 * other serves their detail rows through the generic repository, and each exposes its repository
 * and a write.
 */
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_IStockRepository;
using DORDEBEX_Model.Models;

namespace DORDEBEX_IStockService
{
    /// <summary>
    /// Hands on the stock services of the request.
    /// </summary>
    public interface IStockService
    {
        IStockInfoService StockInfoService { get; }
        IStockInfoDetailService StockInfoDetailService { get; }
    }

    public interface IStockInfoService
    {
        IStockInfoRepository Repository { get; }

        int UpdateData(Dt_StockInfo entity);
    }

    public interface IStockInfoDetailService
    {
        IRepository<Dt_StockInfoDetail> Repository { get; }

        int AddData(Dt_StockInfoDetail entity);
    }
}
