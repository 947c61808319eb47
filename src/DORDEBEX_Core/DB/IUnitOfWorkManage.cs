/*
 * Declares starting, committing and rolling back a transaction.
 */
namespace DORDEBEX_Core.DB
{
    public interface IUnitOfWorkManage
    {
        void BeginTran();

        void CommitTran();

        void RollbackTran();
    }
}
