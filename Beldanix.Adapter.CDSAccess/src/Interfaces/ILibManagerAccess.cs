/*
 * Declares how callers prepare a LibManager connection, either trusted or with credentials, each
 * in a synchronous and an asynchronous form. It also declares how to pass work as a delegate that
 * receives the LibManager and returns a Result.
 */
using FluentResults;

namespace Beldanix.Adapter.CDSAccess.Interfaces
{
    using SWConfigDataClientLib;
    using System;
    using System.Threading.Tasks;

    public interface ILibManagerAccess
    {
        Result PrepareTrusted(string servername = "");
        Task<Result> PrepareTrustedAsync(string servername = "");
        Result PrepareViaCredentials(string servername, string username, string password);
        Task<Result> PrepareViaCredentialsAsync(string servername, string username, string password);
        Result DoWithLibManager(Func<LibManager, Result> action);
        /// <summary>
        /// This generic form carries a value of type T back through Result&lt;T&gt;, where the
        /// other form returns a plain Result.
        /// </summary>
        Result<T> DoWithLibManager<T>(Func<LibManager, Result<T>> action);
    }
}
