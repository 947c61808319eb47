/*
 * Creates, routes and cancels the warehouse's tasks and keeps stock and location records in step
 * with them. Inbound requests check the pallet, let AssignLocation pick a location, add a task and
 * lock that location, while the barcode calls (Queryinventory and its variants) register stock and
 * detail rows from the scanned code. Outbound paths build tasks from order details or from
 * selected pallets, sort them by depth and pass them to RelocationTasks. RelocationTasks uses
 * isDepth to see what stands in front of a deep location and, through RelocationTask and
 * AddRelocationTask, moves a blocking pallet away first. AGV tasks run between cache points found
 * through area routes, Cancelinventory undoes an unfinished inbound or outbound task, and most
 * writes run between _unitOfWorkManage.BeginTran and CommitTran, with RollbackTran in the catch.
 */
using AutoMapper;
using Newtonsoft.Json;
using System.Linq.Expressions;
using System.Reflection;
using DORDEBEX_Common;
using DORDEBEX_Core;
using DORDEBEX_Core.BaseExtension;
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_Core.DB;
using DORDEBEX_Core.Enums;
using DORDEBEX_Core.Extensions.AutofacManager;
using DORDEBEX_Core.Helper;
using DORDEBEX_DTO.Basic;
using DORDEBEX_DTO.Stock;
using DORDEBEX_IBasicService;
using DORDEBEX_IInboundService;
using DORDEBEX_IOutboundService;
using DORDEBEX_IRecordService;
using DORDEBEX_IStockRepository;
using DORDEBEX_IStockService;
using DORDEBEX_ITaskInfoRepository;
using DORDEBEX_ITaskInfoService;
using DORDEBEX_Model.Models;

namespace RenmeVia
{
    public partial class TaskService : ServiceBase<Dt_Task, ITaskRepository>, ITaskService, IDependency
    {
        /// <summary>
        /// The injected services are set once in the constructor. The rest of the class reaches
        /// stock, location, order, cache point and record data through them.
        /// </summary>
        readonly IMapper _mapper;
        private readonly IUnitOfWorkManage _unitOfWorkManage;
        private readonly IBasicService _basicService;
        private readonly IOutboundService _outboundService;
        private readonly IInboundService _inboundService;
        private readonly IRecordService _recordService;
        private readonly IStockService _stockService;
        private readonly ITask_HtyService _taskHtyService;
        private readonly ILocationInfoService _locationInfoService;

        /// <summary>
        /// Repository and BaseDal are the same task repository, and both names are used below.
        /// </summary>
        public ITaskRepository Repository => BaseDal;

        /// <summary>
        /// Read from configuration when the service is built. ManualOutbound and ManualOutbound2
        /// post their new tasks to this address through HttpHelper.Post.
        /// </summary>
        public string ReceiveWMSTask = AppSettings.Configuration["ReceiveWMSTask"];

        /// <summary>
        /// Every dependency is injected. The task repository also goes to the base class, which
        /// exposes it as BaseDal.
        /// </summary>
        public TaskService(ITaskRepository BaseDal, IMapper mapper, IUnitOfWorkManage unitOfWorkManage, IBasicService basicService, IOutboundService outboundService, IInboundService inboundService, IRecordService recordService, IStockService stockService, ITask_HtyService taskHtyService, ILocationInfoService locationInfoService) : base(BaseDal)
        {
            _mapper = mapper;
            _unitOfWorkManage = unitOfWorkManage;
            _basicService = basicService;
            _outboundService = outboundService;
            _inboundService = inboundService;
            _recordService = recordService;
            _stockService = stockService;
            _taskHtyService = taskHtyService;
            _locationInfoService = locationInfoService;
        }

        /// <summary>
        /// Runs after an outbound task. It creates an AGV task from the outbound target to a free
        /// cache point in the area routed from there. The pallet code gets "-AGV" appended, and
        /// SourceKey holds the outbound task's TaskId. OnOutboundTaskCompleted hands this method
        /// out as a delegate.
        /// </summary>
        public WebResponseContent ShelfOutboundCarry(Dt_Task outTask)
        {
            // Throws when the route, the area or a free cache point is missing. Nothing here
            // catches the exception, so nothing is written in that case.
            var cachePointEnd = GetCachePointByStartPoint(outTask.TargetAddress);
            var task = new Dt_Task
            {
                CurrentAddress = outTask.TargetAddress,
                Grade = 0,
                NextAddress = cachePointEnd.PointCode,
                OrderNo = outTask.OrderNo,
                PalletCode = outTask.PalletCode + "-AGV",
                Roadway = "",
                SourceAddress = outTask.TargetAddress,
                TargetAddress = cachePointEnd.PointCode,
                SourceKey = outTask.TaskId,
                TaskNum = BaseDal.GetTaskNum("SeqTaskNum"),
                TaskStatus = AGVTaskStatusEnum.开始任务.ObjToInt(),
                TaskType = TaskTypeEnum.AGV任务.ObjToInt(),
            };
            // The chosen cache point is locked and saved before the task is added, so it is not
            // handed out again while the AGV is on its way.
            cachePointEnd.PointStatus = LocationStatusEnum.Lock.ObjToInt();
            _basicService.CachePointService.Repository.UpdateData(cachePointEnd);
            Repository.AddData(task);
            return WebResponseContent.Instance.OK();
        }
        public WebResponseContent CallMateriel(string endPoint)
        {
            // The source is a cache point holding goods in the area routed to endPoint. Its Remark
            // supplies the pallet code of the new task.
            var cachePoint = GetCachePointByEndPoint(endPoint);
            var task = new Dt_Task
            {
                CurrentAddress = cachePoint.PointCode,
                Grade = 0,
                NextAddress = endPoint,
                OrderNo = "",
                PalletCode = cachePoint.Remark,
                Roadway = "",
                SourceAddress = cachePoint.PointCode,
                TargetAddress = endPoint,
                SourceKey = 0,
                TaskNum = BaseDal.GetTaskNum("SeqTaskNum"),
                TaskStatus = AGVTaskStatusEnum.开始任务.ObjToInt(),
                TaskType = TaskTypeEnum.AGV任务.ObjToInt(),
            };
            // The source cache point stays locked until AGVTaskFeedBack sets it Free.
            cachePoint.PointStatus = LocationStatusEnum.Lock.ObjToInt();
            _basicService.CachePointService.Repository.UpdateData(cachePoint);
            Repository.AddData(task);
            return WebResponseContent.Instance.OK();
        }
        public WebResponseContent MaterielCarry(string startPoint)
        {
            // Works like ShelfOutboundCarry, but starts from any point and has no order number or
            // source key. The pallet code is the start point plus "-AGV".
            var cachePointEnd = GetCachePointByStartPoint(startPoint);

            var task = new Dt_Task
            {
                CurrentAddress = startPoint,
                Grade = 0,
                NextAddress = cachePointEnd.PointCode,
                OrderNo = "",
                PalletCode = startPoint + "-AGV",
                Roadway = "",
                SourceAddress = startPoint,
                TargetAddress = cachePointEnd.PointCode,
                SourceKey = 0,
                TaskNum = BaseDal.GetTaskNum("SeqTaskNum"),
                TaskStatus = AGVTaskStatusEnum.开始任务.ObjToInt(),
                TaskType = TaskTypeEnum.AGV任务.ObjToInt(),
            };
            cachePointEnd.PointStatus = LocationStatusEnum.Lock.ObjToInt();
            _basicService.CachePointService.Repository.UpdateData(cachePointEnd);

            Repository.AddData(task);
            return WebResponseContent.Instance.OK();
        }
        /// <summary>
        /// 获取一个起点区域为空的缓存点
        /// </summary>
        /// <param name="startPoint"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Dt_CachePoint GetCachePointByStartPoint(string startPoint)
        {
            // Three lookups run in a chain: the route whose StartArea equals the given point, then
            // the area whose AreaCode is that route's NextArea, then AssignCachePoint on that
            // area's Id. Each missing step throws its own message.
            var areaRouter = _basicService.AreaRouterService.Repository.QueryFirst(x => x.StartArea == startPoint);
            if (areaRouter == null)
            {
                throw new Exception("未找到路由信息");
            }
            var areaInfo = _basicService.AreaInfoService.Repository.QueryFirst(x => x.AreaCode == areaRouter.NextArea);
            if (areaInfo == null)
            {
                throw new Exception("未找到下一区域信息");
            }
            var cachePoint = _basicService.CachePointService.AssignCachePoint(areaInfo.Id);
            if (cachePoint == null)
            {
                throw new Exception("未找到空闲缓存点");
            }
            return cachePoint;
        }

        private Dt_CachePoint GetCachePointByEndPoint(string endPoint)
        {
            // Mirrors the lookup above: the route whose NextArea is the end point, then the area
            // named by its StartArea, then a cache point holding goods from GetIbStockCachePoint.
            var areaRouter = _basicService.AreaRouterService.Repository.QueryFirst(x => x.NextArea == endPoint);
            if (areaRouter == null)
            {
                throw new Exception("未找到路由信息");
            }
            var areaInfo = _basicService.AreaInfoService.Repository.QueryFirst(x => x.AreaCode == areaRouter.StartArea);
            if (areaInfo == null)
            {
                throw new Exception("未找到起点缓存区域信息");
            }
            var cachePoint = _basicService.CachePointService.GetIbStockCachePoint(areaInfo.Id);
            if (cachePoint == null)
            {
                throw new Exception("未找到有货缓存点");
            }
            return cachePoint;
        }
        /// <summary>
        /// AGV任务反馈接口
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public object AGVTaskFeedBack(AGVTaskFeedBackModel model)
        {
            // The AGV reports by Task_id. That value is converted to int and matched against
            // TaskId, not against TaskNum.
            var task = Repository.QueryFirst(x => x.TaskId == Convert.ToInt32(model.Task_id));
            if (task == null)
            {
                return new { code = 404, msg = "未找到该任务" };
            }
            // Addresses that are not cache points are skipped. The start cache point is set Free
            // and the end cache point InStock.
            var cachePointStart = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode == task.SourceAddress);
            if (cachePointStart != null)
            {
                cachePointStart.PointStatus = LocationStatusEnum.Free.ObjToInt();
                _basicService.CachePointService.Repository.UpdateData(cachePointStart);
            }
            var cachePointEnd = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode == task.TargetAddress);
            if (cachePointEnd != null)
            {
                cachePointEnd.PointStatus = LocationStatusEnum.InStock.ObjToInt();
                _basicService.CachePointService.Repository.UpdateData(cachePointEnd);
            }
            // Once the task has been found, it goes to history in every case.
            Repository.DeleteAndMoveIntoHty(
                task,
                App.User.UserId == 0 ? OperateType.自动作业 : OperateType.NoAuto
            );
            // Replies are anonymous objects with code 200 or 404 rather than WebResponseContent.
            return new { code = 200, msg = "成功" };
        }
        /// <summary>
        /// 生成入库任务
        /// </summary>
        /// <returns></returns>
        public WebResponseContent GenerateInboundTask(string stationCode, int taskType, string palletCode)
        {
            // The method name is the enum name plus "Request", so a taskType of Inbound runs
            // InboundRequest and PalletInbound runs PalletInboundRequest. A value that is not
            // defined in the enum gives a null name from Enum.GetName.
            var name = Enum.GetName(typeof(TaskTypeEnum), taskType);
            var method = this.GetType().GetMethod(name + "Request");
            if (method != null)
            {
                // Each such method takes the station code and the pallet code, in that order.
                var response = (WebResponseContent)method.Invoke(this, new object[] { stationCode, palletCode });
                if (response != null)
                {
                    return response;
                }
            }
            else
            {
                return WebResponseContent.Instance.Error($"未找到该任务类型业务");
            }
            // Reached when the method that was found returned null.
            return WebResponseContent.Instance.Error("错误");
        }


        #region 入库请求业务
        /// <summary>
        /// 直接入库请求接口
        /// </summary>
        /// <param name="stationCode"></param>
        /// <param name="palletCode"></param>
        /// <returns></returns>
        public WebResponseContent PalletInboundRequest(string stationCode, string palletCode)
        {
            var result = new WebResponseContent();
            try
            {
                // isCheckStock is false here, so the check requires that the pallet has no stock
                // row yet.
                var checkResult = CheckRequestInbound(stationCode, palletCode, false);
                if (!checkResult.Item1)
                {
                    return WebResponseContent.Instance.Error(checkResult.Item2);
                }
                // isUpdateStock is false here, so the location is taken as PalletLock and no stock
                // row is touched.
                result = AssignLocUpdateData(stationCode, TaskTypeEnum.PalletInbound.ObjToInt(), palletCode, false);
            }
            catch (Exception ex)
            {
                result = WebResponseContent.Instance.Error(ex.Message);
            }
            return result;
        }
        /// <summary>
        /// 正常入库请求接口
        /// </summary>
        /// <param name="stationCode"></param>
        /// <param name="palletCode"></param>
        public WebResponseContent InboundRequest(string stationCode, string palletCode)
        {
            var result = new WebResponseContent();
            try
            {
                // The stock row is read once and handed to both the check and the assignment, so
                // both work on the same object.
                var stockInfo = _stockService.StockInfoService.Repository.GetStockInfo(palletCode);
                var checkResult = CheckRequestInbound(stationCode, palletCode, true, stockInfo);
                if (!checkResult.Item1)
                {
                    return WebResponseContent.Instance.Error(checkResult.Item2);
                }
                // Assigns and locks a location, and sets the stock to 入库中.
                result = AssignLocUpdateData(stationCode, TaskTypeEnum.Inbound.ObjToInt(), palletCode, true, stockInfo);
            }
            catch (Exception ex)
            {
                result = WebResponseContent.Instance.Error(ex.Message);
            }
            return result;
        }
        /// <summary>
        /// 分配货位 与数据更新业务
        /// </summary>
        /// <param name="stationCode"></param>
        /// <param name="taskType"></param>
        /// <param name="palletCode"></param>
        private WebResponseContent AssignLocUpdateData(string stationCode, int taskType, string palletCode, bool isUpdateStock = true, Dt_StockInfo? stockInfo = null, string orderNo = "")
        {
            var result = new WebResponseContent();
            try
            {
                // AssignLocation picks the target for this station and task type. A null result
                // leads to the no-location error at the end.
                var location = _basicService.LocationInfoService.AssignLocation(stationCode, taskType);
                if (location != null)
                {
                    var task = new Dt_Task
                    {
                        CurrentAddress = stationCode,
                        Grade = 0,
                        PalletCode = palletCode,
                        NextAddress = location.LocationCode,
                        Roadway = location.RoadwayNo,
                        SourceAddress = stationCode,
                        TargetAddress = location.LocationCode,
                        TaskStatus = InTaskStatusEnum.新建.ObjToInt(),
                        TaskType = taskType,
                    };
                    // The task is added before the location is locked.
                    BaseDal.AddData(task);

                    // The status from before the lock is kept for the change record.
                    var locationOldStatus = location.LocationStatus;
                    if (isUpdateStock)
                    {
                        // Normal inbound: the location becomes Lock, and the stock must have at
                        // least one detail.
                        location.LocationStatus = LocationStatusEnum.Lock.ObjToInt();
                        _basicService.LocationInfoService.UpdateLocationLock(location, task.TaskNum, StockChangeType.Entry.ObjToInt(), false);
                        //更新库存信息
                        if (stockInfo != null && stockInfo.Details != null && stockInfo.Details.Count > 0)
                        {
                            // orderNo is replaced by the first detail's OrderNo here, so a value
                            // passed in reaches the record only on the pallet-inbound branch.
                            orderNo = stockInfo.Details.FirstOrDefault()?.OrderNo ?? "";//获取第一条明细单据号
                            stockInfo.StockStatus = StockStatusEmun.入库中.ObjToInt();
                            _stockService.StockInfoService.Repository.UpdateData(stockInfo);
                        }
                        else
                        {
                            return WebResponseContent.Instance.Error("未找到库存信息");
                        }
                    }
                    else
                    {
                        // Pallet inbound: the location becomes PalletLock and the stock is left
                        // untouched.
                        location.LocationStatus = LocationStatusEnum.PalletLock.ObjToInt();
                        _basicService.LocationInfoService.UpdateLocationLock(location, task.TaskNum, StockChangeType.Entry.ObjToInt(), false);
                    }
                    // The new status is saved after UpdateLocationLock has been given the
                    // location.
                    _basicService.LocationInfoService.Repository.UpdateData(location);

                    // Logs the old status next to the new one under the task number, as an Entry
                    // change.
                    _recordService.LocationStatusChangeRecordSetvice.AddLocationStatusChangeRecord(location, locationOldStatus, StockChangeType.Entry.ObjToInt(), orderNo, task.TaskNum);
                    return WebResponseContent.Instance.OK();
                }
                return WebResponseContent.Instance.Error("未找到可分配货位");
            }
            catch (Exception ex)
            {
                result = WebResponseContent.Instance.Error(ex.Message);
            }
            return result;
        }
        /// <summary>
        /// 检查条件
        /// </summary>
        /// <param name="stationCode"></param>
        /// <param name="palletCode"></param>
        private (bool, string) CheckRequestInbound(string stationCode, string palletCode, bool isCheckStock = true, Dt_StockInfo? stockInfo = null)
        {
            //检查是否有该托盘任务
            var result = Repository.QueryFirst(x => x.PalletCode == palletCode);
            // Any existing task for this pallet blocks a new one, whatever the task's type or
            // status.
            if (result != null)
            {
                return (false, "该托盘号已有任务");
            }
            // Each station may hold only one 新建 task, matched on either SourceAddress or
            // CurrentAddress.
            result = Repository.QueryFirst(x => (x.SourceAddress == stationCode || x.CurrentAddress == stationCode) && x.TaskStatus == InTaskStatusEnum.新建.ObjToInt());
            if (result != null)
            {
                return (false, "当前入库站台已有一条新建任务");
            }
            if (isCheckStock)
            {
                // The normal inbound rules are checked in this order: the stock exists, its status
                // is 等待入库, no location is bound yet, and there is at least one detail. The first
                // rule that fails gives its message.
                if (stockInfo == null)
                {
                    return (false, "未找到组盘信息");
                }
                if (stockInfo.StockStatus != StockStatusEmun.等待入库.ObjToInt())
                {
                    return (false, "该组盘状态不可入库");
                }
                if (!string.IsNullOrEmpty(stockInfo.LocationCode))
                {
                    return (false, "该托盘已绑定货位");
                }
                if (stockInfo.Details == null || stockInfo.Details.Count == 0)
                {
                    return (false, "没有库存明细信息");
                }
            }
            else
            {
                // Empty-pallet inbound requires that the pallet is not in the stock table at all.
                var stock = _stockService.StockInfoService.Repository.QueryFirst(x => x.PalletCode == palletCode);
                if (stock != null)
                {
                    return (false, "该托盘已存在库内");
                }
            }
            
            return (true, "成功");
        }

        #endregion
        /// <summary>
        /// 现场提交数据生成入库任务 （*废弃接口）
        /// </summary>
        /// <param name="generate"></param>
        /// <returns></returns>
        public WebResponseContent GenerateInventoryInformation(ITaskService.GenerateInv generate)
        {
            try
            {
                // Any task that already holds this pallet code blocks the call.
                var task = Repository.QueryFirst(x => x.PalletCode == generate.PalletCode);
                if (task != null)
                {
                    return WebResponseContent.Instance.Error("已有该托盘的入库任务，托盘号：" + task.PalletCode);
                }
                // At these three stations, a pallet with no stock gets a stock row with
                // MaterialType 2, IsFull true and weight 0 before the usual path continues.
                if (generate.SourceAddress == "R01-003-041-011-01" || generate.SourceAddress == "R01-002-043-001-01" || generate.SourceAddress == "R02-003-027-011-01")
                {
                    var stockinfo1 = _stockService.StockInfoService.Repository.QueryFirst(x => x.PalletCode == generate.PalletCode);
                    if (stockinfo1 == null)
                    {
                        var stock = new Dt_StockInfo
                        {
                            PalletCode = generate.PalletCode,
                            IsFull = true,
                            StockStatus = StockStatusEmun.等待入库.ObjToInt(),
                            Creater = "WMS",
                            CreateDate = DateTime.Now,
                            MaterialType = 2,
                            Materialweight = 0,
                        };
                        _stockService.StockInfoService.Repository.AddData(stock);
                    }
                }
                // Read again, so that a row created just above is found.
                var stockinfo = _stockService.StockInfoService.Repository.QueryFirst(x => x.PalletCode == generate.PalletCode);
                if (stockinfo != null)
                {
                    var stationLocation = _basicService.LocationInfoService.GetLocationplatform(generate.SourceAddress);
                    // The location type follows the material. MaterialType 1, or MaterialType 0 at
                    // one particular station, gives 11. Any other MaterialType 0 gives 10. Every
                    // other type, such as 2, keeps 9.
                    int locationType = 9;
                    if (stockinfo.MaterialType == 1 || (generate.SourceAddress == "R01-003-041-001-01" && stockinfo.MaterialType == 0))
                    {
                        locationType = 11;
                    }
                    else if (stockinfo.MaterialType == 0)
                    {
                        locationType = 10;
                    }
                    // stationLocation.RoadwayNo is read here before stationLocation is checked for
                    // null, so a station that is unknown throws and the catch handles it.
                    var locationEnd = _basicService.LocationInfoService.GetLocation(stationLocation.RoadwayNo, locationType);

                    // Both the target location and the station location must be known to build the
                    // task.
                    if (locationEnd != null && stationLocation != null)
                    {
                        var inboundTask = new Dt_Task
                        {
                            PalletCode = generate.PalletCode,
                            TaskNum = BaseDal.GetTaskNum("SeqTaskNum"),
                            Roadway = locationEnd.RoadwayNo,                  //巷道号
                            TaskType = TaskTypeEnum.Inbound.ObjToInt(),   //入库
                            TaskStatus = InTaskStatusEnum.新建.ObjToInt(),    //新建
                            SourceAddress = stationLocation.LocationCode,        //起始位置
                            TargetAddress = locationEnd.LocationCode,     //目标位置
                            CurrentAddress = stationLocation.LocationCode,       //当前位置
                            NextAddress = locationEnd.LocationCode,
                            Grade = 1,
                            Depth = locationEnd.Depth,
                            Creater = "WMS",
                            CreateDate = DateTime.Now
                        };

                        // Adding the task and updating the location are committed together.
                        _unitOfWorkManage.BeginTran();
                        // Only a Free target is locked. A station of LocationType 5 makes it
                        // PalletLock, and any other station makes it Lock. A target in any other
                        // status keeps that status.
                        if (locationEnd.LocationStatus == LocationStatusEnum.Free.ObjToInt())
                        {
                            locationEnd.LocationStatus = stationLocation.LocationType == 5 ? LocationStatusEnum.PalletLock.ObjToInt() : LocationStatusEnum.Lock.ObjToInt();
                        }
                        BaseDal.AddData(inboundTask);                                //添加入库任务
                        _basicService.LocationInfoService.UpdateData(locationEnd);         //更新货位状态等信息
                        _unitOfWorkManage.CommitTran();

                        // The new task is returned as the reply's data.
                        return WebResponseContent.Instance.OK(null, inboundTask);
                    }
                    else
                    {
                        return WebResponseContent.Instance.Error($"未找到对应的起点:{generate.SourceAddress},或终点{stationLocation.RoadwayNo}，信息");
                    }
                }
                else
                {
                    return WebResponseContent.Instance.Error("组盘，请核对托盘号:" + generate.PalletCode);
                }
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error("生成入库任务出错，出错信息:" + ex.Message);

            }
        }

        public WebResponseContent Queryinventory3(ITaskService.GenerateInv generate)
        {
            try
            {
                // The first two characters of the code select the inbound order by UpperOrderNo.
                // For example, "AB12345678#7" looks up "AB".
                var result = generate.PalletCode.Substring(0, 2);
                var inboundOrder = _inboundService.InbounOrderService.Repository.QueryFirst(x => x.UpperOrderNo == result);
                // An existing stock row makes the call return OK without any change.
                var stockInfo = _stockService.StockInfoService.Repository.QueryFirst(x => x.PalletCode == generate.PalletCode);
                if (inboundOrder != null)
                {

                    if (stockInfo == null)
                    {
                        var stock = new Dt_StockInfo
                        {
                            PalletCode = generate.PalletCode,
                            IsFull = true,
                            StockStatus = StockStatusEmun.等待入库.ObjToInt(),
                            Creater = "WMS",
                            CreateDate = DateTime.Now,
                            MaterialType = 0,
                            Materialweight = 0,
                        };
                        // The stock row and its detail are added in one transaction.
                        _unitOfWorkManage.BeginTran();
                        _stockService.StockInfoService.Repository.AddData(stock);
                        // Characters 2 to 9 form the batch, and the text after the first '#' forms
                        // the serial. "AB12345678#7" gives batch "12345678" and serial "7". A code
                        // shorter than ten characters, or one without '#', throws into the catch
                        // below.
                        var stockbatch = generate.PalletCode.Substring(2, 8);
                        var stockSerial = generate.PalletCode.Split("#")[1];
                        // Read back to get the Id of the row just added, which the detail needs as
                        // its StockId.
                        var stockinfo = _stockService.StockInfoService.Repository.QueryFirst(x => x.PalletCode == generate.PalletCode);
                        // One detail per pallet, with quantity 1. MaterielName holds the order
                        // number and OrderNo holds the full pallet code.
                        var stockdetails = new Dt_StockInfoDetail
                        {
                            StockId = stockinfo.Id,
                            MaterielCode = result,
                            MaterielName = inboundOrder.OrderNo,
                            OrderNo = generate.PalletCode,
                            BatchNo = stockbatch,
                            SerialNumber = stockSerial,
                            StockQuantity = 1,
                            OutboundQuantity = 1,
                            Status = StockStatusEmun.等待入库.ObjToInt(),
                            Creater = "WMS",
                            CreateDate = DateTime.Now,
                        };
                        _stockService.StockInfoDetailService.AddData(stockdetails);
                        _unitOfWorkManage.CommitTran();
                        return WebResponseContent.Instance.OK();
                    }
                    else
                    {
                        return WebResponseContent.Instance.OK();
                    }
                }
                else
                {
                    return WebResponseContent.Instance.Error("未找到该类型的解析");
                }
            }
            catch (Exception)
            {
                // Rolls back an open transaction and rethrows.
                _unitOfWorkManage.RollbackTran();
                throw;
            }

        }
        public WebResponseContent Queryinventory2(ITaskService.GenerateInv generate)
        {
            try
            {
                // Only a pallet with no stock row is registered. A pallet that is already known
                // gives an error.
                var stockInfo = _stockService.StockInfoService.Repository.QueryFirst(x => x.PalletCode == generate.PalletCode);
                if (stockInfo == null)
                {
                    // The code has four '*' parts: order key, batch, serial and quantity. For
                    // example, "M1*XY12345678*S9*2.5" looks up order "M1", stores batch
                    // "XY12345678" and serial "S9", and uses 2.5 as both weight and quantity.
                    var targetCodes = generate.PalletCode.Split("*");
                    if (targetCodes.Length == 4)
                    {
                        // The first part selects the inbound order by UpperOrderNo.
                        var inboundOrder = _inboundService.InbounOrderService.Repository.QueryFirst(x => x.UpperOrderNo == targetCodes[0]);
                        // OrderType 1 registers MaterialType 0, and OrderType 2 registers
                        // MaterialType 1. Any other order type gives an error, and nothing is
                        // written.
                        if (inboundOrder.OrderType == 1)
                        {
                            var stock = new Dt_StockInfo
                            {
                                PalletCode = generate.PalletCode,
                                IsFull = true,
                                StockStatus = StockStatusEmun.等待入库.ObjToInt(),
                                Creater = "WMS",
                                CreateDate = DateTime.Now,
                                MaterialType = 0,
                                Materialweight = decimal.Parse(targetCodes[3]),
                            };
                            _unitOfWorkManage.BeginTran();
                            _stockService.StockInfoService.Repository.AddData(stock);
                            // Read back for the Id of the new row.
                            var stockinfo = _stockService.StockInfoService.Repository.QueryFirst(x => x.PalletCode == generate.PalletCode);
                            // Characters 2 to 9 of the batch part look up a second order, whose
                            // OrderNo becomes BatchNoName. "XY12345678" looks up "12345678".
                            var batchnos = targetCodes[1].Substring(2, 8);

                            var batchOrder = _inboundService.InbounOrderService.Repository.QueryFirst(x => x.UpperOrderNo == batchnos);
                            var stockdetails = new Dt_StockInfoDetail
                            {
                                StockId = stockinfo.Id,
                                MaterielCode = inboundOrder.UpperOrderNo,
                                MaterielName = inboundOrder.OrderName,
                                OrderNo = inboundOrder.OrderNo,
                                BatchNo = targetCodes[1],
                                BatchNoName = batchOrder.OrderNo,
                                SerialNumber = targetCodes[2],
                                StockQuantity = decimal.Parse(targetCodes[3]),
                                OutboundQuantity = 1,
                                Status = StockStatusEmun.等待入库.ObjToInt(),
                                Creater = "WMS",
                                CreateDate = DateTime.Now,
                            };
                            _stockService.StockInfoDetailService.AddData(stockdetails);
                            _unitOfWorkManage.CommitTran();

                            // The reply data tells the caller how full lane 2 is: 1 when fewer
                            // than 50 depth-1 locations are Free, and 3 otherwise.
                            var freeLocations = _basicService.LocationInfoService.Repository.QueryData(x => x.RoadwayNo == "2" && x.LocationStatus == (int)LocationStatusEnum.Free && x.Depth == 1);
                            if (freeLocations.Count < 50)
                            {
                                return WebResponseContent.Instance.OK(null, 1);
                            }
                            else
                            {
                                return WebResponseContent.Instance.OK(null, 3);
                            }
                        }
                        else if (inboundOrder.OrderType == 2)
                        {
                            var stock = new Dt_StockInfo
                            {
                                PalletCode = generate.PalletCode,
                                IsFull = true,
                                StockStatus = StockStatusEmun.等待入库.ObjToInt(),
                                Creater = "WMS",
                                CreateDate = DateTime.Now,
                                MaterialType = 1,
                                Materialweight = decimal.Parse(targetCodes[3]),
                            };
                            _unitOfWorkManage.BeginTran();
                            _stockService.StockInfoService.Repository.AddData(stock);
                            var stockinfo = _stockService.StockInfoService.Repository.QueryFirst(x => x.PalletCode == generate.PalletCode);
                            var stockdetails = new Dt_StockInfoDetail
                            {
                                StockId = stockinfo.Id,
                                MaterielCode = inboundOrder.UpperOrderNo,
                                MaterielName = inboundOrder.OrderName,
                                OrderNo = inboundOrder.OrderNo,
                                BatchNo = targetCodes[1],
                                BatchNoName = "",
                                SerialNumber = targetCodes[2],
                                StockQuantity = decimal.Parse(targetCodes[3]),
                                OutboundQuantity = 1,
                                Status = StockStatusEmun.等待入库.ObjToInt(),
                                Creater = "WMS",
                                CreateDate = DateTime.Now,
                            };
                            _stockService.StockInfoDetailService.AddData(stockdetails);
                            _unitOfWorkManage.CommitTran();

                            // OrderType 2 always replies 1, without counting locations.
                            return WebResponseContent.Instance.OK(null, 1);

                        }
                        else
                        {
                            return WebResponseContent.Instance.Error("未找到条码解析，条码信息：" + generate.PalletCode);
                        }

                    }
                    else
                    {
                        // Any number of parts other than four is rejected.
                        return WebResponseContent.Instance.Error("解析的托盘条码长度不足4,条码信息：" + generate.PalletCode);
                    }
                }
                else
                {
                    return WebResponseContent.Instance.Error("已有库存，入库失败：" + generate.PalletCode);
                }
            }
            catch (Exception ex)
            {
                // Rolls back and turns the exception into an error reply instead of rethrowing it.
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error("系统巷道入库接口解析错误：错误：" + ex.Message);
            }
        }
        public WebResponseContent Queryinventory(ITaskService.GenerateInv generate)
        {
            try
            {
                // The first two characters decide the path. "B-" codes are registered on their
                // own, and every other code needs an inbound order whose UpperOrderNo is that
                // prefix.
                var result = generate.PalletCode.Substring(0, 2);
                if (result == "B-")
                {
                    var stockinfo1 = _stockService.StockInfoService.Repository.QueryFirst(x => x.PalletCode == generate.PalletCode);
                    if (stockinfo1 == null)
                    {
                        // A "B-" pallet is MaterialType 1. It gets one detail with quantity 1,
                        // whose code, name, order, batch and serial fields all hold the full
                        // pallet code.
                        var stock = new Dt_StockInfo
                        {
                            PalletCode = generate.PalletCode,
                            IsFull = true,
                            StockStatus = StockStatusEmun.等待入库.ObjToInt(),
                            Creater = "WMS",
                            CreateDate = DateTime.Now,
                            MaterialType = 1,
                            Materialweight = 0,
                        };
                        _unitOfWorkManage.BeginTran();
                        _stockService.StockInfoService.Repository.AddData(stock);
                        var stockbatch = generate.PalletCode.Substring(2, 8);
                        var stockSerial = generate.PalletCode.Split("#")[1];
                        var stockinfo = _stockService.StockInfoService.Repository.QueryFirst(x => x.PalletCode == generate.PalletCode);
                        var stockdetails = new Dt_StockInfoDetail
                        {
                            StockId = stockinfo.Id,
                            MaterielCode = stockinfo.PalletCode,
                            MaterielName = stockinfo.PalletCode,
                            OrderNo = stockinfo.PalletCode,
                            BatchNo = stockinfo.PalletCode,
                            SerialNumber = stockinfo.PalletCode,
                            StockQuantity = 1,
                            OutboundQuantity = 1,
                            Status = StockStatusEmun.等待入库.ObjToInt(),
                            Creater = "WMS",
                            CreateDate = DateTime.Now,
                        };
                        _stockService.StockInfoDetailService.AddData(stockdetails);
                        _unitOfWorkManage.CommitTran();

                        // Data 1 is returned for a newly registered "B-" pallet.
                        return WebResponseContent.Instance.OK(null, 1);
                    }
                    else
                    {
                        // A pallet that is already registered is accepted again only while its
                        // status is still 等待入库.
                        if (stockinfo1.StockStatus == StockStatusEmun.等待入库.ObjToInt())
                        {
                            return WebResponseContent.Instance.OK(null, 1);
                        }
                        else
                        {
                            return WebResponseContent.Instance.Error(null);
                        }
                    }
                }

                var inboundOrder = _inboundService.InbounOrderService.Repository.QueryFirst(x => x.UpperOrderNo == result);
                var stockinfo2 = _stockService.StockInfoService.Repository.QueryFirst(x => x.PalletCode == generate.PalletCode);
                // Counts the Free LocationType 10 locations in lane "2". The count is taken before
                // any write and used for the reply below.
                var freeLocations = _basicService.LocationInfoService.Repository.QueryData(x => x.RoadwayNo == "2" && x.LocationStatus == (int)LocationStatusEnum.Free && x.LocationType == 10);
                if (inboundOrder != null)
                {
                    if (stockinfo2 == null)
                    {
                        var stock = new Dt_StockInfo
                        {
                            PalletCode = generate.PalletCode,
                            IsFull = true,
                            StockStatus = StockStatusEmun.等待入库.ObjToInt(),
                            Creater = "WMS",
                            CreateDate = DateTime.Now,
                            MaterialType = 0,
                            Materialweight = 0,
                        };
                        // The same registration as in Queryinventory3, with MaterialType 0, one
                        // detail of quantity 1, batch from characters 2 to 9 and serial after '#'.
                        _unitOfWorkManage.BeginTran();
                        _stockService.StockInfoService.Repository.AddData(stock);
                        var stockbatch = generate.PalletCode.Substring(2, 8);
                        var stockSerial = generate.PalletCode.Split("#")[1];
                        var stockinfo = _stockService.StockInfoService.Repository.QueryFirst(x => x.PalletCode == generate.PalletCode);
                        var stockdetails = new Dt_StockInfoDetail
                        {
                            StockId = stockinfo.Id,
                            MaterielCode = result,
                            MaterielName = inboundOrder.OrderNo,
                            OrderNo = generate.PalletCode,
                            BatchNo = stockbatch,
                            SerialNumber = stockSerial,
                            StockQuantity = 1,
                            OutboundQuantity = 1,
                            Status = StockStatusEmun.等待入库.ObjToInt(),
                            Creater = "WMS",
                            CreateDate = DateTime.Now,
                        };
                        _stockService.StockInfoDetailService.AddData(stockdetails);
                        _unitOfWorkManage.CommitTran();
                        // More than 40 free locations replies 3, otherwise 1. So 41 gives 3 and 40
                        // gives 1.
                        if (freeLocations.Count > 40)
                        {
                            return WebResponseContent.Instance.OK(null, 3);
                        }
                        else
                        {
                            return WebResponseContent.Instance.OK(null, 1);
                        }
                    }
                    else
                    {
                        // A known pallet still waiting for inbound gets the same 3-or-1 reply. Any
                        // other status gives an error with no message.
                        if (stockinfo2.StockStatus == StockStatusEmun.等待入库.ObjToInt())
                        {
                            if (freeLocations.Count > 40)
                            {
                                return WebResponseContent.Instance.OK(null, 3);
                            }
                            else
                            {
                                return WebResponseContent.Instance.OK(null, 1);
                            }
                        }
                        else
                        {
                            return WebResponseContent.Instance.Error(null);
                        }
                    }
                }
                else
                {
                    return WebResponseContent.Instance.Error("未找到该类型的解析");
                }
            }
            catch (Exception)
            {
                _unitOfWorkManage.RollbackTran();
                throw;
            }
        }

        //查询2巷道空闲托盘货位是否少于20
        public WebResponseContent PalletQueryinventory()
        {
            // Counts the Free LocationType 9 locations in lane "2". Fewer than 20 replies 1,
            // otherwise 3, so 19 gives 1 and 20 gives 3.
            var freeLocations = _basicService.LocationInfoService.Repository.QueryData(x => x.RoadwayNo == "2" && x.LocationStatus == (int)LocationStatusEnum.Free && x.LocationType == 9);
            if (freeLocations.Count < 20)
            {
                return WebResponseContent.Instance.OK(null, 1);
            }
            else
            {
                return WebResponseContent.Instance.OK(null, 3);
            }
        }
        /// <summary>
        /// 获取出库任务
        /// </summary>
        /// <returns></returns>
        public List<Dt_Task> GetTasks(List<Dt_StockInfo> stockInfos)
        {
            // Builds outbound tasks in memory and does not save them.
            List<Dt_Task> tasks = new List<Dt_Task>();
            //根据托盘Code查对应的货位起始位置
            for (int i = 0; i < stockInfos.Count; i++)
            {
                //根据托货位查对应的货位信息拿到巷道对应出
                var stockInfo = stockInfos[i];
                // Null entries are skipped, and so are pallets whose lane has no roadway record,
                // so the result can be shorter than the input list.
                if (stockInfo != null)
                {
                    var locationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == stockInfo.LocationCode);
                    //巷道口的站台编号
                    var roadWayInfo = _basicService.RoadwayInfoService.Repository.QueryFirst(x => x.RoadwayNo == locationInfo.RoadwayNo);
                    //生成对应的任务
                    if (roadWayInfo != null)
                    {
                        // The task runs from the pallet's location to the roadway's
                        // OutStationCode, with OutSCStationCode as the next stop. It carries the
                        // location's depth, which is used later for sorting. Each task draws a
                        // number from the "SeqTaskNum" sequence when it is built.
                        var task = new Dt_Task
                        {
                            CurrentAddress = stockInfo.LocationCode,
                            Grade = 0,
                            PalletCode = stockInfo.PalletCode,
                            NextAddress = roadWayInfo.OutSCStationCode,
                            Roadway = locationInfo.RoadwayNo,
                            SourceAddress = stockInfo.LocationCode,
                            TargetAddress = roadWayInfo.OutStationCode,
                            TaskStatus = OutTaskStatusEnum.新建.ObjToInt(),
                            TaskType = TaskTypeEnum.Outbound.ObjToInt(),
                            Depth = locationInfo.Depth,
                            TaskNum = BaseDal.GetTaskNum("SeqTaskNum")
                        };

                        tasks.Add(task);
                    }
                }
            }
            return tasks;
        }
        /// <summary>
        /// 出库任务数据处理（通用]）
        /// </summary>
        /// <param name="orderDetailId"></param>
        /// <param name="stockSelectViews"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public (List<Dt_Task>, List<Dt_StockInfo>?, List<Dt_OutboundOrderDetail>?, List<Dt_OutStockLockInfo>?, List<Dt_LocationInfo>?) OutboundTaskDataHandle(int orderDetailId, List<StockSelectViewDTO> stockSelectViews)
        {
            var tasks = new List<Dt_Task>();
            // The order detail must exist, or the method throws.
            var orderDetail = _outboundService.OutboundOrderDetailService.Repository.QueryFirst(x => x.Id == orderDetailId);
            if (orderDetail == null)
            {
                throw new Exception("未找到出库单明细信息");
            }
            // The selected usable quantity may not exceed what is still unlocked. An order of 10
            // with 4 already locked allows at most 6.
            if (stockSelectViews.Sum(x => x.UseableQuantity) > orderDetail.OrderQuantity - orderDetail.LockQuantity)
            {
                throw new Exception("选择数量超出单据数量");
            }
            List<Dt_StockInfo>? stockInfos = null;
            Dt_OutboundOrderDetail? outboundOrderDetail = null;
            List<Dt_OutStockLockInfo>? outStockLockInfos = null;
            List<Dt_LocationInfo>? locationInfos = null;
            // A detail in Wait has stock assigned now. A detail in any other status has its tasks
            // rebuilt from its existing lock records.
            if (orderDetail.OrderDetailStatus == (int)OrderDetailStatusEnum.Wait)
            {
                //分配库存
                var Result = _outboundService.OutboundOrderDetailService.AssignStockOutbound(orderDetail, stockSelectViews);
                // AssignStockOutbound returns stock, the order detail, lock records and locations.
                // When it returns no stock, the method throws.
                if (Result.Item1 != null && Result.Item1.Count > 0)
                {
                    //生成出库任务
                    tasks = GetTasks(Result.Item1);

                    //修改订单信息为部分锁定
                    Result.Item2.OrderDetailStatus = (int)OrderDetailStatusEnum.AssignOver;
                    // The detail becomes AssignOver and every lock record becomes UnAdjust. These
                    // objects are only changed here, and they are returned for the caller to pass
                    // on.
                    Result.Item3.ForEach(x => x.Status = (int)OutStockStatus.UnAdjust);

                    stockInfos = Result.Item1;
                    outboundOrderDetail = Result.Item2;
                    outStockLockInfos = Result.Item3;
                    locationInfos = Result.Item4;
                }
                else
                {
                    throw new Exception("无库存");
                }
            }
            else
            {
                // Tasks come from the distinct pallet codes of the existing lock records. The
                // other four results stay null.
                var outStockLockInfo = _outboundService.OutboundStockLockInfoService.GetByOrderDetailId(orderDetail.Id);
                if (outStockLockInfo != null && outStockLockInfo.Count > 0)
                {
                    var stockInfos2 = _stockService.StockInfoService.Repository.GetStockInfosByPalletCodes(outStockLockInfo.Select(x => x.PalletCode).Distinct().ToList());
                    tasks = GetTasks(stockInfos2);
                }
            }
            // The single order detail is wrapped in a list, or null is returned when none was
            // assigned.
            return (tasks, stockInfos, outboundOrderDetail != null ? new List<Dt_OutboundOrderDetail>() { outboundOrderDetail } : null, outStockLockInfos, locationInfos);
        }
        /// <summary>
        /// 出库任务生成（手动出库）
        /// </summary>
        /// <param name="orderDetailId"></param>
        /// <param name="stockSelectViews"></param>
        public WebResponseContent GenerateOutboundTask(int orderDetailId, List<StockSelectViewDTO> stockSelectViews)
        {
            try
            {
                //生成出库任务
                var Result = OutboundTaskDataHandle(orderDetailId, stockSelectViews);

                //出库库存分配业务 - 锁定库存
                return GenerateOutboundTaskDataUpdate(Result.Item1, Result.Item2, Result.Item3, 
                    Result.Item4, Result.Item5);
            }
            catch (Exception ex)
            {
                // Any exception from the data handling, such as no stock or a quantity that is too
                // large, becomes an error reply.
                return WebResponseContent.Instance.Error(ex.Message);
            }
        }
        /// <summary>
        /// 出库任务生成（系统任务出库）
        /// </summary>
        /// <returns></returns>
        public WebResponseContent GenerateOutboundTaskDataUpdate(List<Dt_Task> tasks, List<Dt_StockInfo>? stockInfos=null, List<Dt_OutboundOrderDetail>? outboundOrderDetails=null,List<Dt_OutStockLockInfo>? outStockLockInfos=null, List<Dt_LocationInfo>? locationInfos=null)
        {
            try
            {
                WebResponseContent responseContent = new WebResponseContent();
                //出库搬运任务生成
                _unitOfWorkManage.BeginTran();
                // Tasks are sorted by Depth in ascending order, so depths 2, 1, 2 are handled as
                // 1, 2, 2, with the original order kept within each depth.
                responseContent = RelocationTasks(tasks.OrderBy(x => x.Depth).ToList());
                // The tasks stay in this transaction until the commit below, so a failed stock
                // lock rolls them back with it.
                if (!responseContent.Status)
                {
                    _unitOfWorkManage.RollbackTran();
                    return responseContent;
                }

                // When all four lists are present, LockOutboundStockDataUpdate locks the stock,
                // details, lock records and locations with Lock status, and its reply decides
                // between commit and rollback.
                if (stockInfos != null && outboundOrderDetails != null && outStockLockInfos != null && locationInfos != null)
                {
                    //出库库存分配业务 - 锁定库存
                    var response2 = _outboundService.OutboundOrderDetailService.LockOutboundStockDataUpdate(stockInfos,outboundOrderDetails,outStockLockInfos,locationInfos,LocationStatusEnum.Lock, tasks);
                    if (response2.Status)
                    {
                        _unitOfWorkManage.CommitTran();
                    }
                    else
                    {
                        _unitOfWorkManage.RollbackTran();

                    }
                    return response2;
                }
                else
                {
                    // Without those lists, only the order details, if there are any, are set to
                    // AssignOver before the commit.
                    if (outboundOrderDetails!=null &&outboundOrderDetails.Count > 0)
                    {
                        outboundOrderDetails.ForEach(x => x.OrderDetailStatus = (int)OrderDetailStatusEnum.AssignOver);
                        _outboundService.OutboundOrderDetailService.Repository.UpdateData(outboundOrderDetails);
                    }
                   
                    _unitOfWorkManage.CommitTran();
                    return WebResponseContent.Instance.OK();
                }
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error(ex.Message);
            }

        }
        /// <summary>
        /// 搬运任务生成
        /// </summary>
        /// <returns></returns>
        public WebResponseContent RelocationTasks(List<Dt_Task> task)
        {
            // Adds each task with the location locks its depth situation needs. A failed relocation,
            // a locked front or a missing location returns early, and the later tasks are then not
            // handled.
            WebResponseContent responseContent = new WebResponseContent();
            try
            {
                // This transaction is opened inside the one the caller may already hold.
                _unitOfWorkManage.BeginTran();
                for (int i = 0; i < task.Count; i++)
                {
                    // The source location must match both the code and the lane of the task.
                    var locationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == task[i].SourceAddress && x.RoadwayNo == task[i].Roadway);
                    if (locationInfo != null)
                    {
                        #region 判断是否为深库位
                        // isDepth returns the front location and its status, or null with Free
                        // when there is no front.
                        var Result = isDepth(locationInfo);
                        // isDepth only returns InStock, Free, Lock, PalletLock or Pallet, so this
                        // branch means the front holds goods, either InStock or Pallet.
                        if (Result.Item1 != null && Result.Item2 != LocationStatusEnum.Lock.ObjToInt() && Result.Item2 != LocationStatusEnum.PalletLock.ObjToInt() && Result.Item2 != LocationStatusEnum.Free.ObjToInt())
                        {
                            // Counts the tasks in the same list that take from the front location.
                            int count = 0;
                            for (int o = 0; o < task.Count; o++)
                            {
                                if (Result.Item1.LocationCode == task[o].SourceAddress)
                                {
                                    count++;
                                }
                            }
                            // No task in the list empties the front, so RelocationTask moves the
                            // front pallet away and adds this task as well.
                            if (count == 0)
                            {
                                // A failed relocation returns its reply; otherwise the next task of
                                // the list is handled.
                                responseContent = RelocationTask(task[i]);
                                if (!responseContent.Status)
                                {
                                    return responseContent;
                                }
                                continue;
                            }
                            else
                            {
                                // The front goes out in this same list, so this task is simply
                                // added and its location locked.
                                Repository.AddData(task[i]);
                                _basicService.LocationInfoService.UpdateLocationLock(locationInfo, task[i].TaskNum, StockChangeType.Out.ObjToInt(), true);//锁定货位
                                continue;
                            }
                        }
                        // There is no front location: the task is added and its source is locked.
                        if (Result.Item1 == null && Result.Item2 == LocationStatusEnum.Free.ObjToInt())//如果前置没货
                        {
                            Repository.AddData(task[i]);
                            locationInfo.LocationStatus = LocationStatusEnum.Lock.ObjToInt();
                            _basicService.LocationInfoService.UpdateData(locationInfo);
                            responseContent = WebResponseContent.Instance.OK();
                        }
                        // A front exists but is empty: the task is added, the source locked, and
                        // the lock recorded through UpdateLocationLock.
                        if (Result.Item1 != null && Result.Item2 == LocationStatusEnum.Free.ObjToInt())
                        {

                            Repository.AddData(task[i]);//添加任务
                            locationInfo.LocationStatus = LocationStatusEnum.Lock.ObjToInt();//更新原货位状态
                            _basicService.LocationInfoService.UpdateData(locationInfo);
                            _basicService.LocationInfoService.UpdateLocationLock(locationInfo, task[i].TaskNum, StockChangeType.Out.ObjToInt(), false);//锁定货位
                            responseContent = WebResponseContent.Instance.OK();
                            continue;
                        }
                        // A locked front is accepted only when some task takes from it, which
                        // means it is already on its way out.
                        if (Result.Item1 != null && (Result.Item2 == LocationStatusEnum.Lock.ObjToInt() || Result.Item2 == LocationStatusEnum.PalletLock.ObjToInt()))
                        {
                            var frontTask = Repository.QueryFirst(x => x.SourceAddress == Result.Item1.LocationCode);
                            if (frontTask == null)
                            {
                                return WebResponseContent.Instance.Error("货位被锁定不可出库");
                            }
                            Repository.AddData(task[i]);//添加任务
                            locationInfo.LocationStatus = LocationStatusEnum.Lock.ObjToInt();//更新原货位状态
                            _basicService.LocationInfoService.UpdateData(locationInfo);
                            responseContent = WebResponseContent.Instance.OK();
                        }

                        #endregion
                    }
                    else
                    {
                        // A missing location returns an error with the message "任务异常" and stops the
                        // loop without a commit.
                        return WebResponseContent.Instance.Error("任务异常");
                    }
                }
                // Reached only when every task in the list went through.
                _unitOfWorkManage.CommitTran();
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                responseContent = WebResponseContent.Instance.Error(ex.Message);
            }
            return responseContent;
        }


        /// <summary>
        /// 出库任务生成（一个一个生成）
        /// </summary>
        /// <returns></returns>
        public WebResponseContent RelocationTask(Dt_Task task)
        {
            WebResponseContent responseContent = new WebResponseContent();
            try
            {
                // The same code-and-lane match as in RelocationTasks.
                var locationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == task.SourceAddress && x.RoadwayNo == task.Roadway);
                if (locationInfo != null)
                {
                    // The status from before the lock is kept for the Adjust record.
                    int LocationStatus = locationInfo.LocationStatus;
                    //验证深度库位
                    var Result = isDepth(locationInfo);
                    // The front holds goods, so its stock and a detail of that stock must exist
                    // before it can be moved.
                    if (Result.Item1 != null && Result.Item2 == LocationStatusEnum.InStock.ObjToInt())
                    {
                        //查询库位信息
                        var stockInfo = _stockService.StockInfoService.Repository.QueryFirst(x => x.LocationCode == Result.Item1.LocationCode);
                        var batch = _stockService.StockInfoDetailService.Repository.QueryFirst(x => x.StockId == stockInfo.Id);
                        if (stockInfo != null && batch!=null)
                        {
                            // AddRelocationTask picks a free location in the front's lane, adds
                            // the relocation task and this outbound task, and marks the front's
                            // stock RelocationTask.
                            var Results = AddRelocationTask(Result.Item1, stockInfo, task);//创建移库任务
                            
                            // AddRelocationTask returns the relocation task and its target, both
                            // null when no free location was found.
                            if (Results.Item1!=null && Results.Item2!=null)
                            {
                                //锁定原货位
                                _basicService.LocationInfoService.RelocationLock(Result.Item1,Results.Item2,Results.Item1.TaskNum);
                                //更新当前货位状态
                                locationInfo.LocationStatus = LocationStatusEnum.Lock.ObjToInt();
                                // The deep location of the outbound task is locked and saved.
                                _basicService.LocationInfoService.UpdateData(locationInfo);


                                // Logged as an Adjust change with no order number.
                                _recordService.LocationStatusChangeRecordSetvice.AddLocationStatusChangeRecord(locationInfo, LocationStatus, StockChangeType.Adjust.ObjToInt(), "", task.TaskNum);//货位动作记录
                                return WebResponseContent.Instance.OK();
                            }
                            else
                            {
                                return WebResponseContent.Instance.Error("移库任务生成失败");
                            }


                        }
                        return WebResponseContent.Instance.Error("未找到库存信息");



                    }
                    // The front holds an empty pallet, so only its stock row is needed and no
                    // detail.
                    if (Result.Item1 != null && Result.Item2 == LocationStatusEnum.Pallet.ObjToInt())
                    {
                        //查询库位信息
                        var stockInfo = _stockService.StockInfoService.Repository.QueryFirst(x => x.LocationCode == Result.Item1.LocationCode);
                        if (stockInfo != null)
                        {
                            var Results = AddRelocationTask(Result.Item1, stockInfo, task);//创建移库任务

                            if (Results.Item1 != null && Results.Item2 != null)
                            {
                                //锁定原货位
                                _basicService.LocationInfoService.RelocationLock(Result.Item1, Results.Item2, Results.Item1.TaskNum);
                                //更新当前货位状态
                                locationInfo.LocationStatus = LocationStatusEnum.Lock.ObjToInt();
                                _basicService.LocationInfoService.UpdateData(locationInfo);


                                _recordService.LocationStatusChangeRecordSetvice.AddLocationStatusChangeRecord(locationInfo, LocationStatus, StockChangeType.Adjust.ObjToInt(), "", task.TaskNum);//货位动作记录
                                return WebResponseContent.Instance.OK();
                            }
                            else
                            {
                                return WebResponseContent.Instance.Error("移库任务生成失败");
                            }


                        }
                        return WebResponseContent.Instance.Error("未找到库存信息");




                    }
                    // Any other front situation, including no front at all, ends as an error.
                    responseContent = WebResponseContent.Instance.Error("异常");
                }
                else
                {
                    responseContent = WebResponseContent.Instance.Error("任务信息异常");
                }
            }
            catch (Exception ex)
            {
                responseContent = WebResponseContent.Instance.Error(ex.Message);
            }
            return responseContent;
        }
        /// <summary>
        /// 巷道是否可取货
        /// </summary>
        /// <param name="TaskNum"></param>
        /// <param name="SourceAddress"></param>
        /// <returns></returns>
        public WebResponseContent IsRelocations(int TaskNum, string SourceAddress)
        {
            try
            {
                List<Dt_LocationInfo> dt_LocationInfos = new List<Dt_LocationInfo>();
                // The task must exist, but only its presence is checked.
                var taskInfo = Repository.QueryFirst(x => x.TaskNum == TaskNum);
                if (taskInfo == null)
                {
                    return WebResponseContent.Instance.Error($"未找到该任务信息，任务号：{TaskNum}");
                }
                // The code is split on '-'. Part 1 "001" becomes "002" and "004" becomes "003",
                // any other value is rejected, and part 4 becomes "01". For example, "X-004-Y-Z-W"
                // gives "X-003-Y-Z-01". A code with fewer than five parts throws.
                var codeParts = SourceAddress.Split("-");
                if (codeParts[1] == "001")
                {
                    codeParts[1] = "002";

                }
                else if (codeParts[1] == "004")
                {
                    codeParts[1] = "003";
                }
                else
                {
                    return WebResponseContent.Instance.Error("货位解析失败，货位编号：" + SourceAddress);
                }
                codeParts[4] = "01";
                var LocationCode = String.Join("-", codeParts);
                // The location built from that code must exist.
                var location = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == LocationCode);
                if (location == null)
                {
                    return WebResponseContent.Instance.Error($"未找到该货位信息,货位编号:{LocationCode}");

                }
                // A Free front location is empty, so the far location can be picked up
                // directly.
                if (location.LocationStatus == LocationStatusEnum.Free.ObjToInt())
                {
                    return WebResponseContent.Instance.OK();
                }

                // A location that is not Free must have its stock row.
                var stockInfo = _stockService.StockInfoService.Repository.QueryFirst(x => x.LocationCode == LocationCode);
                if (stockInfo == null)
                {
                    return WebResponseContent.Instance.Error("未找到该货位的库存信息,货位编号:" + LocationCode);
                }

                // A LocationType of 2 searches the same lane for a type 11 target, and any other
                // type searches for a type 9 target.
                int locationType = 9;
                if (location.LocationType == 2)
                {
                    locationType = 11;
                }
                var location1 = _basicService.LocationInfoService.GetLocation(location.RoadwayNo, locationType);

                if (location1 != null)
                {
                    // The 移库多 task is built with grade 2 and a sequence number, and it is returned
                    // as the reply's data. It is not added to the task table here.
                    var task = new Dt_Task
                    {
                        PalletCode = stockInfo.PalletCode,
                        Roadway = location.RoadwayNo,                  //巷道号
                        TaskType = TaskTypeEnum.移库多.ObjToInt(),
                        TaskStatus = OutTaskStatusEnum.新建.ObjToInt(),    //新建
                        SourceAddress = location.LocationCode,        //起始位置
                        TargetAddress = location1.LocationCode,     //目标位置
                        CurrentAddress = location.LocationCode,       //当前位置
                        NextAddress = location1.LocationCode,
                        Grade = 2,
                        Creater = "WMS",
                        CreateDate = DateTime.Now
                    };
                    task.TaskNum = BaseDal.GetTaskNum("SeqTaskNum");
                    _unitOfWorkManage.BeginTran();
                    // InStock puts both locations in Lock, and Pallet puts both in PalletLock. Any
                    // other status leaves both unchanged, but they are still saved.
                    if (location.LocationStatus == LocationStatusEnum.InStock.ObjToInt())
                    {
                        location.LocationStatus = LocationStatusEnum.Lock.ObjToInt();  //满
                        location1.LocationStatus = LocationStatusEnum.Lock.ObjToInt(); //空
                    }
                    else if (location.LocationStatus == LocationStatusEnum.Pallet.ObjToInt())
                    {
                        location.LocationStatus = LocationStatusEnum.PalletLock.ObjToInt();  //满
                        location1.LocationStatus = LocationStatusEnum.PalletLock.ObjToInt(); //空
                    }

                    dt_LocationInfos.Add(location1);
                    dt_LocationInfos.Add(location);
                    _basicService.LocationInfoService.UpdateData(dt_LocationInfos);

                    _unitOfWorkManage.CommitTran();
                    return WebResponseContent.Instance.OK(null, task);
                }
                // No target of the wanted type was found in the lane.
                return WebResponseContent.Instance.Error("未找到巷道内可移库的货位");
            }
            catch (Exception)
            {
                _unitOfWorkManage.RollbackTran();
                throw;
            }
        }

        /// <summary>
        /// 立库空托出库信息生成
        /// </summary>
        /// <param name="generate"></param>
        /// <returns></returns>
        public WebResponseContent Empty_outbound(ITaskService.GenerateInv generate)
        {
            try
            {
                // Any task already heading for this station blocks a second one.
                var task = Repository.QueryFirst(x => x.TargetAddress == generate.SourceAddress);
                if (task == null)
                {
                    // Lane "1" serves only one station, and every other station draws from lane
                    // "2".
                    string RoadwayNo = "1";
                    if (generate.SourceAddress != "R01-002-041-001-01")
                    {
                        RoadwayNo = "2";
                    }
                    // The first location in the lane marked Pallet is taken.
                    var locationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.RoadwayNo == RoadwayNo && x.LocationStatus == LocationStatusEnum.Pallet.ObjToInt()); //寻找已入库的托盘信息
                    if (locationInfo != null)
                    {
                        var stockInfo = _stockService.StockInfoService.Repository.QueryFirst(x => x.LocationCode == locationInfo.LocationCode);
                        // That location's stock must be MaterialType 2.
                        if (stockInfo != null && stockInfo.MaterialType == 2)
                        {
                            var stationLocation = _basicService.LocationInfoService.GetLocationplatform(generate.SourceAddress);
                            if (stationLocation != null)
                            {
                                // PalletCodequantity is Materialweight cut down to an int, so 3.9
                                // becomes 3.
                                var task1 = new Dt_Task
                                {
                                    PalletCode = stockInfo.PalletCode,
                                    TaskNum = BaseDal.GetTaskNum("SeqTaskNum"),
                                    Roadway = locationInfo.RoadwayNo,                  //巷道号
                                    TaskType = TaskTypeEnum.PalletOutbound.ObjToInt(),
                                    TaskStatus = InTaskStatusEnum.新建.ObjToInt(),    //新建
                                    SourceAddress = locationInfo.LocationCode,        //起始位置
                                    TargetAddress = stationLocation.LocationCode,     //目标位置
                                    CurrentAddress = locationInfo.LocationCode,       //当前位置
                                    NextAddress = stationLocation.LocationCode,
                                    Grade = 1,
                                    Creater = "WMS",
                                    Depth = locationInfo.Depth,
                                    CreateDate = DateTime.Now,
                                    PalletCodequantity = (int)stockInfo.Materialweight
                                };
                                _unitOfWorkManage.BeginTran();
                                // The stock becomes KW_FWCK and gets a remark until the outbound
                                // move is done.
                                stockInfo.StockStatus = (int)StockStatusEmun.KW_FWCK;
                                stockInfo.Remark = "等待堆垛机完成出库任务";
                                // This is always true here, because the location was chosen for
                                // its Pallet status, so it becomes PalletLock.
                                if (locationInfo.LocationStatus == LocationStatusEnum.Pallet.ObjToInt())
                                {
                                    locationInfo.LocationStatus = LocationStatusEnum.PalletLock.ObjToInt();
                                }
                                BaseDal.AddData(task1);
                                _basicService.LocationInfoService.UpdateData(locationInfo);
                                _stockService.StockInfoService.Repository.UpdateData(stockInfo);
                                // The task, the location and the stock are committed together.
                                _unitOfWorkManage.CommitTran();
                                return WebResponseContent.Instance.OK(null, task1);
                            }
                            return WebResponseContent.Instance.Error("未找到站台编号，编号：" + generate.SourceAddress);
                        }
                        return WebResponseContent.Instance.Error("无该库位空托为库存信息，库位编号：" + locationInfo.LocationCode);
                    }
                    return WebResponseContent.Instance.Error("该巷道已无空托盘，巷道号:" + RoadwayNo + "巷道");
                }
                return WebResponseContent.Instance.Error("已有该站台的空托出库任务，站台编号" + generate.SourceAddress);
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error("出库失败，报错信息：" + ex.Message);
            }
        }
        /// <summary>
        /// 原料出库 条数不为0 条
        /// </summary>
        /// <param name="generate"></param>
        /// <returns></returns>
        public WebResponseContent Rawmaterialout(ITaskService.GenerateInv3 generate)
        {
            WebResponseContent response = new WebResponseContent();
            // Selects stock whose pallet code contains the given text and whose MaterialType is 0,
            // oldest CreateDate first, at most outCount rows. With outCount 3 and five matches,
            // the three oldest go out.
            var stockinfo = _stockService.StockInfoService.Repository.QueryData(x => x.PalletCode.Contains(generate.PalletCode) && x.MaterialType == 0)                                                           //查找库存
            .OrderBy(x => x.CreateDate).Take(generate.outCount).ToList();                                                                                                                       //条件查询
            if (stockinfo.Count > 0)
            {
                for (int i = 0; i < stockinfo.Count; i++)
                {
                    var location = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == stockinfo[i].LocationCode);                                                          //货库信息 
                    if (location != null)
                    {
                        // PLCTo is 1 when the requested target is one specific station and 2
                        // otherwise. The actual target is chosen below by lane.
                        var task = new Dt_Task
                        {
                            PalletCode = stockinfo[i].PalletCode,
                            TaskNum = BaseDal.GetTaskNum("SeqTaskNum"),
                            Roadway = location.RoadwayNo,                  //巷道号
                            TaskType = TaskTypeEnum.Outbound.ObjToInt(),
                            TaskStatus = InTaskStatusEnum.新建.ObjToInt(),    //新建
                            SourceAddress = location.LocationCode,//起始位置
                            Grade = 1,
                            Creater = "WMS",
                            Depth = location.Depth,
                            CreateDate = DateTime.Now,
                            PalletCodequantity = (int)stockinfo[i].Materialweight,
                            PLCTo = generate.TargetAddress == "R01-002-041-011-01" ? 1 : 2,
                        };
                        // Pallets in lane "1" go to one station, and pallets in every other lane
                        // go to another.
                        if (location.RoadwayNo == "1")
                        {
                            task.TargetAddress = "R01-002-041-011-01";       //目标位置
                            task.CurrentAddress = location.LocationCode;      //当前位置
                            task.NextAddress = "R01-002-041-011-01";
                        }
                        else
                        {
                            task.TargetAddress = "R02-002-027-011-01";       //目标位置
                            task.CurrentAddress = location.LocationCode;      //当前位置
                            task.NextAddress = "R02-002-027-011-01";
                        }
                        // Each pallet has its own transaction, so earlier pallets stay committed
                        // when a later one fails.
                        _unitOfWorkManage.BeginTran();
                        stockinfo[i].StockStatus = (int)StockStatusEmun.KW_FWCK;
                        stockinfo[i].Remark = "等待堆垛机完成出库任务";
                        if (location.LocationStatus == LocationStatusEnum.InStock.ObjToInt())
                        {
                            location.LocationStatus = LocationStatusEnum.Lock.ObjToInt();
                        }
                        BaseDal.AddData(task);
                        _basicService.LocationInfoService.UpdateData(location);                                                       //更新货库状态
                        // The whole list is passed here on each pass, not just the current pallet.
                        _stockService.StockInfoService.Repository.UpdateData(stockinfo);                                              //更新库存状态
                        _unitOfWorkManage.CommitTran();
                        // The reply is overwritten on every pass, so the caller sees the outcome
                        // of the last pallet only.
                        response = WebResponseContent.Instance.OK(null, task);
                    }
                    else
                    {
                        response = WebResponseContent.Instance.Error("物料信息与货位信息不对，托盘号：" + stockinfo[i].PalletCode);
                    }

                }
                return response;
            }
            return WebResponseContent.Instance.Error("未找到出库的库存信息");
        }
        /// <summary>
        /// 人工手动出库
        /// </summary>
        /// <param name="saveModel"></param>
        /// <returns></returns>
        public WebResponseContent ManualOutbound(SaveModel saveModel)
        {
            try
            {
                List<Dt_StockInfo> dt_StockInfos = new List<Dt_StockInfo>();
                List<Dt_LocationInfo> dt_LocationInfos = new List<Dt_LocationInfo>();
                List<Dt_Task> dt_Tasks = new List<Dt_Task>();
                List<Dt_StockInfoDetail> dt_StockInfoDetail = new List<Dt_StockInfoDetail>();
                // DelKeys hold pallet codes. The first pallet that fails a rule ends the call
                // before anything is written.
                for (int i = 0; i < saveModel.DelKeys.Count; i++)
                {
                    var stockt = _stockService.StockInfoService.Repository.QueryFirst(x => x.PalletCode == saveModel.DelKeys[i].ToString());
                    // Only stock in Storage may go out.
                    if (stockt.StockStatus == (int)StockStatusEmun.Storage)
                    {
                        // MaterialType 0 is refused.
                        if (stockt.MaterialType != 0)
                        {
                            var stockdetails = _stockService.StockInfoDetailService.Repository.QueryFirst(x => x.StockId == stockt.Id);
                            stockt.StockStatus = (int)StockStatusEmun.KW_FWCK;
                            // The detail of a MaterialType 2 pallet is left as it is.
                            if (stockt.MaterialType != 2)
                            {
                                stockdetails.Status = (int)StockStatusEmun.KW_FWCK;
                            }
                            var location = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == stockt.LocationCode);
                            // Only lane "1" is allowed. There, InStock becomes Lock and Pallet
                            // becomes PalletLock.
                            if (location.RoadwayNo == "1")
                            {
                                if (location.LocationStatus == LocationStatusEnum.InStock.ObjToInt())
                                {
                                    location.LocationStatus = LocationStatusEnum.Lock.ObjToInt();
                                }
                                else if (location.LocationStatus == LocationStatusEnum.Pallet.ObjToInt())
                                {
                                    location.LocationStatus = LocationStatusEnum.PalletLock.ObjToInt();
                                }
                                // MaterialType 2 goes to one station, and every other type goes to
                                // another.
                                var stationCode = "R01-002-044-001-01";
                                if (stockt.MaterialType == 2)
                                {
                                    stationCode = "R01-002-043-001-01";
                                }
                                var stationLocation = _basicService.LocationInfoService.GetLocationplatform(stationCode);                  //获取巷道口站台
                                var task1 = new Dt_Task
                                {
                                    PalletCode = stockt.PalletCode,
                                    TaskNum = BaseDal.GetTaskNum("SeqTaskNum"),
                                    Roadway = stationLocation.RoadwayNo,                  //巷道号
                                    TaskType = TaskTypeEnum.Outbound.ObjToInt(),
                                    TaskStatus = InTaskStatusEnum.新建.ObjToInt(),    //新建
                                    SourceAddress = location.LocationCode,        //起始位置
                                    TargetAddress = stationLocation.LocationCode,     //目标位置
                                    CurrentAddress = location.LocationCode,       //当前位置
                                    NextAddress = stationLocation.LocationCode,
                                    Grade = 1,
                                    Creater = "WMS",
                                    Depth = location.Depth,
                                    CreateDate = DateTime.Now
                                };
                                dt_StockInfos.Add(stockt);
                                dt_LocationInfos.Add(location); //更新货库状态
                                dt_Tasks.Add(task1);  //添加出库任务
                                // MaterialType 2 is not added to the detail list.
                                if (stockt.MaterialType == 2)
                                {
                                    continue;
                                }
                                dt_StockInfoDetail.Add(stockdetails);
                            }
                            else
                            {
                                return WebResponseContent.Instance.Error("出库失败，只可出库1巷道的托盘和成品");
                            }
                        }
                        else
                        {
                            return WebResponseContent.Instance.Error("出库失败，请不要选择原材料出库");
                        }
                    }
                    else
                    {
                        return WebResponseContent.Instance.Error("出库失败，请选择已入库的库存信息进行出库");
                    }
                }
                // The tasks are posted to ReceiveWMSTask before the transaction starts, even when
                // the list is empty, and the reply is not read.
                HttpHelper.Post<WebResponseContent>(ReceiveWMSTask, dt_Tasks, "下发任务入库");
                _unitOfWorkManage.BeginTran();
                // Stock, details, locations and tasks are saved together when at least one pallet
                // qualified.
                if (dt_StockInfos.Count > 0)
                {
                    _stockService.StockInfoService.Repository.UpdateData(dt_StockInfos);           //更新库存状态
                    _stockService.StockInfoDetailService.Repository.UpdateData(dt_StockInfoDetail); //更新库存状态
                    _basicService.LocationInfoService.Repository.UpdateData(dt_LocationInfos); //更新库存状态
                    BaseDal.AddData(dt_Tasks);  //添加出库任务
                }
                _unitOfWorkManage.CommitTran();
                return WebResponseContent.Instance.OK();
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error("出库失败，报错信息：" + ex.Message);
            }
        }              //手动出库
        /// <summary>
        /// 人工手动出库
        /// </summary>
        /// <param name="saveModel"></param>
        /// <returns></returns>
        public WebResponseContent ManualOutbound2(SaveModel saveModel)
        {
            try
            {
                List<Dt_StockInfo> dt_StockInfos = new List<Dt_StockInfo>();
                List<Dt_LocationInfo> dt_LocationInfos = new List<Dt_LocationInfo>();
                List<Dt_Task> dt_Tasks = new List<Dt_Task>();
                List<Dt_StockInfoDetail> dt_StockInfoDetail = new List<Dt_StockInfoDetail>();

                // Loads, once, all MaterialType 0 stock in Storage, all InStock locations and all
                // details in Storage, then matches each pallet against them in memory.
                var stockinfo = _stockService.StockInfoService.Repository.QueryData(x => x.StockStatus == (int)StockStatusEmun.Storage && x.MaterialType == 0);                                                          //货库信息 
                var locationinfo = _basicService.LocationInfoService.Repository.QueryData(x => x.LocationStatus == LocationStatusEnum.InStock.ObjToInt());                                                          //货库信息 
                var stockDetailinfo = _stockService.StockInfoDetailService.Repository.QueryData(x => x.Status == (int)StockStatusEmun.Storage);

                // DelKeys[0] is a JSON array of pallet codes, for example ["P1","P2"], and
                // DelKeys[1] is the PLCTo number.
                List<string> palletCodes = JsonConvert.DeserializeObject<List<string>>(saveModel.DelKeys[0].ToString());
                foreach (string palletCode in palletCodes)
                {

                    var stockt = stockinfo.FirstOrDefault(x => x.PalletCode == palletCode);
                    // Pallets with no match, no detail or no InStock location are skipped without
                    // an error. The final message counts requested pallets against accepted ones,
                    // for example 5 and 3.
                    if (stockt != null && stockt.StockStatus == (int)StockStatusEmun.Storage)
                    {
                        var stockdetails = stockDetailinfo.FirstOrDefault(x => x.StockId == stockt.Id);
                        if (stockdetails != null)
                        {
                            var location = locationinfo.FirstOrDefault(x => x.LocationCode == stockt.LocationCode);
                            if (location != null)
                            {
                                stockt.StockStatus = (int)StockStatusEmun.KW_FWCK;
                                // This is always true, because only InStock locations were loaded.
                                if (location.LocationStatus == LocationStatusEnum.InStock.ObjToInt())
                                {
                                    location.LocationStatus = LocationStatusEnum.Lock.ObjToInt();
                                }

                                var task1 = new Dt_Task
                                {
                                    PalletCode = stockt.PalletCode,
                                    TaskNum = BaseDal.GetTaskNum("SeqTaskNum"),
                                    Roadway = location.RoadwayNo,                  //巷道号
                                    TaskType = TaskTypeEnum.Outbound.ObjToInt(),
                                    TaskStatus = InTaskStatusEnum.新建.ObjToInt(),    //新建
                                    SourceAddress = location.LocationCode,        //起始位置
                                    Grade = 1,
                                    Creater = "WMS",
                                    Depth = location.Depth,
                                    CreateDate = DateTime.Now,
                                    PLCTo = int.Parse(saveModel.DelKeys[1].ToString()),
                                };
                                // Lane "2" goes to one station, and every other lane goes to
                                // another.
                                if (location.RoadwayNo == "2")
                                {
                                    task1.TargetAddress = "R02-002-027-011-01";       //目标位置
                                    task1.CurrentAddress = location.LocationCode;      //当前位置
                                    task1.NextAddress = "R02-002-027-011-01";
                                }
                                else
                                {
                                    task1.TargetAddress = "R01-002-041-011-01";       //目标位置
                                    task1.CurrentAddress = location.LocationCode;      //当前位置
                                    task1.NextAddress = "R01-002-041-011-01";        //目标位置
                                };
                                dt_StockInfos.Add(stockt);
                                dt_LocationInfos.Add(location); //更新货库状态
                                dt_Tasks.Add(task1);  //添加出库任务
                                dt_StockInfoDetail.Add(stockdetails);
                            }

                        }
                    }
                }
                // Posted before the transaction, as in ManualOutbound.
                HttpHelper.Post<WebResponseContent>(ReceiveWMSTask, dt_Tasks, "下发任务入库");
                _unitOfWorkManage.BeginTran();
                if (dt_StockInfos.Count > 0)
                {
                    _stockService.StockInfoService.Repository.UpdateData(dt_StockInfos);           //更新库存状态
                    _stockService.StockInfoDetailService.Repository.UpdateData(dt_StockInfoDetail); //更新库存状态
                    _basicService.LocationInfoService.Repository.UpdateData(dt_LocationInfos); //更新库存状态
                    BaseDal.AddData(dt_Tasks);  //添加出库任务
                }
                _unitOfWorkManage.CommitTran();
                return WebResponseContent.Instance.OK($"出库成功，出库总数：{palletCodes.Count}，成功数量：{dt_StockInfos.Count}");
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error("出库失败，报错信息：" + ex.Message);
            }
        }              //手动出库

        /// <summary>
        /// 添加搬运任务
        /// </summary>
        /// <param name="location"></param>
        /// <param name="stockInfo"></param>
        /// <returns></returns>
        public (Dt_Task, Dt_LocationInfo) AddRelocationTask(Dt_LocationInfo location, Dt_StockInfo stockInfo, Dt_Task task)
        {
            // AssignLocation picks a target in the same lane. A null result leaves both return
            // values null, and nothing is written.
            Dt_LocationInfo location1 = _basicService.LocationInfoService.AssignLocation(location.RoadwayNo);//适配确认
            Dt_Task task1 = null;
            if (location1 != null)
            {
                #region AddRelocationTask
                // This task, with 手动 status, moves the front pallet to the chosen location.
                task1 = new Dt_Task
                {
                    CurrentAddress = location.LocationCode,
                    Grade = 0,
                    PalletCode = stockInfo.PalletCode,
                    NextAddress = location1.LocationCode,
                    Roadway = location.RoadwayNo,
                    SourceAddress = location.LocationCode,
                    TargetAddress = location1.LocationCode,
                    TaskStatus = InTaskStatusEnum.手动.ObjToInt(),
                    TaskType = TaskTypeEnum.Relocation.ObjToInt(),
                    TaskNum = BaseDal.GetTaskNum("SeqTaskNum")
                };
                #endregion
                // The relocation task is added before the outbound task it clears the way for.
                Repository.AddData(task1);//添加移库任务
                Repository.AddData(task);

                // The moved pallet's stock is marked RelocationTask.
                stockInfo.StockStatus = StockStatusEmun.RelocationTask.ObjToInt();

                _stockService.StockInfoService.UpdateData(stockInfo);

            }
            return (task1, location1);
        }
        /// <summary>
        /// 出库任务生成（批量）
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public WebResponseContent GenerateOutboundTask(int[] keys)
        {
            try
            {
                List<Dt_Task> tasks = new List<Dt_Task>();
                // The same empty selection goes with every id, so the quantity check sums to 0 and
                // fails only if more is locked than was ordered.
                List<StockSelectViewDTO> stockSelectViews = new List<StockSelectViewDTO>();
                List<Dt_StockInfo> stockInfos = new List<Dt_StockInfo>();
                List<Dt_OutboundOrderDetail> outboundOrderDetails = new List<Dt_OutboundOrderDetail>();
                List<Dt_OutStockLockInfo> outStockLockInfos = new List<Dt_OutStockLockInfo>();
                List<Dt_LocationInfo> locationInfos = new List<Dt_LocationInfo>();
                foreach (int orderDetailId in keys)
                {
                    // An exception for any id ends the whole call through the catch below.
                    var Result = OutboundTaskDataHandle(orderDetailId, stockSelectViews);
                    if (Result.Item2 != null && Result.Item2.Count > 0)
                    {
                        stockInfos.AddRange(Result.Item2);
                    }
                    if (Result.Item3 != null && Result.Item3.Count > 0)
                    {
                        outboundOrderDetails.AddRange(Result.Item3);
                    }
                    if (Result.Item4 != null && Result.Item4.Count > 0)
                    {
                        outStockLockInfos.AddRange(Result.Item4);
                    }
                    if (Result.Item5 != null && Result.Item5.Count > 0)
                    {
                        locationInfos.AddRange(Result.Item5);
                    }
                    if (Result.Item1 != null && Result.Item1.Count > 0)
                    {
                        tasks.AddRange(Result.Item1);
                    }
                }
                // The lists are never null here, so GenerateOutboundTaskDataUpdate takes its
                // stock-locking branch.
                return GenerateOutboundTaskDataUpdate(tasks, stockInfos, outboundOrderDetails, outStockLockInfos, locationInfos);
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error(ex.Message);
            }
        }
        /// <summary>
        /// 空托盘出库任务生成
        /// </summary>
        /// <param name="roadwayNo"></param>
        /// <param name="endStation"></param>
        /// <returns></returns>
        public WebResponseContent PalletOutboundTask(string roadwayNo, string endStation)
        {
            try
            {
                // GetPalletStockInfo picks an empty-pallet stock row in the lane.
                var stockInfo = _stockService.StockInfoService.Repository.GetPalletStockInfo(roadwayNo);
                if (stockInfo == null)
                {
                    return WebResponseContent.Instance.Error("未找到空托盘库存");
                }
                // Its location must be in the same lane.
                var locationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == stockInfo.LocationCode && x.RoadwayNo == roadwayNo);
                if (locationInfo == null)
                {
                    return WebResponseContent.Instance.Error("未找到空托盘库存对应的货位信息");
                }
                // The end station must be the InStationCode of that lane's roadway.
                var roadwayInfo = _basicService.RoadwayInfoService.Repository.QueryFirst(x => x.InStationCode == endStation && x.RoadwayNo == roadwayNo);
                if (roadwayInfo == null)
                {
                    return WebResponseContent.Instance.Error("未找到终点巷道信息");
                }
                var task = new Dt_Task
                {
                    CurrentAddress = stockInfo.LocationCode,
                    Grade = 0,
                    NextAddress = endStation,
                    PalletCode = stockInfo.PalletCode,
                    Roadway = roadwayNo,
                    SourceAddress = stockInfo.LocationCode,
                    TargetAddress = endStation,
                    TaskStatus = OutTaskStatusEnum.新建.ObjToInt(),
                    TaskType = TaskTypeEnum.PalletOutbound.ObjToInt(),
                    Depth = locationInfo.Depth,
                    TaskNum = BaseDal.GetTaskNum("SeqTaskNum")
                };
                // The status from before the lock is kept for the record.
                int LocationStatus = locationInfo.LocationStatus;
                _unitOfWorkManage.BeginTran();
                stockInfo.StockStatus = StockStatusEmun.KW_FWCK.ObjToInt();
                // The stock becomes KW_FWCK and the location becomes Lock, and both are saved with
                // the task in one transaction.
                locationInfo.LocationStatus = LocationStatusEnum.Lock.ObjToInt();
                BaseDal.AddData(task);
                _stockService.StockInfoService.UpdateData(stockInfo);
                _basicService.LocationInfoService.UpdateData(locationInfo);
                _basicService.LocationInfoService.UpdateLocationLock(locationInfo, task.TaskNum, StockChangeType.Out.ObjToInt(), false);
                _recordService.LocationStatusChangeRecordSetvice.AddLocationStatusChangeRecord(locationInfo, LocationStatus, StockChangeType.Out.ObjToInt(), "", task.TaskNum);//货位动作记录
                _unitOfWorkManage.CommitTran();
                return WebResponseContent.Instance.OK();
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error(ex.Message);
            }
        }
        /// <summary>
        /// 判断深度库位
        /// </summary>
        /// <param name="locationInfo"></param>
        /// <returns></returns>
        public (Dt_LocationInfo, int?) isDepth(Dt_LocationInfo locationInfo)
        {
            //判断是否为深度库位
            if (locationInfo.Depth == 2)
            {
                // Rows 1, 5, 4 and 8 are the deep rows: 1 and 5 look at the next row up as their
                // front location, 4 and 8 at the row below. Other rows, or a front slot with an
                // unknown status, count as having nothing in front.
                if (locationInfo.Row == 1 || locationInfo.Row == 5)
                {
                    // Row 5, layer 3, column 10 looks at row 6, layer 3, column 10 in the same
                    // lane. Callers can tell "no front" apart only by the null location, because
                    // the status is Free either way.
                    var locationInfo1 = _basicService.LocationInfoService.Repository.QueryFirst(x => x.Row == (locationInfo.Row + 1) && x.Layer == locationInfo.Layer && x.Column == locationInfo.Column && x.RoadwayNo == locationInfo.RoadwayNo);  //查前置货位
                    // Each known status returns the front location together with that status.
                    if (locationInfo1 != null && locationInfo1.LocationStatus == LocationStatusEnum.InStock.ObjToInt())
                    {
                        return (locationInfo1, LocationStatusEnum.InStock.ObjToInt());
                    }
                    else if (locationInfo1 != null && locationInfo1.LocationStatus == LocationStatusEnum.Free.ObjToInt())
                    {
                        return (locationInfo1, LocationStatusEnum.Free.ObjToInt());
                    }
                    else if (locationInfo1 != null && locationInfo1.LocationStatus == LocationStatusEnum.Lock.ObjToInt())
                    {
                        return (locationInfo1, LocationStatusEnum.Lock.ObjToInt());
                    }
                    else if (locationInfo1 != null && locationInfo1.LocationStatus == LocationStatusEnum.PalletLock.ObjToInt())
                    {
                        return (locationInfo1, LocationStatusEnum.PalletLock.ObjToInt());
                    }
                    else if (locationInfo1 != null && locationInfo1.LocationStatus == LocationStatusEnum.Pallet.ObjToInt())
                    {
                        return (locationInfo1, LocationStatusEnum.Pallet.ObjToInt());
                    }
                }
                else if (locationInfo.Row == 4 || locationInfo.Row == 8)
                {
                    //取前置元素
                    var locationInfo1 = _basicService.LocationInfoService.Repository.QueryFirst(x => x.Row == (locationInfo.Row - 1) && x.Layer == locationInfo.Layer && x.Column == locationInfo.Column && x.RoadwayNo == locationInfo.RoadwayNo);  //查前置货位
                    // Row 8 looks at row 7 with the same layer, column and lane.
                    if (locationInfo1 != null && locationInfo1.LocationStatus == LocationStatusEnum.InStock.ObjToInt())
                    {
                        return (locationInfo1, LocationStatusEnum.InStock.ObjToInt());
                    }
                    else if (locationInfo1 != null && locationInfo1.LocationStatus == LocationStatusEnum.Free.ObjToInt())
                    {
                        return (locationInfo1, LocationStatusEnum.Free.ObjToInt());
                    }
                    else if (locationInfo1 != null && locationInfo1.LocationStatus == LocationStatusEnum.Lock.ObjToInt())
                    {
                        return (locationInfo1, LocationStatusEnum.Lock.ObjToInt());
                    }
                    else if (locationInfo1 != null && locationInfo1.LocationStatus == LocationStatusEnum.PalletLock.ObjToInt())
                    {
                        return (locationInfo1, LocationStatusEnum.PalletLock.ObjToInt());
                    }
                    else if (locationInfo1 != null && locationInfo1.LocationStatus == LocationStatusEnum.Pallet.ObjToInt())
                    {
                        return (locationInfo1, LocationStatusEnum.Pallet.ObjToInt());
                    }
                }
            }
            //判断完成，说明为第一排的库位
            return (null, LocationStatusEnum.Free.ObjToInt());
        }
        /// <summary>
        /// 人工手动删除库存
        /// </summary>
        /// <param name="saveModel"></param>
        /// <returns></returns>
        public WebResponseContent ManualOutboundDeleteinventory(SaveModel saveModel)
        {
            try
            {
                List<Dt_StockInfo> dt_StockInfos = new List<Dt_StockInfo>();
                List<Dt_LocationInfo> dt_LocationInfos = new List<Dt_LocationInfo>();
                List<Dt_StockInfoDetail> dt_StockInfoDetail = new List<Dt_StockInfoDetail>();
                // Every pallet must be in Storage. The first one that is not ends the call before
                // anything is deleted.
                for (int i = 0; i < saveModel.DelKeys.Count; i++)
                {
                    var stockt = _stockService.StockInfoService.Repository.QueryFirst(x => x.PalletCode == saveModel.DelKeys[i].ToString());
                    if (stockt.StockStatus == (int)StockStatusEmun.Storage)
                    {
                        var stockdetails = _stockService.StockInfoDetailService.Repository.QueryFirst(x => x.StockId == stockt.Id);
                        var location = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == stockt.LocationCode);
                        // The pallet's location is freed.
                        location.LocationStatus = LocationStatusEnum.Free.ObjToInt();
                        dt_StockInfos.Add(stockt);
                        dt_LocationInfos.Add(location);
                        // Details are deleted, except those of MaterialType 2 pallets.
                        if (stockt.MaterialType != 2 && stockdetails != null)
                        {
                            dt_StockInfoDetail.Add(stockdetails);
                        }
                        // The log line is written for each pallet before the transaction starts,
                        // so it exists even when a later pallet stops the call.
                        DORDEBEX_Common.Log.WriteLog.GetLog("人工手动删除库存信息").Write("托盘条码：" + stockt.PalletCode + ",库位编号：" + stockt.LocationCode, "人工出库库存");
                    }
                    else
                    {
                        return WebResponseContent.Instance.Error("出库失败，该库存信息不可进行出库");
                    }
                }
                // Stock, details and locations are changed in one transaction.
                _unitOfWorkManage.BeginTran();
                _stockService.StockInfoService.Repository.DeleteData(dt_StockInfos);
                if (dt_StockInfoDetail.Count > 0)
                {
                    _stockService.StockInfoDetailService.Repository.DeleteData(dt_StockInfoDetail);
                }
                _basicService.LocationInfoService.Repository.UpdateData(dt_LocationInfos);
                _unitOfWorkManage.CommitTran();
                return WebResponseContent.Instance.OK();
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error("手动出库信息失败，报错信息：" + ex.Message);
            }
        }
        /// <summary>
        /// 取消巷道入库接口
        /// </summary>
        /// <param name="taskNum"></param>
        /// <returns></returns>
        public WebResponseContent Cancelinventory(int taskNum)
        {
            // Only a task that is still in the task table can be cancelled.
            var task = Repository.QueryFirst(x => x.TaskNum == taskNum);
            if (task != null)
            {
                // Outbound and PalletOutbound tasks: their locks go back to InStock or
                // Pallet, and the stock returns to Storage.
                if (task.TaskType == TaskTypeEnum.Outbound.ObjToInt() || task.TaskType == TaskTypeEnum.PalletOutbound.ObjToInt())            //任务类型为出库的才会回退
                {
                    var location = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == task.SourceAddress);        //拿到货位信息
                    // Lock goes back to InStock and PalletLock back to Pallet. Only one of the two
                    // ifs can match.
                    if (location.LocationStatus == LocationStatusEnum.Lock.ObjToInt())                                                   //恢复货位信息，回退
                    {
                        location.LocationStatus = LocationStatusEnum.InStock.ObjToInt();
                    }
                    if (location.LocationStatus == LocationStatusEnum.PalletLock.ObjToInt())                                                   //恢复货位信息，回退
                    {
                        location.LocationStatus = LocationStatusEnum.Pallet.ObjToInt();
                    }
                    _basicService.LocationInfoService.Repository.UpdateData(location);//回退货位信息                                    //回退库存信息
                    // The pallet's stock returns to Storage, together with its detail when it has
                    // one.
                    var stockInfo = _stockService.StockInfoService.Repository.QueryFirst(x => x.PalletCode == task.PalletCode);                    //根据修改货位编码信息拿到对应的库存信息
                    stockInfo.StockStatus = (int)StockStatusEmun.Storage;                                                                       //回退
                    _stockService.StockInfoService.Repository.UpdateData(stockInfo);                                                            //更新库存状态
                    var batchInfo = _stockService.StockInfoDetailService.Repository.QueryFirst(x => x.StockId == stockInfo.Id);                 //查询明细状态
                    if (batchInfo != null)
                    {
                        batchInfo.Status = (int)StockStatusEmun.Storage;
                        _stockService.StockInfoDetailService.Repository.UpdateData(batchInfo);                                                      //更新明细状态
                    }
                    // The task is deleted and then handed to DeleteAndMoveIntoHty with
                    // OperateType.Delete. None of this cancellation runs in a transaction.
                    Repository.DeleteData(task);                                                                                                       //删除任务
                    Repository.DeleteAndMoveIntoHty(task,OperateType.Delete);                                                                             //移动到历史记录表
                    DORDEBEX_Common.Log.WriteLog.GetLog("任务日志").Write("出库任务取消成功，托盘条码：" + task.PalletCode, "任务取消");
                    return WebResponseContent.Instance.OK("出库任务取消成功");

                }
                // Inbound and PalletInbound tasks: the stock and detail made for them, if
                // any, are deleted, and the location reserved at TargetAddress is freed.
                if (task.TaskType == TaskTypeEnum.Inbound.ObjToInt() || task.TaskType == TaskTypeEnum.PalletInbound.ObjToInt())            //任务类型为入库的进行取消
                {
                    var location = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == task.TargetAddress);        //拿到货位信息
                    // Lock or PalletLock goes back to Free, and any other status is kept.
                    if (location.LocationStatus == LocationStatusEnum.Lock.ObjToInt() || location.LocationStatus == LocationStatusEnum.PalletLock.ObjToInt())                                                   //恢复货位信息，回退，货位状态为空闲
                    {
                        location.LocationStatus = LocationStatusEnum.Free.ObjToInt();
                    }
                    _basicService.LocationInfoService.Repository.UpdateData(location);//回退货位信息                                    //回退库存信息
                    var stockInfo = _stockService.StockInfoService.Repository.QueryFirst(x => x.PalletCode == task.PalletCode);                    //根据修改货位编码信息拿到对应的库存信息
                    // A pallet without stock still has its task removed.
                    if (stockInfo != null)
                    {
                        _stockService.StockInfoService.Repository.DeleteData(stockInfo);                                                            //删除库存信息
                        var batchInfo = _stockService.StockInfoDetailService.Repository.QueryFirst(x => x.StockId == stockInfo.Id);                 //查询明细状态
                        if (batchInfo != null)
                        {
                            _stockService.StockInfoDetailService.Repository.DeleteData(batchInfo);                                                      //删除明细
                        }
                    }
                    Repository.DeleteData(task);                                                                                                       //删除入库任务
                    Repository.DeleteAndMoveIntoHty(task,OperateType.Delete);                                                                             //移动到历史记录表
                    DORDEBEX_Common.Log.WriteLog.GetLog("任务日志").Write("入库任务取消成功，托盘条码：" + task.PalletCode, "任务取消");
                    return WebResponseContent.Instance.OK("入库任务取消成功");
                }
                // Other task types, such as relocation or AGV tasks, cannot be cancelled here.
                return WebResponseContent.Instance.Error("该任务的任务类型异常，取消失败");
            }
            else
            {
                return WebResponseContent.Instance.Error("未找到任务号");
            }
        }

        /// <summary>
        /// Exposes ShelfOutboundCarry as a delegate that takes the finished outbound task.
        /// </summary>
        public Func<Dt_Task, WebResponseContent> OnOutboundTaskCompleted => ShelfOutboundCarry;

        /// <summary>
        /// A holder for a single pallet code.
        /// </summary>
        public class PalletCodeList
        {
            public string PalletCode { get; set; }
        }

    }
}
