namespace Gateway.Data
{
    /// <summary>
    /// Defines an interface for the <see cref="UnitOfWork"/> creator.
    /// </summary>
    /// <remarks>
    /// Main intent of the interface is to use dependency injection.
    /// </remarks>
    public interface IUnitOfWorkFactory
    {
        /// <summary>
        /// Creates a new <see cref="IUnitOfWork"/>.
        /// </summary>
        /// <param name="beginTransaction">True to call <see cref="UnitOfWork.BeginTransaction()"/>.</param>
        /// <returns>A new <see cref="IUnitOfWork"/>.</returns>
        IUnitOfWork Create( bool beginTransaction = true );
    }
}
