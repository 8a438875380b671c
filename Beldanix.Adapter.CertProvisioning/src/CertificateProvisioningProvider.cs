/*
 * Builds a lookup from service to provisioning adapter out of the adapters given to the
 * constructor, and hands adapters out by service. Each adapter is asked once for its service key
 * during construction. The first adapter for a key wins; later ones with the same key are logged
 * and skipped. After construction the dictionary is only read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentResults;
using Beldanix.Adapter.CertProvisioning;
using Beldanix.Contracts.Interfaces;
using Beldanix.Contracts.Models;
using Serilog;

namespace Beldanix.Adapter.CertProvisioning
{
    public class CertificateProvisioningProvider : ICertificateProvisioningProvider
    {
        private readonly ILogger logger;
        /// <summary>
        /// Filled once in the constructor and holds at most one adapter per service.
        /// </summary>
        private readonly Dictionary<IpPbxServices, ICertificateProvisioning> provisioningDict;

        /// <summary>
           /// Constructor for DI - automatically receives all registered ICertificateProvisioning implementations.
           /// </summary>
        public CertificateProvisioningProvider(ILogger logger, IEnumerable<ICertificateProvisioning> provisioningAdapters)
        {
            this.logger = logger;
            provisioningDict = new Dictionary<IpPbxServices, ICertificateProvisioning>();
            InitializeProvisioningDict(provisioningAdapters);
        }

        public Result<ICertificateProvisioning> GetCertificateProvisioningAdapter(IpPbxServices service)
        {
            logger.Verbose("GetCertificateProvisioningAdapter");

            if (provisioningDict.TryGetValue(service, out var provisioning))
            {
                return Result.Ok(provisioning);
            }

            // An unregistered service gives a failed Result rather than an exception, with the
            // service named in the message.
            return Result.Fail($"Could not find service {service}");
        }

        public ICollection<IpPbxServices> GetServices()
        {
            logger.Verbose("GetServices");

            // Returns the dictionary's live key collection, not a copy; adding to it through
            // ICollection throws NotSupportedException.
            return provisioningDict.Keys;
        }

        /// <summary>
        /// Initializes the provisioning dictionary with all manually provisionable adapters.
        /// </summary>
        private void InitializeProvisioningDict(IEnumerable<ICertificateProvisioning> provisioningAdapters)
        {
            // Count() walks the sequence once for this log line and the loop walks it again, so a
            // lazily built sequence is enumerated twice.
            logger.Information("InitializeProvisioningDict - Starting initialization with {count} adapters", provisioningAdapters?.Count() ?? 0);

            // A null sequence leaves the dictionary empty, so every later lookup fails and
            // GetServices returns no keys.
            if (provisioningAdapters is null)
            {
                logger.Warning("No provisioning adapters provided");
                return;
            }

            foreach (var provisioning in provisioningAdapters)
            {
                var service = provisioning.GetService();
                logger.Information("Registering service: {service} with type: {type}", service, provisioning.GetType().Name);

                // Example: if adapters A and B both report the same service, A is added and B is
                // only logged, so the order of the sequence decides which one is used.
                if (provisioningDict.ContainsKey(service))
                {
                    logger.Warning("Service {service} already registered, skipping", service);
                    continue;
                }

                provisioningDict.Add(service, provisioning);
                logger.Information("Successfully registered service: {service}", service);
            }

            logger.Information("Initialization complete. Registered services: {services}", string.Join(", ", provisioningDict.Keys));
        }
    }
}
