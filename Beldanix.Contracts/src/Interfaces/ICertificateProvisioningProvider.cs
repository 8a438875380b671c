/*
 * Resolves a provisioning adapter per IpPbxServices value and lists the covered services; a lookup
 * can fail inside its Result.
 */
using System.Collections.Generic;
using FluentResults;
using Beldanix.Contracts.Models;

namespace Beldanix.Contracts.Interfaces
{
    public interface ICertificateProvisioningProvider
    {
        Result<ICertificateProvisioning> GetCertificateProvisioningAdapter(IpPbxServices service);
        ICollection<IpPbxServices> GetServices();
    }
}
