/*
 * Provides the basic-data services. BasicService holds five services handed in by dependency
 * injection, so a caller needs only one dependency to reach them all. Each concrete service wraps
 * one repository through ServiceBase and exposes it as Repository for queries beyond add and
 * update. CachePointService adds two lookups that pick one cache point of an area by its status.
 * Reads return detached rows, so a change to a returned row only reaches the database once the row
 * is passed back to UpdateData.
 */
using DORDEBEX_Core;
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_Core.Enums;
using DORDEBEX_IBasicService;
using DORDEBEX_Model.Models;

namespace DORDEBEX_BasicService
{
    public class BasicService : IBasicService, IDependency
    {
        public BasicService(ICachePointService cachePointService, IAreaRouterService areaRouterService, IAreaInfoService areaInfoService, ILocationInfoService locationInfoService, IRoadwayInfoService roadwayInfoService)
        {
            CachePointService = cachePointService;
            AreaRouterService = areaRouterService;
            AreaInfoService = areaInfoService;
            LocationInfoService = locationInfoService;
            RoadwayInfoService = roadwayInfoService;
        }

        public ICachePointService CachePointService { get; }
        public IAreaRouterService AreaRouterService { get; }
        public IAreaInfoService AreaInfoService { get; }
        public ILocationInfoService LocationInfoService { get; }
        public IRoadwayInfoService RoadwayInfoService { get; }
    }

    public class CachePointService : ServiceBase<Dt_CachePoint, IRepository<Dt_CachePoint>>, ICachePointService, IDependency
    {
        public CachePointService(IRepository<Dt_CachePoint> BaseDal) : base(BaseDal)
        {
        }

        public IRepository<Dt_CachePoint> Repository => BaseDal;

        /// <summary>
        /// Returns the first point of the area whose PointStatus is LocationStatusEnum.Free (0), or
        /// null when there is none. No order is given, so the database decides which free point
        /// comes back, and the point is not marked as taken here.
        /// </summary>
        public Dt_CachePoint AssignCachePoint(int areaId)
        {
            return BaseDal.QueryFirst(x => x.AreaId == areaId && x.PointStatus == (int)LocationStatusEnum.Free);
        }

        /// <summary>
        /// The same lookup for status InStock (1): a point of the area that holds stock, or null.
        /// </summary>
        public Dt_CachePoint GetIbStockCachePoint(int areaId)
        {
            return BaseDal.QueryFirst(x => x.AreaId == areaId && x.PointStatus == (int)LocationStatusEnum.InStock);
        }
    }

    public class AreaRouterService : ServiceBase<Dt_AreaRouter, IRepository<Dt_AreaRouter>>, IAreaRouterService, IDependency
    {
        public AreaRouterService(IRepository<Dt_AreaRouter> BaseDal) : base(BaseDal)
        {
        }

        public IRepository<Dt_AreaRouter> Repository => BaseDal;
    }

    public class AreaInfoService : ServiceBase<Dt_AreaInfo, IRepository<Dt_AreaInfo>>, IAreaInfoService, IDependency
    {
        public AreaInfoService(IRepository<Dt_AreaInfo> BaseDal) : base(BaseDal)
        {
        }

        public IRepository<Dt_AreaInfo> Repository => BaseDal;
    }

    public class RoadwayInfoService : ServiceBase<Dt_RoadwayInfo, IRepository<Dt_RoadwayInfo>>, IRoadwayInfoService, IDependency
    {
        public RoadwayInfoService(IRepository<Dt_RoadwayInfo> BaseDal) : base(BaseDal)
        {
        }

        public IRepository<Dt_RoadwayInfo> Repository => BaseDal;
    }
}
