/*
 * Validation commands that mostly return value-less FluentResults Results, so any outcome other
 * than success can surface only as errors. IsValidMode alone yields a bool. PreValidateFqdn and
 * SetConfigurationCompleted are synchronous, and the rest are asynchronous.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;

namespace Beldanix.Contracts.Interfaces
{
    public interface IBeldanixEngineValidationCommand
    {
        Task<Result> InitData(IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> ValidateBeldanixConfig(IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result> ValidateRemoteConnectorConfig(IProgress<int> progress, CancellationToken cancellationToken);
        Task<Result<bool>> IsValidMode(IProgress<int> progress, CancellationToken cancellationToken);
        Result PreValidateFqdn(string fqdn, IProgress<int> progress, CancellationToken cancellationToken);
        void SetConfigurationCompleted(bool completed);
    }
}
