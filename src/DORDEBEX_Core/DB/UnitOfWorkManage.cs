using Microsoft.EntityFrameworkCore.Storage;

namespace DORDEBEX_Core.DB
{
    /// <summary>
    /// One transaction a request. Begin and Commit nest by count: the database transaction starts
    /// at the first Begin and commits when the count is back at 0. Commit or Rollback with no open
    /// transaction does nothing; Rollback undoes all and resets the count.
    /// </summary>
    public class UnitOfWorkManage : IUnitOfWorkManage, IDependency
    {
        private readonly WmsDbContext _db;
        private IDbContextTransaction _transaction;
        private int _count;

        public UnitOfWorkManage(WmsDbContext db)
        {
            _db = db;
        }

        public void BeginTran()
        {
            if (_transaction == null)
            {
                _transaction = _db.Database.BeginTransaction();
                _count = 0;
            }
            _count++;
        }

        public void CommitTran()
        {
            if (_transaction == null)
            {
                return;
            }
            _count--;
            if (_count <= 0)
            {
                _transaction.Commit();
                End();
            }
        }

        public void RollbackTran()
        {
            if (_transaction == null)
            {
                return;
            }
            _transaction.Rollback();
            End();
        }

        private void End()
        {
            _transaction.Dispose();
            _transaction = null;
            _count = 0;
            _db.ChangeTracker.Clear();
        }
    }
}
