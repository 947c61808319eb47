/*
 * Exposes the task service over HTTP: every action is a POST at api/Task/ followed by the method
 * name, and each one hands its arguments unchanged to the single ITaskService it was given and
 * returns that service's reply as is. Simple parameters such as taskNum, stationCode or roadwayNo
 * bind from the query string. The one complex parameter of an action, such as a GenerateInv model,
 * SaveModel, Dt_Task or AGVTaskFeedBackModel, is read from the JSON body, as [ApiController]
 * infers. No action checks input or catches errors itself, so validation and failure replies come
 * from the service.
 */
using DORDEBEX_Core;
using DORDEBEX_DTO.Basic;
using DORDEBEX_DTO.Stock;
using DORDEBEX_ITaskInfoService;
using DORDEBEX_Model.Models;
using Microsoft.AspNetCore.Mvc;

namespace RenmeVia.Controllers
{
    /// <summary>
    /// The HTTP face of the task service for the WCS, the AGV scheduler and the front end.
    /// </summary>
    [ApiController]
    [Route("api/Task/[action]")]
    public class TaskController : ControllerBase
    {
        /// <summary>
        /// Set once by the constructor from dependency injection; every action of a controller
        /// instance goes through this one service.
        /// </summary>
        private readonly ITaskService _taskService;

        public TaskController(ITaskService taskService)
        {
            _taskService = taskService;
        }

        [HttpPost]
        public WebResponseContent GenerateInboundTask(string stationCode, int taskType, string palletCode) => _taskService.GenerateInboundTask(stationCode, taskType, palletCode);

        [HttpPost]
        public WebResponseContent TaskCompleted(int taskNum) => _taskService.TaskCompleted(taskNum);

        [HttpPost]
        public WebResponseContent RelocationTaskCompleted(ITaskService.GenerateInv2 generate) => _taskService.RelocationTaskCompleted(generate);

        [HttpPost]
        public WebResponseContent GenerateInventoryInformation(ITaskService.GenerateInv generate) => _taskService.GenerateInventoryInformation(generate);

        [HttpPost]
        public WebResponseContent Queryinventory(ITaskService.GenerateInv generate) => _taskService.Queryinventory(generate);

        [HttpPost]
        public WebResponseContent Queryinventory2(ITaskService.GenerateInv generate) => _taskService.Queryinventory2(generate);

        [HttpPost]
        public WebResponseContent Queryinventory3(ITaskService.GenerateInv generate) => _taskService.Queryinventory3(generate);

        [HttpPost]
        public WebResponseContent PalletQueryinventory() => _taskService.PalletQueryinventory();

        /// <summary>
        /// orderDetailId comes from the query string and the pallet choices from the JSON body; the
        /// list is handed on unchanged, and the service decides what an empty one means.
        /// </summary>
        [HttpPost]
        public WebResponseContent GenerateOutboundTask(int orderDetailId, [FromBody] List<StockSelectViewDTO> stockSelectViews) => _taskService.GenerateOutboundTask(orderDetailId, stockSelectViews);

        /// <summary>
        /// Bound to its own URL, GenerateOutboundTasks, but calls the GenerateOutboundTask overload
        /// that takes only keys; the body must be a JSON array of integers.
        /// </summary>
        [HttpPost]
        public WebResponseContent GenerateOutboundTasks([FromBody] int[] keys) => _taskService.GenerateOutboundTask(keys);

        [HttpPost]
        public WebResponseContent PalletOutboundTask(string roadwayNo, string endStation) => _taskService.PalletOutboundTask(roadwayNo, endStation);

        [HttpPost]
        public WebResponseContent Empty_outbound(ITaskService.GenerateInv generate) => _taskService.Empty_outbound(generate);

        [HttpPost]
        public WebResponseContent Rawmaterialout(ITaskService.GenerateInv3 generate) => _taskService.Rawmaterialout(generate);

        [HttpPost]
        public WebResponseContent ManualOutbound(SaveModel saveModel) => _taskService.ManualOutbound(saveModel);

        [HttpPost]
        public WebResponseContent ManualOutbound2(SaveModel saveModel) => _taskService.ManualOutbound2(saveModel);

        [HttpPost]
        public WebResponseContent ManualOutboundDeleteinventory(SaveModel saveModel) => _taskService.ManualOutboundDeleteinventory(saveModel);

        [HttpPost]
        public WebResponseContent Cancelinventory(int taskNum) => _taskService.Cancelinventory(taskNum);

        /// <summary>
        /// The parameter names start with capitals, but query binding matches names without regard
        /// to case, so taskNum and sourceAddress bind as well.
        /// </summary>
        [HttpPost]
        public WebResponseContent IsRelocations(int TaskNum, string SourceAddress) => _taskService.IsRelocations(TaskNum, SourceAddress);

        [HttpPost]
        public WebResponseContent ShelfOutboundCarry(Dt_Task outTask) => _taskService.ShelfOutboundCarry(outTask);

        [HttpPost]
        public WebResponseContent CallMateriel(string endPoint) => _taskService.CallMateriel(endPoint);

        [HttpPost]
        public WebResponseContent MaterielCarry(string startPoint) => _taskService.MaterielCarry(startPoint);

        /// <summary>
        /// Returns object rather than WebResponseContent, so the reply's shape is whatever the
        /// service builds.
        /// </summary>
        [HttpPost]
        public object AGVTaskFeedBack(AGVTaskFeedBackModel model) => _taskService.AGVTaskFeedBack(model);
    }
}
