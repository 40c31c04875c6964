using Bridatec.Data.ReportDal;

namespace Bridatec.Data.CustomExceptions;

/// <summary>A report query that failed on its data source; carries the query that ran.</summary>
public class QueryException : Exception
{
    public Query Query { get; set; }

    public QueryException(string message, Query query, Exception innerException = null) : base(message, innerException)
    {
        Query = query;
    }
}

/// <summary>An AI provider call that failed.</summary>
public class AIException : Exception
{
    public AIException(string message, Exception innerException = null) : base(message, innerException)
    {
    }
}

/// <summary>A scheduled report mail that could not be built or sent.</summary>
public class MailingException : Exception
{
    public MailingException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
