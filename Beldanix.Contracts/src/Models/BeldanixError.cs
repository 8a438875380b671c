/*
 * FluentResults error that adds a read-only ErrorCode, fixed at construction, to the message.
 */
using FluentResults;

namespace Beldanix.Contracts.Models
{
    public class BeldanixError : Error
    {
        public BeldanixError(ErrorCode errorCode, string errorMessage) : base(errorMessage)
        {
            ErrorCode = errorCode;
        }

        public ErrorCode ErrorCode { get; }
    }
}
