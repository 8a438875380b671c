/*
 * Implements ILibManagerAccess without any CDS connection: every Prepare call succeeds
 * immediately, while every DoWithLibManager call fails without running its action, so callers such
 * as CdsNotification take their logged failure paths.
 */
using FluentResults;
using Beldanix.Adapter.CDSAccess.Interfaces;
using Serilog;
using SWConfigDataClientLib;
using System;
using System.Threading.Tasks;

namespace Beldanix.Adapter.CDSAccess
{
    public class LibManagerAccessMock : ILibManagerAccess
    {
        private readonly ILogger logger;

        public LibManagerAccessMock(ILogger logger)
        {
            this.logger = logger;
        }

        public Result PrepareTrusted(string servername = "")
        {
            return Result.Ok();
        }

        public Task<Result> PrepareTrustedAsync(string servername = "")
        {
            return Task.Run(() => PrepareTrusted(servername));
        }

        public Result PrepareViaCredentials(string servername, string username, string password)
        {
            return Result.Ok();
        }

        public Task<Result> PrepareViaCredentialsAsync(string servername, string username, string password)
        {
            return Task.Run(() => PrepareViaCredentials(servername, username, password));
        }

        public Result DoWithLibManager(Func<LibManager, Result> action)
        {
            logger.Verbose("DoWithLibManager");
            // Uses the same messages as LibManagerAccess, "Action not defined." for a null action
            // and "LibManager not prepared." otherwise, even after a successful Prepare.
            return Result.Fail(action == null ? "Action not defined." : "LibManager not prepared.");
        }

        public Result<T> DoWithLibManager<T>(Func<LibManager, Result<T>> action)
        {
            logger.Verbose("DoWithLibManager");
            return Result.Fail(action == null ? "Action not defined." : "LibManager not prepared.");
        }
    }

}
