/*
 * Assigns stock to outbound order lines and writes the result, while OutboundService itself only
 * holds the order-line and lock-row services. OutboundOrderDetailService works in two steps.
 * First, AssignStockOutbound picks pallets and quantities in memory and saves nothing. The caller
 * then builds tasks for those pallets, and LockOutboundStockDataUpdate marks the pallets and
 * locations, stores the lock rows with their task numbers and saves the order lines. If the second
 * step runs before any tasks exist, every lock row keeps task number 0.
 */
using DORDEBEX_Core;
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_Core.Enums;
using DORDEBEX_DTO.Stock;
using DORDEBEX_IOutboundService;
using DORDEBEX_IStockRepository;
using DORDEBEX_Model.Models;

namespace DORDEBEX_OutboundService
{
    public class OutboundService : IOutboundService, IDependency
    {
        public OutboundService(IOutboundOrderDetailService outboundOrderDetailService, IOutStockLockInfoService outboundStockLockInfoService)
        {
            OutboundOrderDetailService = outboundOrderDetailService;
            OutboundStockLockInfoService = outboundStockLockInfoService;
        }

        public IOutboundOrderDetailService OutboundOrderDetailService { get; }
        public IOutStockLockInfoService OutboundStockLockInfoService { get; }
    }

    public class OutStockLockInfoService : ServiceBase<Dt_OutStockLockInfo, IRepository<Dt_OutStockLockInfo>>, IOutStockLockInfoService, IDependency
    {
        public OutStockLockInfoService(IRepository<Dt_OutStockLockInfo> BaseDal) : base(BaseDal)
        {
        }

        /// <summary>
        /// All lock rows of one order line, or an empty list when there are none.
        /// </summary>
        public List<Dt_OutStockLockInfo> GetByOrderDetailId(int orderDetailId)
        {
            return BaseDal.QueryData(x => x.OrderDetailId == orderDetailId);
        }
    }

    public class OutboundOrderDetailService : ServiceBase<Dt_OutboundOrderDetail, IRepository<Dt_OutboundOrderDetail>>, IOutboundOrderDetailService, IDependency
    {
        private readonly IStockInfoRepository _stockInfoRepository;
        private readonly IRepository<Dt_StockInfoDetail> _stockInfoDetailRepository;
        private readonly IRepository<Dt_LocationInfo> _locationInfoRepository;
        private readonly IRepository<Dt_OutStockLockInfo> _outStockLockInfoRepository;

        public OutboundOrderDetailService(IRepository<Dt_OutboundOrderDetail> BaseDal, IStockInfoRepository stockInfoRepository, IRepository<Dt_StockInfoDetail> stockInfoDetailRepository, IRepository<Dt_LocationInfo> locationInfoRepository, IRepository<Dt_OutStockLockInfo> outStockLockInfoRepository) : base(BaseDal)
        {
            _stockInfoRepository = stockInfoRepository;
            _stockInfoDetailRepository = stockInfoDetailRepository;
            _locationInfoRepository = locationInfoRepository;
            _outStockLockInfoRepository = outStockLockInfoRepository;
        }

        public IRepository<Dt_OutboundOrderDetail> Repository => BaseDal;

        /// <summary>
        /// Returns the chosen pallets, the same order line object with its LockQuantity raised, one
        /// lock row per pallet and the locations found. Nothing is saved, so a caller that drops
        /// the result leaves the database unchanged.
        /// </summary>
        public (List<Dt_StockInfo>, Dt_OutboundOrderDetail, List<Dt_OutStockLockInfo>, List<Dt_LocationInfo>) AssignStockOutbound(Dt_OutboundOrderDetail outboundOrderDetail, List<StockSelectViewDTO> stockSelectViews)
        {
            var stockInfos = new List<Dt_StockInfo>();
            var outStockLockInfos = new List<Dt_OutStockLockInfo>();
            var locationInfos = new List<Dt_LocationInfo>();
            // Each candidate pallet with the most that may be taken from it.
            List<(Dt_StockInfo, decimal)> candidates;
            if (stockSelectViews != null && stockSelectViews.Count > 0)
            {
                // The caller's choice: pallets are kept in the given order and capped at their
                // UseableQuantity, and a code with no stock row or a pallet not in Storage is
                // dropped.
                candidates = stockSelectViews
                    .Select(x => (_stockInfoRepository.GetStockInfo(x.PalletCode), x.UseableQuantity))
                    .Where(x => x.Item1 != null && x.Item1.StockStatus == (int)StockStatusEmun.Storage)
                    .ToList();
            }
            else
            {
                // Otherwise every pallet in Storage that holds the line's materiel is taken,
                // oldest CreateDate first with Id breaking ties, capped only by its own stock.
                var stockIds = _stockInfoDetailRepository.QueryData(x => x.MaterielCode == outboundOrderDetail.MaterielCode).Select(x => x.StockId).Distinct().ToList();
                var palletCodes = _stockInfoRepository.QueryData(x => stockIds.Contains(x.Id) && x.StockStatus == (int)StockStatusEmun.Storage).Select(x => x.PalletCode).ToList();
                candidates = _stockInfoRepository.GetStockInfosByPalletCodes(palletCodes)
                    .OrderBy(x => x.CreateDate).ThenBy(x => x.Id)
                    .Select(x => (x, decimal.MaxValue))
                    .ToList();
            }

            // What the line still needs; at 0 or below every pallet is skipped and empty lists
            // come back.
            var open = outboundOrderDetail.OrderQuantity - outboundOrderDetail.LockQuantity;
            foreach (var (stockInfo, useable) in candidates)
            {
                // Each pallet gives the least of its cap, the open amount and its own stock of
                // this materiel. With 70 open, pallet A holding 50 gives 50, pallet B holding 40
                // then gives 20, and pallet C gives nothing.
                var quantity = Math.Min(Math.Min(useable, open), stockInfo.Details.Where(x => x.MaterielCode == outboundOrderDetail.MaterielCode).Sum(x => x.StockQuantity));
                // Skips a pallet without this materiel and, once open reaches 0, every pallet
                // after it.
                if (quantity <= 0)
                {
                    continue;
                }
                open -= quantity;
                outboundOrderDetail.LockQuantity += quantity;
                stockInfos.Add(stockInfo);
                // TaskNum stays 0 here, and Status stays 0, the value of OutStockStatus.UnAdjust.
                outStockLockInfos.Add(new Dt_OutStockLockInfo
                {
                    OrderDetailId = outboundOrderDetail.Id,
                    PalletCode = stockInfo.PalletCode,
                    StockId = stockInfo.Id,
                    LocationCode = stockInfo.LocationCode,
                    AssignQuantity = quantity,
                });
                // A pallet whose location code has no location row still gets its lock row, but no
                // location is updated for it later.
                var locationInfo = _locationInfoRepository.QueryFirst(x => x.LocationCode == stockInfo.LocationCode);
                if (locationInfo != null)
                {
                    locationInfos.Add(locationInfo);
                }
            }
            return (stockInfos, outboundOrderDetail, outStockLockInfos, locationInfos);
        }

        /// <summary>
        /// Writes in this order: pallets set to KW_FWCK, locations set to the given status, lock
        /// rows added, order lines updated. Each write is a separate repository call whose count is
        /// not checked, and OK is returned whatever they report.
        /// </summary>
        public WebResponseContent LockOutboundStockDataUpdate(List<Dt_StockInfo> stockInfos, List<Dt_OutboundOrderDetail> outboundOrderDetails, List<Dt_OutStockLockInfo> outStockLockInfos, List<Dt_LocationInfo> locationInfos, LocationStatusEnum locationStatus, List<Dt_Task> tasks)
        {
            stockInfos.ForEach(x => x.StockStatus = (int)StockStatusEmun.KW_FWCK);
            _stockInfoRepository.UpdateData(stockInfos);
            locationInfos.ForEach(x => x.LocationStatus = (int)locationStatus);
            _locationInfoRepository.UpdateData(locationInfos);
            // Links each lock row to the first task carrying the same pallet code, or 0 if there
            // is none, so the tasks must be built before this call.
            outStockLockInfos.ForEach(x => x.TaskNum = tasks.FirstOrDefault(t => t.PalletCode == x.PalletCode)?.TaskNum ?? 0);
            _outStockLockInfoRepository.AddData(outStockLockInfos);
            BaseDal.UpdateData(outboundOrderDetails);
            return WebResponseContent.Instance.OK();
        }
    }
}
