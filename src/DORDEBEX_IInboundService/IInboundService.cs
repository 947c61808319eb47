using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Model.Models;

namespace DORDEBEX_IInboundService
{
    /// <summary>
    /// Hands on the inbound services of the request.
    /// </summary>
    public interface IInboundService
    {
        IInbounOrderService InbounOrderService { get; }
    }

    public interface IInbounOrderService
    {
        IRepository<Dt_InboundOrder> Repository { get; }
    }
}
