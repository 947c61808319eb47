using DORDEBEX_Core;
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.Enums;
using DORDEBEX_DTO.Stock;
using DORDEBEX_Model.Models;

namespace DORDEBEX_IOutboundService
{
    /// <summary>
    /// Hands on the outbound services of the request.
    /// </summary>
    public interface IOutboundService
    {
        IOutboundOrderDetailService OutboundOrderDetailService { get; }
        IOutStockLockInfoService OutboundStockLockInfoService { get; }
    }

    public interface IOutboundOrderDetailService
    {
        IRepository<Dt_OutboundOrderDetail> Repository { get; }

        /// <summary>
        /// Assigns stock to the order detail: the selected pallets, or else the oldest Storage
        /// stock of the material until the open quantity is covered.
        /// </summary>
        (List<Dt_StockInfo>, Dt_OutboundOrderDetail, List<Dt_OutStockLockInfo>, List<Dt_LocationInfo>) AssignStockOutbound(Dt_OutboundOrderDetail outboundOrderDetail, List<StockSelectViewDTO> stockSelectViews);

        WebResponseContent LockOutboundStockDataUpdate(List<Dt_StockInfo> stockInfos, List<Dt_OutboundOrderDetail> outboundOrderDetails, List<Dt_OutStockLockInfo> outStockLockInfos, List<Dt_LocationInfo> locationInfos, LocationStatusEnum locationStatus, List<Dt_Task> tasks);
    }

    public interface IOutStockLockInfoService
    {
        List<Dt_OutStockLockInfo> GetByOrderDetailId(int orderDetailId);
    }
}
