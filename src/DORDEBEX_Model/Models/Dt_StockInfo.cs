/*
 * Declares a pallet's stock row, its material detail lines and the history twin of each. A detail
 * line belongs to its pallet when its StockId equals the pallet's Id. Each _Hty type repeats the
 * columns except the key and adds SourceId, OperateType and InsertTime, which DeleteAndMoveIntoHty
 * fills by name when it moves a row into history.
 */
using System.ComponentModel.DataAnnotations.Schema;
using DORDEBEX_Model.Models.BaseModel;

namespace DORDEBEX_Model.Models
{
    public class Dt_StockInfo : BaseEntity
    {
        public int Id { get; set; }
        public string PalletCode { get; set; }
        public string LocationCode { get; set; }
        /// <summary>
        /// A StockStatusEmun code: outbound assignment takes only pallets in Storage (3), and
        /// locking moves them to KW_FWCK (5).
        /// </summary>
        public int StockStatus { get; set; }
        public int MaterialType { get; set; }
        public decimal Materialweight { get; set; }
        public bool IsFull { get; set; }
        public string Remark { get; set; }

        /// <summary>
        /// Not a column, so EF never loads or saves it: a plain query leaves it null and history
        /// copies skip it. AssignStockOutbound sums it per materiel, so the pallets it reads must
        /// come with their details loaded.
        /// </summary>
        [NotMapped]
        public List<Dt_StockInfoDetail> Details { get; set; }
    }

    public class Dt_StockInfo_Hty : BaseEntity
    {
        public int Id { get; set; }
        public int SourceId { get; set; }
        public int OperateType { get; set; }
        public DateTime InsertTime { get; set; }
        public string PalletCode { get; set; }
        public string LocationCode { get; set; }
        public int StockStatus { get; set; }
        public int MaterialType { get; set; }
        public decimal Materialweight { get; set; }
        public bool IsFull { get; set; }
        public string Remark { get; set; }
    }

    public class Dt_StockInfoDetail : BaseEntity
    {
        public int Id { get; set; }
        public int StockId { get; set; }
        public string MaterielCode { get; set; }
        public string MaterielName { get; set; }
        public string OrderNo { get; set; }
        public string BatchNo { get; set; }
        public string BatchNoName { get; set; }
        public string SerialNumber { get; set; }
        /// <summary>
        /// Summed per materiel code across a pallet's lines to get the most that one pallet can
        /// give an outbound order line.
        /// </summary>
        public decimal StockQuantity { get; set; }
        public decimal OutboundQuantity { get; set; }
        public int Status { get; set; }
    }

    public class Dt_StockInfoDetail_Hty : BaseEntity
    {
        public int Id { get; set; }
        public int SourceId { get; set; }
        public int OperateType { get; set; }
        public DateTime InsertTime { get; set; }
        public int StockId { get; set; }
        public string MaterielCode { get; set; }
        public string MaterielName { get; set; }
        public string OrderNo { get; set; }
        public string BatchNo { get; set; }
        public string BatchNoName { get; set; }
        public string SerialNumber { get; set; }
        public decimal StockQuantity { get; set; }
        public decimal OutboundQuantity { get; set; }
        public int Status { get; set; }
    }
}
