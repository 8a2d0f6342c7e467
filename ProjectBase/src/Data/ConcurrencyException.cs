namespace ProjectBase.Data.Exceptions
{
    using System;
    using ProjectBase.Data.EntityFramework;

    /// <summary>
    /// Tells that an update or a delete found no row to change.
    /// </summary>
    [Serializable]
    public class ConcurrencyException : DataException
    {
        public ConcurrencyException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
