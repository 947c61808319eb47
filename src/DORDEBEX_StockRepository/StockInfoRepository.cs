/*
 * Loads stock rows together with their detail lines, and finds the oldest stored stock on a pallet
 * location in a roadway. Where the base repository's QueryData is not enough, it reads through the
 * WmsDbContext directly.
 */
using DORDEBEX_Core;
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.DB;
using DORDEBEX_Core.Enums;
using DORDEBEX_IStockRepository;
using DORDEBEX_Model.Models;
using Microsoft.EntityFrameworkCore;

namespace DORDEBEX_StockRepository
{
    public class StockInfoRepository : RepositoryBase<Dt_StockInfo>, IStockInfoRepository, IDependency
    {
        public StockInfoRepository(WmsDbContext db) : base(db)
        {
        }

        public Dt_StockInfo GetStockInfo(string palletCode)
        {
            // Reuses the list lookup so details are attached the same way, and returns null when
            // no stock has that pallet code.
            return GetStockInfosByPalletCodes(new List<string> { palletCode }).FirstOrDefault();
        }

        public List<Dt_StockInfo> GetStockInfosByPalletCodes(List<string> palletCodes)
        {
            var stockInfos = QueryData(x => palletCodes.Contains(x.PalletCode));
            var ids = stockInfos.Select(x => x.Id).ToList();
            // Details for all found stocks come in one untracked query and are grouped in memory
            // by StockId. A stock without details gets an empty list, not null.
            var details = Db.Set<Dt_StockInfoDetail>().AsNoTracking().Where(x => ids.Contains(x.StockId)).ToList();
            stockInfos.ForEach(x => x.Details = details.Where(d => d.StockId == x.Id).ToList());
            return stockInfos;
        }

        public Dt_StockInfo GetPalletStockInfo(string roadwayNo)
        {
            // This query is left unexecuted so it becomes a subquery of the stock query below,
            // giving one round trip. Ties on CreateDate are broken by Id so the same stock is
            // picked each time.
            var locationCodes = Db.Set<Dt_LocationInfo>()
                .Where(x => x.RoadwayNo == roadwayNo && x.LocationStatus == (int)LocationStatusEnum.Pallet)
                .Select(x => x.LocationCode);
            return Db.Set<Dt_StockInfo>().AsNoTracking()
                .Where(x => x.StockStatus == (int)StockStatusEmun.Storage && locationCodes.Contains(x.LocationCode))
                .OrderBy(x => x.CreateDate).ThenBy(x => x.Id)
                .FirstOrDefault();
        }
    }
}
