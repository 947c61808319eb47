/*
 * Declares the request models for choosing pallets for an outbound order and for AGV task
 * feedback.
 */
namespace DORDEBEX_DTO.Stock
{
    public class StockSelectViewDTO
    {
        public string PalletCode { get; set; }
        public decimal UseableQuantity { get; set; }
    }
}

namespace DORDEBEX_DTO.Basic
{
    public class AGVTaskFeedBackModel
    {
        public string Task_id { get; set; }
    }
}
