/*
 * Declares the task operations the controller exposes, each returning a WebResponseContent except
 * AGVTaskFeedBack, and nests the small request models they take.
 */
using DORDEBEX_Core;
using DORDEBEX_DTO.Basic;
using DORDEBEX_DTO.Stock;
using DORDEBEX_Model.Models;

namespace DORDEBEX_ITaskInfoService
{
    public interface ITaskService
    {
        WebResponseContent GenerateInboundTask(string stationCode, int taskType, string palletCode);
        WebResponseContent TaskCompleted(int taskNum);
        WebResponseContent RelocationTaskCompleted(GenerateInv2 generate);
        WebResponseContent GenerateInventoryInformation(GenerateInv generate);
        WebResponseContent Queryinventory(GenerateInv generate);
        WebResponseContent Queryinventory2(GenerateInv generate);
        WebResponseContent Queryinventory3(GenerateInv generate);
        WebResponseContent PalletQueryinventory();
        /// <summary>
        /// Two overloads share this name: one takes an order detail and the chosen pallets, the
        /// other only an array of keys.
        /// </summary>
        WebResponseContent GenerateOutboundTask(int orderDetailId, List<StockSelectViewDTO> stockSelectViews);
        WebResponseContent GenerateOutboundTask(int[] keys);
        WebResponseContent PalletOutboundTask(string roadwayNo, string endStation);
        WebResponseContent Empty_outbound(GenerateInv generate);
        WebResponseContent Rawmaterialout(GenerateInv3 generate);
        WebResponseContent ManualOutbound(SaveModel saveModel);
        WebResponseContent ManualOutbound2(SaveModel saveModel);
        WebResponseContent ManualOutboundDeleteinventory(SaveModel saveModel);
        WebResponseContent Cancelinventory(int taskNum);
        WebResponseContent IsRelocations(int TaskNum, string SourceAddress);
        WebResponseContent ShelfOutboundCarry(Dt_Task outTask);
        WebResponseContent CallMateriel(string endPoint);
        WebResponseContent MaterielCarry(string startPoint);
        /// <summary>
        /// Returns object, so its reply need not follow WebResponseContent.
        /// </summary>
        object AGVTaskFeedBack(AGVTaskFeedBackModel model);

        /// <summary>
        /// A pallet code plus a source address, taken by several inventory and outbound operations.
        /// </summary>
        public class GenerateInv
        {
            public string PalletCode { get; set; }
            public string SourceAddress { get; set; }
        }

        /// <summary>
        /// Adds a target address, for relocation completion.
        /// </summary>
        public class GenerateInv2
        {
            public string PalletCode { get; set; }
            public string SourceAddress { get; set; }
            public string TargetAddress { get; set; }
        }

        /// <summary>
        /// Adds a target address and a count, outCount; JSON binding matches property names without
        /// regard to case.
        /// </summary>
        public class GenerateInv3
        {
            public string PalletCode { get; set; }
            public string TargetAddress { get; set; }
            public int outCount { get; set; }
        }
    }
}
