/*
 * Holds the integer codes stored in the int status and type columns; the code compares columns
 * against them by casting, as in (int)LocationStatusEnum.Free.
 */
namespace DORDEBEX_Core.Enums
{
    public enum TaskTypeEnum
    {
        Outbound = 100,
        PalletOutbound = 104,
        Inbound = 200,
        PalletInbound = 204,
        Relocation = 300,
        移库多 = 301,
        AGV任务 = 400,
    }

    public enum InTaskStatusEnum
    {
        新建 = 200,
        手动 = 201,
        InFinish = 290,
    }

    public enum OutTaskStatusEnum
    {
        新建 = 100,
        OutFinish = 190,
    }

    public enum AGVTaskStatusEnum
    {
        开始任务 = 300,
    }

    public enum LocationStatusEnum
    {
        /// <summary>
        /// Values count up from 0: Free 0, InStock 1, Lock 2, Pallet 3, PalletLock 4. Inserting a
        /// member shifts every stored code after it.
        /// </summary>
        Free = 0,
        InStock,
        Lock,
        Pallet,
        PalletLock,
    }

    public enum StockStatusEmun
    {
        /// <summary>
        /// Starts at 1, so Storage is 3 and KW_FWCK is 5.
        /// </summary>
        等待入库 = 1,
        入库中,
        Storage,
        OutboundFinish,
        KW_FWCK,
        RelocationTask,
    }

    public enum StockChangeType
    {
        Entry = 1,
        Out,
        Adjust,
    }

    public enum OperateType
    {
        自动作业 = 1,
        NoAuto,
        Delete,
    }

    public enum OrderDetailStatusEnum
    {
        Wait = 0,
        AssignOver,
    }

    public enum OutStockStatus
    {
        UnAdjust = 0,
    }
}
