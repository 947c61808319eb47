/*
 * Declares inbound orders, outbound order lines and the lock rows that tie a line to the pallets
 * assigned to it.
 */
namespace DORDEBEX_Model.Models
{
    public class Dt_InboundOrder
    {
        public int Id { get; set; }
        public string OrderNo { get; set; }
        public string UpperOrderNo { get; set; }
        public string OrderName { get; set; }
        public int OrderType { get; set; }
    }

    public class Dt_OutboundOrderDetail
    {
        public int Id { get; set; }
        public int OrderId { get; set; }
        public string MaterielCode { get; set; }
        public decimal OrderQuantity { get; set; }
        /// <summary>
        /// Grows as pallets are locked, and OrderQuantity minus LockQuantity is what is still open:
        /// with 100 ordered and 30 locked, 70 remains.
        /// </summary>
        public decimal LockQuantity { get; set; }
        public int OrderDetailStatus { get; set; }
    }

    public class Dt_OutStockLockInfo
    {
        public int Id { get; set; }
        public int OrderDetailId { get; set; }
        public string PalletCode { get; set; }
        public int StockId { get; set; }
        public string LocationCode { get; set; }
        public decimal AssignQuantity { get; set; }
        /// <summary>
        /// Stays 0 until the locking step finds a task with the same pallet code.
        /// </summary>
        public int TaskNum { get; set; }
        public int Status { get; set; }
    }
}
