namespace ProjectBase.Data.EntityFramework
{
    using System;

    /// <summary>
    /// Tells that the database could not be reached or refused the changes.
    /// </summary>
    [Serializable]
    public class DataException : Exception
    {
        public DataException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
