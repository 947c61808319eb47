/*
 * Declares the warehouse layout and lookup rows: storage locations, roadways with their stations,
 * areas, steps between areas, cache points and named number sequences.
 */
namespace DORDEBEX_Model.Models
{
    public class Dt_LocationInfo
    {
        public int Id { get; set; }
        public string LocationCode { get; set; }
        public string RoadwayNo { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        public int Layer { get; set; }
        public int Depth { get; set; }
        public int LocationType { get; set; }
        /// <summary>
        /// Holds a LocationStatusEnum code; outbound locking sets it on each locked pallet's
        /// location.
        /// </summary>
        public int LocationStatus { get; set; }
    }

    public class Dt_RoadwayInfo
    {
        public int Id { get; set; }
        public string RoadwayNo { get; set; }
        public string InStationCode { get; set; }
        public string OutStationCode { get; set; }
        public string OutSCStationCode { get; set; }
    }

    public class Dt_AreaInfo
    {
        public int Id { get; set; }
        public string AreaCode { get; set; }
    }

    public class Dt_AreaRouter
    {
        public int Id { get; set; }
        public string StartArea { get; set; }
        public string NextArea { get; set; }
    }

    public class Dt_CachePoint
    {
        public int Id { get; set; }
        public int AreaId { get; set; }
        public string PointCode { get; set; }
        /// <summary>
        /// Compared against LocationStatusEnum codes by CachePointService: Free 0 or InStock 1.
        /// </summary>
        public int PointStatus { get; set; }
        public string Remark { get; set; }
    }

    /// <summary>
    /// One row a named task-number sequence; Value is the last number given.
    /// </summary>
    public class Dt_Sequence
    {
        /// <summary>
        /// Name is the key because the type has no Id, and without this attribute EF would find no
        /// key at all.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        public string Name { get; set; }
        public int Value { get; set; }
    }
}
