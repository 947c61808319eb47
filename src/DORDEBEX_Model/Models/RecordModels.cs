/*
 * Declares the change logs. Each location status change gets one row, with its before and after
 * codes and the order and task behind it. Each stock quantity change gets one row, with the
 * pallet, materiel, batch and the before and after amounts.
 */
namespace DORDEBEX_Model.Models
{
    public class Dt_LocationStatusChangeRecord
    {
        public int Id { get; set; }
        public int LocationId { get; set; }
        public string LocationCode { get; set; }
        public int BeforeStatus { get; set; }
        public int AfterStatus { get; set; }
        public int ChangeType { get; set; }
        public string OrderNo { get; set; }
        public int TaskNum { get; set; }
    }

    public class Dt_StockQuantityChangeRecord
    {
        public int Id { get; set; }
        public string PalletCode { get; set; }
        public string MaterielCode { get; set; }
        public string BatchNo { get; set; }
        public string SerialNumber { get; set; }
        public string OrderNo { get; set; }
        public decimal StockQuantity { get; set; }
        public decimal BeforeQuantity { get; set; }
        public decimal AfterQuantity { get; set; }
        /// <summary>
        /// A StockChangeType code: Entry 1, Out 2, Adjust 3.
        /// </summary>
        public int ChangeType { get; set; }
    }
}
