/*
 * InboundService holds the inbound order service handed in by dependency injection.
 * InbounOrderService wraps the Dt_InboundOrder repository through ServiceBase and exposes it as
 * Repository for queries beyond add and update.
 */
using DORDEBEX_Core;
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_IInboundService;
using DORDEBEX_Model.Models;

namespace DORDEBEX_InboundService
{
    public class InboundService : IInboundService, IDependency
    {
        public InboundService(IInbounOrderService inbounOrderService)
        {
            InbounOrderService = inbounOrderService;
        }

        public IInbounOrderService InbounOrderService { get; }
    }

    public class InbounOrderService : ServiceBase<Dt_InboundOrder, IRepository<Dt_InboundOrder>>, IInbounOrderService, IDependency
    {
        public InbounOrderService(IRepository<Dt_InboundOrder> BaseDal) : base(BaseDal)
        {
        }

        public IRepository<Dt_InboundOrder> Repository => BaseDal;
    }
}
