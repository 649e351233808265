// Stand-in for the maker's IXTEREN.Logs library (the API exchange log contract), which can't be
// had here. Only the members the project calls.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IXTEREN.Logs.Models
{
    public class LogApiPayload
    {
        public string Content { get; set; }
        public int OriginalLength { get; set; }
        public bool IsTruncated { get; set; }
        public string Sha256 { get; set; }
    }

    public class LogApiExchange
    {
        public Guid CorrelationId { get; set; }
        public string ApplicationId { get; set; }
        public string RuleKey { get; set; }
        public string Scope { get; set; }
        public string Method { get; set; }
        public string Endpoint { get; set; }
        public DateTime StartedAtUtc { get; set; }
        public DateTime? CompletedAtUtc { get; set; }
        public int? StatusCode { get; set; }
        public long? ProposalNumber { get; set; }
        public string UserName { get; set; }
        public string ErrorType { get; set; }
        public string ErrorMessage { get; set; }
        public LogApiPayload RequestPayload { get; set; }
        public LogApiPayload ResponsePayload { get; set; }
    }
}

namespace IXTEREN.Logs.Interfaces
{
    /// <summary>Persists a batch of API exchanges.</summary>
    public interface ILogApiExchangeSink
    {
        Task PersistAsync(IReadOnlyCollection<IXTEREN.Logs.Models.LogApiExchange> exchanges, CancellationToken cancellationToken);
    }
}
