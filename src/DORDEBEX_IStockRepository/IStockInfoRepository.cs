using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Model.Models;

namespace DORDEBEX_IStockRepository
{
    public interface IStockInfoRepository : IRepository<Dt_StockInfo>
    {
        /// <summary>
        /// The pallet's stock with its Details; null when there is none.
        /// </summary>
        Dt_StockInfo GetStockInfo(string palletCode);

        List<Dt_StockInfo> GetStockInfosByPalletCodes(List<string> palletCodes);

        /// <summary>
        /// The oldest Storage stock that stands on a location of the roadway whose status is Pallet.
        /// </summary>
        Dt_StockInfo GetPalletStockInfo(string roadwayNo);
    }
}
