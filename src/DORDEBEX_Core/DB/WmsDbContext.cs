/*
 * By EF Core convention each DbSet's property name is its table name, and these sets are what
 * RepositoryBase reaches through Set<T>().
 */
using DORDEBEX_Model.Models;
using Microsoft.EntityFrameworkCore;

namespace DORDEBEX_Core.DB
{
    /// <summary>
    /// The warehouse database: one table a model.
    /// </summary>
    public class WmsDbContext : DbContext
    {
        public WmsDbContext(DbContextOptions<WmsDbContext> options) : base(options)
        {
        }

        public DbSet<Dt_Task> Dt_Task { get; set; }
        /// <summary>
        /// The _Hty sets must stay registered, because DeleteAndMoveIntoHty finds the history type
        /// among the context's entity types by name.
        /// </summary>
        public DbSet<Dt_Task_Hty> Dt_Task_Hty { get; set; }
        public DbSet<Dt_StockInfo> Dt_StockInfo { get; set; }
        public DbSet<Dt_StockInfo_Hty> Dt_StockInfo_Hty { get; set; }
        public DbSet<Dt_StockInfoDetail> Dt_StockInfoDetail { get; set; }
        public DbSet<Dt_StockInfoDetail_Hty> Dt_StockInfoDetail_Hty { get; set; }
        public DbSet<Dt_LocationInfo> Dt_LocationInfo { get; set; }
        public DbSet<Dt_RoadwayInfo> Dt_RoadwayInfo { get; set; }
        public DbSet<Dt_AreaInfo> Dt_AreaInfo { get; set; }
        public DbSet<Dt_AreaRouter> Dt_AreaRouter { get; set; }
        public DbSet<Dt_CachePoint> Dt_CachePoint { get; set; }
        public DbSet<Dt_InboundOrder> Dt_InboundOrder { get; set; }
        public DbSet<Dt_OutboundOrderDetail> Dt_OutboundOrderDetail { get; set; }
        public DbSet<Dt_OutStockLockInfo> Dt_OutStockLockInfo { get; set; }
        public DbSet<Dt_LocationStatusChangeRecord> Dt_LocationStatusChangeRecord { get; set; }
        public DbSet<Dt_StockQuantityChangeRecord> Dt_StockQuantityChangeRecord { get; set; }
        /// <summary>
        /// Dt_Sequence has no Id column, so its key comes from the [Key] on Name; Dt_Task likewise
        /// relies on [Key] on TaskId.
        /// </summary>
        public DbSet<Dt_Sequence> Dt_Sequence { get; set; }
    }
}
