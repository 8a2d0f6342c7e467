// Stand-in for System.AddIn.Contract.IContract (System.AddIn.Contract is absent under Mono).
namespace System.AddIn.Contract
{
    /// <summary>
    /// A type that crosses the add-in boundary; its lifetime is held by tokens.
    /// </summary>
    public interface IContract
    {
        int AcquireLifetimeToken();

        void RevokeLifetimeToken(int token);
    }
}
