/*
 * Finishes warehouse tasks once their move is done and brings stock and location records in line
 * with the result. TaskCompleted finds the task by number and uses reflection to call the public
 * method named after the task type's enum name plus "TaskCompleted" that takes one Dt_Task;
 * Inbound, PalletInbound, Outbound, PalletOutbound and Relocation have such methods here. Each
 * handler loads the pallet's stock and the location, changes their statuses, hands the location to
 * UpdateLocationFree, sets the task's finish status and moves it to history with
 * DeleteAndMoveIntoHty, then writes change records. Outbound completion asks DepthTask and isDepth
 * whether the emptied location, and the location in front of it, may be freed yet.
 */
using DORDEBEX_Core;
using DORDEBEX_Core.BaseExtension;
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_Core.Enums;
using DORDEBEX_Core.Helper;
using DORDEBEX_ITaskInfoRepository;
using DORDEBEX_ITaskInfoService;
using DORDEBEX_Model.Models;
using DORDEBEX_Model.Models.BaseModel;

namespace RenmeVia
{
    public partial class TaskService : ServiceBase<Dt_Task, ITaskRepository>, ITaskService, IDependency
    {
        /// <summary>
        /// 任务完成业务
        /// </summary>
        /// <param name="taskNum"></param>
        /// <returns></returns>
        public WebResponseContent TaskCompleted(int taskNum)
        {
            // Any exception raised here, including one thrown inside the handler reached through
            // reflection, comes back as an error reply rather than leaving the method.
            try
            {
                // The first task with this number is taken. A number with no task gives the
                // not-found error before any handler is looked up.
                var task = Repository.QueryFirst(x => x.TaskNum == taskNum);
                if (task == null)
                {
                    return WebResponseContent.Instance.Error("未找到任务信息");
                }

                // Dispatches by enum name plus "TaskCompleted", so Inbound runs
                // InboundTaskCompleted. The overload taking a single Dt_Task is the one called.
                var method = this.GetType().GetMethod(((TaskTypeEnum)task.TaskType).ToString()+ "TaskCompleted", new[] { typeof(Dt_Task) });
                // GetMethod gives null when no public method has that name with a single Dt_Task
                // parameter. That happens for a type with no handler, or when TaskType is not a
                // defined enum value, because ToString then yields its digits, for example
                // "99TaskCompleted".
                if (method != null)
                {
                    // The handler does all of the work and returns its own reply. A null reply
                    // falls through to the no-handler error below.
                    var response = (WebResponseContent)method.Invoke(this, new object[] { task });
                    if (response != null)
                    {
                        return response;
                    }
                }
                // Reached both when no handler exists and when the handler returned null.
                return WebResponseContent.Instance.Error("未找到任务类型对应业务处理逻辑");
            }
            catch (Exception ex)
            {
                return WebResponseContent.Instance.Error(ex.Message);
            }
        }
        /// <summary>
        /// 入库任务完成业务
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public WebResponseContent InboundTaskCompleted(Dt_Task task)
        {
            // Holds the total of the pallet's detail quantities whose Id is not 0. It is worked
            // out after the stock update and used as the starting quantity of the stock change
            // record. A detail with Id 0 is left out, so details of 5 (Id 7) and 3 (Id 0) give 5.
            decimal QuantityInit = 0;
            // The stock is looked up by pallet code, and its Details list is read further down, so
            // the stock returned here has to carry its details.
            var stockInfo = _stockService.StockInfoService.Repository.GetStockInfo(task.PalletCode);
            // For inbound, the task's TargetAddress is the location where the pallet now stands.
            var locationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == task.TargetAddress);
            // The detail is matched on OrderNo equal to the pallet code, which is how
            // Queryinventory3 and Queryinventory store the pallet code in OrderNo. When no detail
            // matches, only its status update is skipped.
            var batchInfo = _stockService.StockInfoDetailService.Repository.QueryFirst(x => x.OrderNo == task.PalletCode);

            #region 操作前检查
            // Missing stock or a missing location returns the check's message before anything is
            // written.
            var checkResult = CheckCompleted(stockInfo, locationInfo);
            if (!checkResult.Item1)
            {
                return WebResponseContent.Instance.Error(checkResult.Item2);
            }
            #endregion

            //更新库存信息，库位信息
            if (stockInfo.MaterialType == 2 )
            {
                // An empty pallet is renamed "KTP" plus the time in HHmmss and its task number, so
                // each gets its own code.
                var time = DateTime.Now.ToString("HHmmss");
                // With the clock at 14:05:09 and task 1001, the new code is "KTP1405091001".
                stockInfo.PalletCode = "KTP" + time + task.TaskNum;
            }
            // The stock is bound to the target location, set to Storage and saved before the
            // location is touched.
            stockInfo.LocationCode = task.TargetAddress;
            stockInfo.StockStatus = (int)StockStatusEmun.Storage;
            _stockService.StockInfoService.Repository.UpdateData(stockInfo);
            if (batchInfo != null)
            {
                // Only this one matched detail is set to Storage. Any other details of the pallet
                // keep their status.
                batchInfo.Status = (int)StockStatusEmun.Storage;
                _stockService.StockInfoDetailService.Repository.UpdateData(batchInfo);
            }
            
            //计算修改数量
            QuantityInit = stockInfo.Details.Where(x => x.Id != 0).Sum(x => x.StockQuantity);
            // The status from before the change is kept, so the location change record can log the
            // old status next to the new one.
            int LocationStatus = locationInfo.LocationStatus;
            // This uses the same split as the rename above: MaterialType 2 marks the location
            // Pallet, and every other type marks it InStock.
            if (stockInfo.MaterialType == 2)
            {
                locationInfo.LocationStatus = LocationStatusEnum.Pallet.ObjToInt();
            }
            else
            {
                locationInfo.LocationStatus = LocationStatusEnum.InStock.ObjToInt();
            }

            //立库库位解锁
            _basicService.LocationInfoService.UpdateLocationFree(locationInfo, task.TaskNum, StockChangeType.Entry.ObjToInt(), false);
            // UpdateLocationFree has been given the location with its new status; this write then
            // saves the location row itself.
            _basicService.LocationInfoService.Repository.UpdateData(locationInfo);

            // The finish status is set before the move, so the history row carries it.
            task.TaskStatus = InTaskStatusEnum.InFinish.ObjToInt();

            // A user id of 0 logs the move as 自动作业, and any other user id logs it as NoAuto.
            Repository.DeleteAndMoveIntoHty(task,
                App.User.UserId == 0 ? OperateType.自动作业 : OperateType.NoAuto
            );
            // The location record takes the first detail's OrderNo, or an empty string when the
            // pallet has no details.
            _recordService.LocationStatusChangeRecordSetvice.AddLocationStatusChangeRecord(locationInfo, LocationStatus, StockChangeType.Entry.ObjToInt(),  stockInfo.Details.FirstOrDefault()?.OrderNo??"", task.TaskNum);
            // The stock change is logged as Entry, with QuantityInit as the starting quantity.
            _recordService.StockQuantityChangeRecordService.AddStockChangeRecord(stockInfo, stockInfo.Details, QuantityInit, stockInfo.Details.Sum(x => x.StockQuantity) + QuantityInit, StockChangeType.Entry);

            return WebResponseContent.Instance.OK();
        }
        /// <summary>
        /// 入库任务完成业务
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public WebResponseContent PalletInboundTaskCompleted(Dt_Task task)
        {
            // An empty-pallet inbound has no stock row yet, so one is built here from the task's
            // pallet code and target, with Storage status and no details. Because this object is
            // never null, CheckCompleted can only fail here on a missing location.
            Dt_StockInfo stockInfo = new Dt_StockInfo
            {
                PalletCode = task.PalletCode,
                LocationCode = task.TargetAddress,
                StockStatus = (int)StockStatusEmun.Storage
            };
            // The pallet is stored at the task's target location.
            var locationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == task.TargetAddress);
            #region 操作前检查
            var checkResult = CheckCompleted(stockInfo, locationInfo);
            if (!checkResult.Item1)
            {
                return WebResponseContent.Instance.Error(checkResult.Item2);
            }
            #endregion

            //更新库存信息，库位信息
            _stockService.StockInfoService.Repository.AddData(stockInfo);
            // The old status is kept for the change record.
            int LocationStatus = locationInfo.LocationStatus;
            // The location becomes Pallet whatever its status was before.
            locationInfo.LocationStatus = LocationStatusEnum.Pallet.ObjToInt();

            //立库库位解锁
            _basicService.LocationInfoService.UpdateLocationFree(locationInfo, task.TaskNum, StockChangeType.Entry.ObjToInt(), false);
            _basicService.LocationInfoService.Repository.UpdateData(locationInfo);

            task.TaskStatus = InTaskStatusEnum.InFinish.ObjToInt();

            Repository.DeleteAndMoveIntoHty(task,
                App.User.UserId == 0 ? OperateType.自动作业 : OperateType.NoAuto
            );
            // An empty pallet has no order number, so an empty string is logged. No stock quantity
            // record is written, because the new stock has no details.
            _recordService.LocationStatusChangeRecordSetvice.AddLocationStatusChangeRecord(locationInfo, LocationStatus, StockChangeType.Entry.ObjToInt(), "", task.TaskNum);

            return WebResponseContent.Instance.OK();

        }
        /// <summary>
        /// 检查
        /// </summary>
        /// <param name="stockInfo"></param>
        /// <param name="locationInfo"></param>
        /// <returns></returns>
        private (bool, string) CheckCompleted(Dt_StockInfo stockInfo, Dt_LocationInfo locationInfo, bool isCheckStockDetail = true)
        {
            // Stock is checked before the location, so when both are missing the stock message is
            // the one returned.
            if (stockInfo == null)
            {
                return (false, "未找到组盘信息");
            }
            if (locationInfo == null)
            {
                return (false, "未找到货位信息");
            }
            // A success result means both records are non-null, and every caller reads their
            // fields right after the check.
            return (true, "成功");
        }
        /// <summary>
        /// 出库任务完成
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public WebResponseContent OutboundTaskCompleted(Dt_Task task)
        {
            // This is set from the details further down, after the stock and its details have been
            // moved to history.
            decimal QuantityInit = 0;
            var stockInfo = _stockService.StockInfoService.Repository.GetStockInfo(task.PalletCode);
            // For outbound, the pallet leaves from the task's SourceAddress.
            var locationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == task.SourceAddress);
            #region 操作前检查
            var checkResult = CheckCompleted(stockInfo, locationInfo);
            if (!checkResult.Item1)
            {
                return WebResponseContent.Instance.Error(checkResult.Item2);
            }
            #endregion

            //修改库存状态
            stockInfo.StockStatus = (int)StockStatusEmun.OutboundFinish;
            // The stock is marked OutboundFinish and saved before it is moved to history below.
            _stockService.StockInfoService.Repository.UpdateData(stockInfo);

            // The status from before the change is kept for the change record.
            int LocationStatus = locationInfo.LocationStatus;
            //更新任务详情
            if (task.Depth == 1)
            {
                // Depth 1 is the front location. When DepthTask finds a task taking from the
                // paired deep location, this location is left as it is so that task can still
                // pass, and the completion of that deep task can free it through the front check
                // in the else branch. Otherwise the location is freed now.
                if (!DepthTask(task))
                {
                    //修改货位信息
                    locationInfo.LocationStatus = (int)LocationStatusEnum.Free;
                    //解锁库位
                    _basicService.LocationInfoService.UpdateLocationFree(locationInfo, task.TaskNum, StockChangeType.Out.ObjToInt(),false);
                    // Saves the Free status set above, after UpdateLocationFree has been given the
                    // location.
                    _basicService.LocationInfoService.Repository.UpdateData(locationInfo);
                }
            }
            else
            {
                //修改货位信息
                locationInfo.LocationStatus = (int)LocationStatusEnum.Free;
                //解锁库位
                _basicService.LocationInfoService.UpdateLocationFree(locationInfo, task.TaskNum, StockChangeType.Out.ObjToInt(),false);
                // The deep location this task emptied is freed in every case on this branch.
                _basicService.LocationInfoService.Repository.UpdateData(locationInfo);
                // The front location kept Lock by its own completion is freed once no task uses it.
                var front = isDepth(locationInfo).Item1;
                // isDepth returns a front only for a depth-2 location in rows 1, 5, 4 or 8. For
                // example, row 1, layer 3, column 10 looks at row 2, layer 3, column 10 in the
                // same lane. While any task still names the front as its source or target, the
                // front stays locked.
                if (front != null && front.LocationStatus == (int)LocationStatusEnum.Lock && Repository.QueryFirst(x => x.SourceAddress == front.LocationCode || x.TargetAddress == front.LocationCode) == null)
                {
                    front.LocationStatus = (int)LocationStatusEnum.Free;
                    // The front is freed under this task's number.
                    _basicService.LocationInfoService.UpdateLocationFree(front, task.TaskNum, StockChangeType.Out.ObjToInt(), false);
                }

            }


            // Outbound finish status, set before the task moves to history.
            task.TaskStatus = OutTaskStatusEnum.OutFinish.ObjToInt();
            Repository.DeleteAndMoveIntoHty(task,
                App.User.UserId == 0 ? OperateType.自动作业 : OperateType.NoAuto
            );
            // The stock row and its details follow the task into history, with the same operate
            // type.
            _stockService.StockInfoService.Repository.DeleteAndMoveIntoHty(stockInfo,
                App.User.UserId == 0 ? OperateType.自动作业 : OperateType.NoAuto
            );
            _stockService.StockInfoDetailService.Repository.DeleteAndMoveIntoHty(stockInfo.Details,
                App.User.UserId == 0 ? OperateType.自动作业 : OperateType.NoAuto
            );
            // Sum of the details with a non-zero Id, used as the starting quantity of the Out
            // record.
            QuantityInit = stockInfo.Details.Where(x => x.Id != 0).Sum(x => x.StockQuantity);//获取明细数量
            // The location record uses the first detail's OrderNo, or an empty string when there
            // is none.
            _recordService.LocationStatusChangeRecordSetvice.AddLocationStatusChangeRecord(locationInfo, LocationStatus, StockChangeType.Out.ObjToInt(), stockInfo.Details.FirstOrDefault()?.OrderNo ?? "", task.TaskNum);//货位动作记录
            _recordService.StockQuantityChangeRecordService.AddStockChangeRecord(stockInfo, stockInfo.Details, QuantityInit, stockInfo.Details.Sum(x => x.StockQuantity) - QuantityInit, StockChangeType.Out);

            return WebResponseContent.Instance.OK();
        }
        /// <summary>
        /// 出库任务完成业务
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public WebResponseContent PalletOutboundTaskCompleted(Dt_Task task)
        {
            // Stock of the empty pallet, found by its code.
            var stockInfo = _stockService.StockInfoService.Repository.GetStockInfo(task.PalletCode);
            var locationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == task.SourceAddress);
            #region 操作前检查
            var checkResult = CheckCompleted(stockInfo, locationInfo);
            if (!checkResult.Item1)
            {
                return WebResponseContent.Instance.Error(checkResult.Item2);
            }
            #endregion

            //修改库存状态
            _stockService.StockInfoService.Repository.DeleteData(stockInfo);

            // The status from before the change is kept for the change record.
            int LocationStatus = locationInfo.LocationStatus;
            //修改货位信息
            locationInfo.LocationStatus = (int)LocationStatusEnum.Free;
            //解锁库位
            _basicService.LocationInfoService.UpdateLocationFree(locationInfo, task.TaskNum, StockChangeType.Out.ObjToInt(), false);
            // The location is freed and saved the same way as in an ordinary outbound.
            _basicService.LocationInfoService.Repository.UpdateData(locationInfo);

            // The finish status is set before the task moves to history.
            task.TaskStatus = OutTaskStatusEnum.OutFinish.ObjToInt();
            Repository.DeleteAndMoveIntoHty(task,
                App.User.UserId == 0 ? OperateType.自动作业 : OperateType.NoAuto
            );
            _stockService.StockInfoService.Repository.DeleteAndMoveIntoHty(stockInfo,
                App.User.UserId == 0 ? OperateType.自动作业 : OperateType.NoAuto
            );
            // Logged as Out, with the first detail's OrderNo or an empty string when the pallet
            // has none.
            _recordService.LocationStatusChangeRecordSetvice.AddLocationStatusChangeRecord(locationInfo, LocationStatus, StockChangeType.Out.ObjToInt(), stockInfo.Details.FirstOrDefault()?.OrderNo ?? "", task.TaskNum);//货位动作记录

            return WebResponseContent.Instance.OK();
        }

        /// <summary>
        /// 移库任务完成（任务）: moves the pallet by the task's addresses and the task to history.
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public WebResponseContent RelocationTaskCompleted(Dt_Task task)
        {
            // Builds the move request from the task and runs the overload below. The task is
            // finished and moved to history whatever that reply says, and the reply is returned
            // unchanged.
            var response = RelocationTaskCompleted(new ITaskService.GenerateInv2 { PalletCode = task.PalletCode, SourceAddress = task.SourceAddress, TargetAddress = task.TargetAddress });
            // InFinish, taken from the inbound status set, marks the relocation as done.
            task.TaskStatus = InTaskStatusEnum.InFinish.ObjToInt();
            Repository.DeleteAndMoveIntoHty(task,
                App.User.UserId == 0 ? OperateType.自动作业 : OperateType.NoAuto
            );
            return response;
        }
        /// <summary>
        /// 移库任务完成
        /// </summary>
        /// <param name="generate"></param>
        /// <returns></returns>
        public WebResponseContent RelocationTaskCompleted(ITaskService.GenerateInv2 generate)
        {
            // The stock is read by pallet code and both locations by code. All three reads happen
            // before any write.
            var stockInfo = _stockService.StockInfoService.Repository.GetStockInfo(generate.PalletCode);
            var locationSource = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == generate.SourceAddress);
            var locationNext = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == generate.TargetAddress);
            
            List<Dt_LocationInfo> locationInfos =new List<Dt_LocationInfo>();
            // The stock moves to the target location with Storage status.
            stockInfo.LocationCode = locationNext.LocationCode;
            stockInfo.StockStatus = (int)StockStatusEmun.Storage;
            _stockService.StockInfoService.Repository.UpdateData(stockInfo);
            // The source location is emptied.
            locationSource.LocationStatus = LocationStatusEnum.Free.ObjToInt();
            // A target in Lock becomes InStock, and a target in any other status, such as
            // PalletLock, becomes Pallet.
            locationNext.LocationStatus = locationNext.LocationStatus == LocationStatusEnum.Lock.ObjToInt() ? LocationStatusEnum.InStock.ObjToInt() : LocationStatusEnum.Pallet.ObjToInt();
            locationInfos.Add(locationSource);
            locationInfos.Add(locationNext);
            // Both locations are written in one call.
            _basicService.LocationInfoService.Repository.UpdateData(locationInfos);
            return WebResponseContent.Instance.OK();
        }
        /// <summary>
        /// True when a task takes from the deep location behind, in the same lane, layer and column.
        /// Even rows pair with row-1 and odd rows with row+1, as isDepth pairs them.
        /// </summary>
        public bool DepthTask(Dt_Task task)
        {
            // This is the task's source location. When none is found, the method returns false.
            var location = _locationInfoService.Repository.QueryFirst(x => x.LocationCode == task.SourceAddress);
            if (location != null)
            {
                // An even row pairs with row-1. For example, row 2, layer 3 pairs with row 1,
                // layer 3 in the same column and lane.
                if (location.Row % 2 == 0)
                {
                    var deepLocation = _locationInfoService.Repository.QueryFirst(x => x.Row == location.Row - 1 && x.Layer == location.Layer && x.Column == location.Column && x.RoadwayNo == location.RoadwayNo);
                    // deepLocation is null when no paired row exists, and reading LocationCode then
                    // throws.
                    var result = Repository.QueryFirst(x => x.SourceAddress == deepLocation.LocationCode);
                    // No task takes from the deep partner.
                    if (result == null)
                    {
                        return false;
                    }
                    return true;
                }
                else
                {
                    // An odd row pairs with row+1. For example, row 3 pairs with row 4.
                    var deepLocation = _locationInfoService.Repository.QueryFirst(x => x.Row == location.Row + 1 && x.Layer == location.Layer && x.Column == location.Column && x.RoadwayNo == location.RoadwayNo);
                    var result = Repository.QueryFirst(x => x.SourceAddress == deepLocation.LocationCode);
                    if (result == null)
                    {
                        return false;
                    }
                }
                // Reached from the odd-row branch when some task takes from the partner location.
                return true;
            }
            return false;
        }
    }
}
