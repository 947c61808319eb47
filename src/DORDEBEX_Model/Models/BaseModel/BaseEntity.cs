/*
 * Adds a creator and a creation time to stock and task rows; CreateDate puts pallets in
 * oldest-first order during outbound assignment.
 */
namespace DORDEBEX_Model.Models.BaseModel
{
    public class BaseEntity
    {
        public string Creater { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
