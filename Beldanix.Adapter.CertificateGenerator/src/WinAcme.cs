/*
 * Drives the external win-acme command-line client to issue, install and renew a certificate. Both
 * public operations run inside Task.Run and turn an exception thrown in the delegate into a failed
 * result rather than a faulted task. File paths come from the running executable's directory: the
 * client sits in a win-acme subfolder and the Beldanix CLI sits beside the executable.
 * GenerateAndInstallCertificate builds a long argument string that points the client's
 * installation and DNS validation scripts back at the Beldanix CLI. Both operations then pass
 * their arguments to ExeuteWinAcmeClient, which starts the process, streams its output into the
 * logger and maps its exit code onto the result.
 */
using FluentResults;
using Beldanix.Contracts.Interfaces;
using Serilog;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Beldanix.Adapter.CertificateGenerator
{
    // https://www.win-acme.com/reference/cli
    public class WinAcme : IBeldanixCertificateGenerator
    {
        /// <summary>
        /// GetBeldanixAndAcmeFilePaths joins these names onto the running executable's directory.
        /// </summary>
        private const string WinAcmeExe = "wacs.exe";
        private const string WinAcmeDir = "win-acme";
        private const string BeldanixCliExe = "Beldanix.Cli.exe";
        private readonly ILogger logger;

        public WinAcme(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Generates and installs a certificate, using win-acme cli to generate certificate and
        /// certificates.pfx file in Beldanix config folder
        /// </summary>
        public Task<Result> GenerateAndInstallCertificate(string servername, string emailAddress, IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            return Task.Run((() =>
            {
                logger.Verbose("GenerateAndInstallCertificate");
                try
                {
                    // Resolves the paths here so the CLI path can be embedded in the script
                    // arguments. ExeuteWinAcmeClient resolves and checks them again by itself.
                    var installScriptResult = GetBeldanixAndAcmeFilePaths();
                    if (installScriptResult.IsFailed)
                    {
                        return Result.Fail("Could not get Beldanix location.");
                    }

                    var (beldanixCliFileName, acmeClientFileName) = installScriptResult.Value;
                    if (!File.Exists(acmeClientFileName))
                    {
                        // Win-acme client does not exist
                        logger.Error("Could not find win-acme client {acmeClientFileName}", acmeClientFileName);
                        return Result.Fail("Could not find win-acme client " + acmeClientFileName);
                    }

                    // Generate and install certificate
                    var arguments =
                        $"--verbose --closeonfinish --accepttos --emailaddress {QuoteArgument(emailAddress)} --source manual --host {QuoteArgument(servername)} " +
                        $"--notaskscheduler --installation script --script \"{beldanixCliFileName}\" " +
                        $"--scriptparameters \"install certificate --certificate-file {{CacheFile}} --password {{CachePassword}} --noTraceFile\" " +
                        $"--validationmode dns-01 --validation script --dnsscript \"{beldanixCliFileName}\" " +
                        $"--dnscreatescriptarguments \"swyxondns challenge add -t {{Token}} --noTraceFile\" --dnsdeletescriptarguments \"swyxondns challenge remove --noTraceFile\"";

                    // Doubled braces in the interpolated string above emit the literal tokens
                    // {CacheFile}, {CachePassword} and {Token} without expanding them. The email
                    // and host go through QuoteArgument, while the CLI path only gets plain
                    // quotes. The same CLI executable serves as the installation script and as the
                    // DNS-01 add and remove script.
                    logger.Verbose(arguments);
                    // The specific reason carried in exeuteResult, such as the exit code, is not
                    // passed on. Callers see only the generic failure below.
                    var exeuteResult = ExeuteWinAcmeClient(arguments);
                    if (exeuteResult.IsSuccess)
                    {
                        return Result.Ok();
                    }

                    logger.Error("Win-acme client execution failed");
                    return Result.Fail("Win-acme client execution failed");
                }
                catch (Exception e)
                {
                    // Only the exception message is logged and returned, not the stack trace.
                    logger.Error("Generate certificate failed with: {errorMessage}", e.Message);
                    return Result.Fail("Generate certificate failed with: " + e.Message);
                }
            }), cancellationToken);
        }

        /// <summary>
        /// Renews the certificate
        /// </summary>
        public Task<Result> RenewCertificate(IProgress<int> progress, CancellationToken cancellationToken)
        {
            return Task.Run((() =>
            {
                logger.Verbose("RenewCertificate");
                try
                {
                    logger.Verbose("--verbose --renew");
                    // Renewal passes no script paths. Even so, Beldanix.Cli.exe must exist,
                    // because ExeuteWinAcmeClient resolves both paths before it starts the client.
                    var exeuteResult = ExeuteWinAcmeClient("--verbose --renew");
                    if (exeuteResult.IsSuccess)
                    {
                        return Result.Ok();
                    }

                    logger.Error("Win-acme client execution failed");
                    return Result.Fail("Win-acme client execution failed");
                }
                catch (Exception e)
                {
                    logger.Error("Generate certificate failed with: {errorMessage}", e.Message);
                    return Result.Fail("Generate certificate failed with: " + e.Message);
                }
            }), cancellationToken);
        }

        /// <summary>
        /// Searches for Win-acme client and BeldanixCli and returns a tuple filepaths or failure
        /// </summary>
        private Result<Tuple<string, string>> GetBeldanixAndAcmeFilePaths()
        {
            // A null main module or file name becomes a failure result instead of an exception.
            var currentProcessPath = Process.GetCurrentProcess().MainModule?.FileName;
            if (currentProcessPath == null)
            {
                logger.Error("Could not find current process path");
                return Result.Fail("Could not find current process path");
            }

            var currentFileInfo = new FileInfo(currentProcessPath);
            var currentSolutionDirectory = currentFileInfo.DirectoryName;
            if (currentSolutionDirectory == null)
            {
                logger.Error("Could not find current process directory name");
                return Result.Fail("Could not find current process directory name");
            }

            // Example: a process at D:\app\host.exe yields D:\app\win-acme\wacs.exe and
            // D:\app\Beldanix.Cli.exe.
            var acmeClientFileName = Path.Combine(currentSolutionDirectory, WinAcmeDir, WinAcmeExe);
            var beldanixCliFileName = Path.Combine(currentSolutionDirectory, BeldanixCliExe);
            // Only the CLI's existence decides success here. The client path is returned
            // unchecked, and each caller tests it with File.Exists.
            if (File.Exists(beldanixCliFileName))
            {
                return Result.Ok(new Tuple<string, string>(beldanixCliFileName, acmeClientFileName));
            }

            // Beldanix was not found
            logger.Error("Could not find BELDANIX at {beldanixCliFileName}", beldanixCliFileName);
            return Result.Fail("Could not find BELDANIX at " + beldanixCliFileName);
        }

        /// <summary>
        /// Execute win-acme with the specified commands.
        /// </summary>
        /// <param name="command"></param>
        /// <returns>Exit code of process; a failure unless it is 0</returns>
        private Result<int> ExeuteWinAcmeClient(string command)
        {
            // RenewCertificate calls this method without resolving paths first, so the lookup and
            // both existence checks must happen here.
            var installScriptResult = GetBeldanixAndAcmeFilePaths();
            if (installScriptResult.IsFailed)
            {
                return Result.Fail("Could not get Beldanix location.");
            }

            var (beldanixCliFileName, acmeClientFileName) = installScriptResult.Value;

            if (!File.Exists(acmeClientFileName))
            {
                // Win-acme client does not exist
                logger.Error("Could not find win-acme client {acmeClientFileName}", acmeClientFileName);
                return Result.Fail("Could not find win-acme client " + acmeClientFileName);
            }

            using Process proc = new Process();
            proc.StartInfo.FileName = acmeClientFileName;
            // Shell execution must be off for standard output and error to be redirected. No
            // window is created, because the output goes to the logger instead.
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.RedirectStandardError = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.Arguments = command;
            // Each line the client writes arrives through these event callbacks. Standard output
            // is logged as information and standard error as an error.
            proc.OutputDataReceived += (sender, args) => { LogWinAcmeOutputData(args.Data); };
            proc.ErrorDataReceived += (sender, args) => { LogWinAcmeErrorData(args.Data); };
            if (!proc.Start())
            {
                return Result.Fail("Process Start failed.");
            }

            // Asynchronous reading starts after Start and before waiting, so neither pipe fills up
            // and blocks the client. The parameterless WaitForExit also waits for these readers to
            // reach end of stream.
            proc.BeginOutputReadLine();
            proc.BeginErrorReadLine();
            // The wait has no timeout, and the cancellation token does not reach this method.
            proc.WaitForExit();

            var exitCode = proc.ExitCode;
            // Exit code 0 is the only success. For example, code 1 gives the failure message
            // "Win-acme client exited with code 1".
            return exitCode == 0 ? Result.Ok(exitCode) : Result.Fail<int>($"Win-acme client exited with code {exitCode}");
        }

        private static string QuoteArgument(string value)
        {
            // Every double quote and backslash is removed before the value is wrapped in quotes,
            // so it cannot end the quoted argument early. Null becomes an empty pair of quotes.
            // Example: a"b\c becomes "abc".
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty).Replace("\\", string.Empty) + "\"";
        }

        private void LogWinAcmeOutputData(string output)
        {
            // The client's output line is passed as the Serilog message template itself, so any
            // braces in it are read as template syntax.
            logger.Information(output);
        }

        private void LogWinAcmeErrorData(string error)
        {
            logger.Error(error);
        }
    }
}
