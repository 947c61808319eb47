using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Model.Models;

namespace DORDEBEX_IBasicService
{
    /// <summary>
    /// Hands on the basic-data services of the request.
    /// </summary>
    public interface IBasicService
    {
        ICachePointService CachePointService { get; }
        IAreaRouterService AreaRouterService { get; }
        IAreaInfoService AreaInfoService { get; }
        ILocationInfoService LocationInfoService { get; }
        IRoadwayInfoService RoadwayInfoService { get; }
    }

    public interface ICachePointService
    {
        IRepository<Dt_CachePoint> Repository { get; }

        /// <summary>
        /// A Free cache point of the area, or null.
        /// </summary>
        Dt_CachePoint AssignCachePoint(int areaId);

        /// <summary>
        /// An InStock cache point of the area, or null.
        /// </summary>
        Dt_CachePoint GetIbStockCachePoint(int areaId);
    }

    public interface IAreaRouterService
    {
        IRepository<Dt_AreaRouter> Repository { get; }
    }

    public interface IAreaInfoService
    {
        IRepository<Dt_AreaInfo> Repository { get; }
    }

    public interface IRoadwayInfoService
    {
        IRepository<Dt_RoadwayInfo> Repository { get; }
    }

    public interface ILocationInfoService
    {
        IRepository<Dt_LocationInfo> Repository { get; }

        int UpdateData(Dt_LocationInfo entity);

        int UpdateData(List<Dt_LocationInfo> entities);

        /// <summary>
        /// A free rack location of the roadway whose in station is stationCode; PalletInbound takes
        /// one of the pallet type 9.
        /// </summary>
        Dt_LocationInfo AssignLocation(string stationCode, int taskType);

        /// <summary>
        /// Any free rack location of the roadway.
        /// </summary>
        Dt_LocationInfo AssignLocation(string roadwayNo);

        /// <summary>
        /// A free rack location of the roadway and location type.
        /// </summary>
        Dt_LocationInfo GetLocation(string roadwayNo, int locationType);

        /// <summary>
        /// The station's own location row.
        /// </summary>
        Dt_LocationInfo GetLocationplatform(string code);

        void UpdateLocationLock(Dt_LocationInfo location, int taskNum, int changeType, bool record);

        void UpdateLocationFree(Dt_LocationInfo location, int taskNum, int changeType, bool record);

        void RelocationLock(Dt_LocationInfo from, Dt_LocationInfo to, int taskNum);
    }
}
