/*
 * A serializable exception with the usual constructors: none, a message, or a message plus an
 * inner exception.
 */
namespace FendaVia.Em2s.Data;

[Serializable]
public class InconsistentObjectRepositoryException : Exception
{

    public InconsistentObjectRepositoryException()
    {
    }

    public InconsistentObjectRepositoryException(string message)
        : base(message)
    {
    }

    public InconsistentObjectRepositoryException(string message, Exception inner)
        : base(message, inner)
    {
    }

    /// <summary>
    /// Runtime serialization calls this constructor to rebuild the exception from its
    /// SerializationInfo when it is deserialized.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    protected InconsistentObjectRepositoryException(
      System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
    {
    }

}
