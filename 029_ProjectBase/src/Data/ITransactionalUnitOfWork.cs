namespace ProjectBase.Data
{
    using System;

    /// <summary>
    /// A unit of work that can open a transaction and push its changes.
    /// </summary>
    public interface ITransactionalUnitOfWork : IDisposable
    {
        void BeginTransaction();

        void Commit();
    }
}
