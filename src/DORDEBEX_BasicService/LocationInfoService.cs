using DORDEBEX_Core;
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_Core.Enums;
using DORDEBEX_IBasicService;
using DORDEBEX_IRecordService;
using DORDEBEX_Model.Models;

namespace DORDEBEX_BasicService
{
    public class LocationInfoService : ServiceBase<Dt_LocationInfo, IRepository<Dt_LocationInfo>>, ILocationInfoService, IDependency
    {
        private readonly IRepository<Dt_RoadwayInfo> _roadwayRepository;
        private readonly ILocationStatusChangeRecordSetvice _locationStatusChangeRecordSetvice;

        public LocationInfoService(IRepository<Dt_LocationInfo> BaseDal, IRepository<Dt_RoadwayInfo> roadwayRepository, ILocationStatusChangeRecordSetvice locationStatusChangeRecordSetvice) : base(BaseDal)
        {
            _roadwayRepository = roadwayRepository;
            _locationStatusChangeRecordSetvice = locationStatusChangeRecordSetvice;
        }

        public IRepository<Dt_LocationInfo> Repository => BaseDal;

        public Dt_LocationInfo AssignLocation(string stationCode, int taskType)
        {
            var roadway = _roadwayRepository.QueryFirst(x => x.InStationCode == stationCode);
            if (roadway == null)
            {
                return null;
            }
            return taskType == (int)TaskTypeEnum.PalletInbound ? GetLocation(roadway.RoadwayNo, 9) : FreeLocation(roadway.RoadwayNo, null);
        }

        public Dt_LocationInfo AssignLocation(string roadwayNo)
        {
            return FreeLocation(roadwayNo, null);
        }

        public Dt_LocationInfo GetLocation(string roadwayNo, int locationType)
        {
            return FreeLocation(roadwayNo, locationType);
        }

        public Dt_LocationInfo GetLocationplatform(string code)
        {
            return BaseDal.QueryFirst(x => x.LocationCode == code);
        }

        /// <summary>
        /// A Free rack location (Depth 1 or 2) of the roadway: a deep one first, but only while the
        /// location in front of it is Free, then by layer and column.
        /// </summary>
        private Dt_LocationInfo FreeLocation(string roadwayNo, int? locationType)
        {
            var rack = BaseDal.QueryData(x => x.RoadwayNo == roadwayNo && (x.Depth == 1 || x.Depth == 2));
            return rack
                .Where(x => x.LocationStatus == (int)LocationStatusEnum.Free && (locationType == null || x.LocationType == locationType))
                .Where(x => x.Depth == 1 || rack.All(f => f.Row != FrontRow(x.Row) || f.Layer != x.Layer || f.Column != x.Column || f.LocationStatus == (int)LocationStatusEnum.Free))
                .OrderByDescending(x => x.Depth).ThenBy(x => x.Layer).ThenBy(x => x.Column)
                .FirstOrDefault();
        }

        /// <summary>
        /// The row in front of a deep row: 1 and 5 look at the row above, 4 and 8 at the row below.
        /// </summary>
        private static int FrontRow(int row)
        {
            return row == 1 || row == 5 ? row + 1 : row == 4 || row == 8 ? row - 1 : 0;
        }

        /// <summary>
        /// A location not yet Lock or PalletLock becomes PalletLock when it holds Pallet, else Lock.
        /// </summary>
        public void UpdateLocationLock(Dt_LocationInfo location, int taskNum, int changeType, bool record)
        {
            if (location.LocationStatus != (int)LocationStatusEnum.Lock && location.LocationStatus != (int)LocationStatusEnum.PalletLock)
            {
                location.LocationStatus = location.LocationStatus == (int)LocationStatusEnum.Pallet ? (int)LocationStatusEnum.PalletLock : (int)LocationStatusEnum.Lock;
            }
            Save(location, taskNum, changeType, record);
        }

        /// <summary>
        /// Saves the status the caller set.
        /// </summary>
        public void UpdateLocationFree(Dt_LocationInfo location, int taskNum, int changeType, bool record)
        {
            Save(location, taskNum, changeType, record);
        }

        /// <summary>
        /// Locks both ends of a relocation: PalletLock where the moved load is an empty pallet.
        /// </summary>
        public void RelocationLock(Dt_LocationInfo from, Dt_LocationInfo to, int taskNum)
        {
            var isPallet = from.LocationStatus == (int)LocationStatusEnum.Pallet || from.LocationStatus == (int)LocationStatusEnum.PalletLock;
            from.LocationStatus = to.LocationStatus = isPallet ? (int)LocationStatusEnum.PalletLock : (int)LocationStatusEnum.Lock;
            Save(from, taskNum, (int)StockChangeType.Adjust, true);
            Save(to, taskNum, (int)StockChangeType.Adjust, true);
        }

        private void Save(Dt_LocationInfo location, int taskNum, int changeType, bool record)
        {
            var beforeStatus = BaseDal.QueryFirst(x => x.Id == location.Id)?.LocationStatus ?? location.LocationStatus;
            BaseDal.UpdateData(location);
            if (record)
            {
                _locationStatusChangeRecordSetvice.AddLocationStatusChangeRecord(location, beforeStatus, changeType, "", taskNum);
            }
        }
    }
}
