/*
 * Owns one LibManager connection to the CDS web service and runs caller-supplied actions against
 * it, turning thrown exceptions into failed Results. A Prepare method must run first: it creates
 * the LibManager, points it at the server and logs in with either the current Windows account or a
 * username and password. Until then every DoWithLibManager call fails without invoking its action.
 * The Async variants only move the matching synchronous call onto a pool thread.
 */
using FluentResults;
using Beldanix.Adapter.CDSAccess.Interfaces;
using Serilog;
using SWConfigDataClientLib;
using SWConfigDataSharedLib.Exceptions;
using System;
using System.Threading.Tasks;

namespace Beldanix.Adapter.CDSAccess
{
    public class LibManagerAccess : ILibManagerAccess
    {
        private readonly ILogger logger;
        /// <summary>
        /// Null until the first Prepare call, replaced on each later one, and shared by all
        /// DoWithLibManager calls.
        /// </summary>
        private LibManager libManager;

        public LibManagerAccess(ILogger logger)
        {
            this.logger = logger;
        }

        public Result PrepareTrusted(string servername = "")
        {
            logger.Verbose("PrepareTrusted");
            try
            {
                // The field is assigned before login, so it stays set when the login result is not
                // success or the login throws, and later DoWithLibManager calls then pass the
                // prepared check.
                this.libManager = new LibManager
                {
                    WSBaseUrl = (string.IsNullOrWhiteSpace(servername)) ? "localhost" : servername
                };
                var loginResult = libManager.ApplyCurrentWindowsAccount(string.Empty, true);
                logger.Information("Connect to CDS with username {username} and userId {userId}, result: {resultType}", loginResult.Username, loginResult.UserId, loginResult.ResultType);
                // Any result type other than the success value becomes a failed Result with a
                // generic message.
                return (loginResult.ResultType == IpPbx.Configuration.Model.Info.WindowsAuthenticationResultType.WindowsAuthenticationResultTypeSuccess) ? Result.Ok() : Result.Fail("Could not connect to CDS");
            }
            catch (SBaseException ex)
            {
                logger.Error("Prepare LibManager for CDS connection to {servername} failed with SBaseException message: {ex}", servername, ex.Message);
                return Result.Fail("Prepare LibManager for CDS connection to " + servername + " failed with SBaseException message: " + ex.Message);
            }
            catch (Exception ex)
            {
                logger.Error("Prepare LibManager for CDS connection to {servername} failed with Exception message: {ex}", servername, ex.Message);
                return Result.Fail("Prepare LibManager for CDS connection to " + servername + " failed with Exception message: " + ex.Message);
            }
        }

        public Task<Result> PrepareTrustedAsync(string servername = "")
        {
            return Task.Run(() => PrepareTrusted(servername));
        }

        public Result PrepareViaCredentials(string servername, string username, string password)
        {
            logger.Verbose("PrepareViaCredentials");
            try
            {
                this.libManager = new LibManager
                {
                    WSBaseUrl = servername
                };
                var loginResult = libManager.ApplyCredentials(username, password);
                logger.Information("Connect to CDS with username {username} and userId {userId}, result: {resultType}", loginResult.UserName, loginResult.UserId, loginResult.ResultType);
                return (loginResult.ResultType == IpPbx.Configuration.Model.Info.UserCredentialsAuthenticationResultType.UserCredentialsAuthenticationResultTypeSuccess) ? Result.Ok() : Result.Fail("Could not connect to CDS");
            }
            catch (SBaseException ex)
            {
                logger.Error("Prepare LibManager for CDS connection to {servername} failed with SBaseException message: {ex}", servername, ex.Message);
                return Result.Fail("Prepare LibManager for CDS connection to " + servername + " failed with SBaseException message: " + ex.Message);
            }
            catch (Exception ex)
            {
                logger.Error("Prepare LibManager for CDS connection to {servername} failed with Exception message: {ex}", servername, ex.Message);
                return Result.Fail("Prepare LibManager for CDS connection to " + servername + " failed with Exception message: " + ex.Message);
            }
        }

        public Task<Result> PrepareViaCredentialsAsync(string servername, string username, string password)
        {
            return Task.Run(() => PrepareViaCredentials(servername, username, password));
        }

        /// <summary>
        /// The null-action check comes first, so a null action reports "Action not defined." even
        /// on an unprepared instance. The action's own Result is returned unchanged, and any
        /// exception it throws becomes a failed Result instead of propagating.
        /// </summary>
        public Result DoWithLibManager(Func<LibManager, Result> action)
        {
            logger.Verbose("DoWithLibManager");
            if (action == null)
            {
                return Result.Fail("Action not defined.");
            }
            if (this.libManager == null)
            {
                return Result.Fail("LibManager not prepared.");
            }

            try
            {
                return action.Invoke(libManager);
            }
            catch (SBaseException ex)
            {
                logger.Error("Failed with SBaseException and message {ex}", ex.Message);
                return Result.Fail("Failed with SBaseException and message " + ex.Message);
            }
            catch (Exception ex)
            {
                logger.Error("Failed with exception {ex}", ex.Message);
                return Result.Fail("Failed with Exception and message " + ex.Message);
            }
        }

        /// <summary>
        /// Same checks and exception handling as the non-generic overload; a failure carries no
        /// value, so callers must check IsFailed before reading Value.
        /// </summary>
        public Result<T> DoWithLibManager<T>(Func<LibManager, Result<T>> action)
        {
            logger.Verbose("DoWithLibManager");
            if (action == null)
            {
                return Result.Fail("Action not defined.");
            }
            if (this.libManager == null)
            {
                return Result.Fail("LibManager not prepared.");
            }

            try
            {
                return action.Invoke(libManager);
            }
            catch (SBaseException ex)
            {
                logger.Error("Failed with SBaseException and message {ex}", ex.Message);
                return Result.Fail("Failed with SBaseException and message " + ex.Message);
            }
            catch (Exception ex)
            {
                logger.Error("Failed with exception {ex}", ex.Message);
                return Result.Fail("Failed with Exception and message " + ex.Message);
            }
        }       
    }
}
