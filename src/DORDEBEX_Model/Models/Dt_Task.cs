/*
 * Declares a task row, with its pallet, addresses, type and status, and the history row it is
 * copied into when it leaves the live table.
 */
using System.ComponentModel.DataAnnotations;
using DORDEBEX_Model.Models.BaseModel;

namespace DORDEBEX_Model.Models
{
    public class Dt_Task : BaseEntity
    {
        /// <summary>
        /// EF's naming convention would not find TaskId as a key, so this attribute makes it the
        /// key, and that also decides which column DeleteData deletes by.
        /// </summary>
        [Key]
        public int TaskId { get; set; }
        /// <summary>
        /// A number apart from the key; outbound lock rows and the controller's calls refer to
        /// tasks by it.
        /// </summary>
        public int TaskNum { get; set; }
        public string PalletCode { get; set; }
        public int PalletCodequantity { get; set; }
        public string Roadway { get; set; }
        /// <summary>
        /// A TaskTypeEnum code; TaskStatus holds a code from the in, out or AGV status enums.
        /// </summary>
        public int TaskType { get; set; }
        public int TaskStatus { get; set; }
        public string SourceAddress { get; set; }
        public string TargetAddress { get; set; }
        public string CurrentAddress { get; set; }
        public string NextAddress { get; set; }
        public int Grade { get; set; }
        public int Depth { get; set; }
        public string OrderNo { get; set; }
        public int SourceKey { get; set; }
        public int PLCTo { get; set; }
    }

    /// <summary>
    /// History of Dt_Task: the task's columns, its TaskId as SourceId, the operate type and time.
    /// </summary>
    public class Dt_Task_Hty : BaseEntity
    {
        public int Id { get; set; }
        public int SourceId { get; set; }
        public int OperateType { get; set; }
        public DateTime InsertTime { get; set; }
        public int TaskNum { get; set; }
        public string PalletCode { get; set; }
        public int PalletCodequantity { get; set; }
        public string Roadway { get; set; }
        public int TaskType { get; set; }
        public int TaskStatus { get; set; }
        public string SourceAddress { get; set; }
        public string TargetAddress { get; set; }
        public string CurrentAddress { get; set; }
        public string NextAddress { get; set; }
        public int Grade { get; set; }
        public int Depth { get; set; }
        public string OrderNo { get; set; }
        public int SourceKey { get; set; }
        public int PLCTo { get; set; }
    }
}
