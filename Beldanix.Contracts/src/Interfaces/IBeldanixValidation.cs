/*
 * Validation whose outcomes come back as enums inside FluentResults Results. InitData takes
 * initial ValidationData, and the two config checks take current data read from the database.
 * PreValidateFqdn checks a single name.
 */
using System;
using System.Threading;
using FluentResults;
using Beldanix.Contracts.Models;

namespace Beldanix.Contracts.Interfaces
{
    public interface IBeldanixValidation
    {
        void InitData(ValidationData initialData, IProgress<int> progress, CancellationToken cancellationToken);
        void SetConfigurationCompleted(bool completed);
        Result<BeldanixValidationResult> ValidateBeldanixConfig(ValidationData currentDataFromDb);
        Result<RemoteConnectorValidationResult> ValidateRemoteConnectorConfig(ValidationData currentDataFromDb);
        Result<BeldanixFqdnValidationResult> PreValidateFqdn(string fqdn, IProgress<int> progress, CancellationToken cancellationToken);
    }
}
