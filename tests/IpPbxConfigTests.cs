using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using IpPbxConfigurationEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A task of the test assembly: needs the parameter Greeting and logs it when it runs.
    /// </summary>
    [ConfigurationTask]
    public class GreetingTask : BaseConfigurationTask
    {
        public override void OnLoad()
        {
        }

        public override bool ValidateParameter() => IsParameterNonEmptyString("Greeting");

        protected override void DoWork() => LogMessage(TraceEventType.Information, "Greeting is {0}", Parameters["Greeting"]);
    }

    /// <summary>
    /// IpPbxConfig run through its Main, with the console captured (so one test at a time, with the
    /// other store and console users).
    /// </summary>
    [Collection("Store")]
    public class IpPbxConfigTests
    {
        private const string Ns = "http://www.pbxvendor.example/schemas/2008/IpPbxConfiguration";

        private static string WriteTaskFile(string xml)
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, xml);
            return file;
        }

        private static string GreetingTaskFile(string greeting) => WriteTaskFile(
            "<IpPbxConfiguration xmlns=\"" + Ns + "\"><Task Id=\"Greet\" Type=\"Tests.GreetingTask, Tests\">" +
            "<Parameter Name=\"Greeting\">" + greeting + "</Parameter></Task></IpPbxConfiguration>");

        /// <summary>
        /// Runs Main as the given user and returns its exit code and everything it wrote.
        /// </summary>
        private static (int ExitCode, string Output) Run(IPrincipal user, params string[] args)
        {
            var output = new StringWriter();
            var (stdout, stderr, principal) = (Console.Out, Console.Error, Thread.CurrentPrincipal);
            Console.SetOut(output);
            Console.SetError(output);
            Thread.CurrentPrincipal = user;
            try
            {
                return (IpPbxConfig.Program.Main(args), output.ToString());
            }
            finally
            {
                Console.SetOut(stdout);
                Console.SetError(stderr);
                Thread.CurrentPrincipal = principal;
            }
        }

        private static (int ExitCode, string Output) Run(params string[] args) =>
            Run(new WindowsPrincipal(WindowsIdentity.GetCurrent()), args);

        [Fact]
        public void HelpListsEverySwitchInAlignedColumnsAndAnUnknownSwitchFails()
        {
            var (exitCode, output) = Run("/?");
            Assert.Equal(0, exitCode);
            Assert.Contains("Changes the IpPbx configuration.", output);
            var lines = output.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Where(l => l.StartsWith("  /")).ToList();
            Assert.Equal(33, lines.Count);
            var column = lines[0].IndexOf("Show this help", StringComparison.Ordinal);
            Assert.Equal(column, lines.Single(l => l.StartsWith("  /c ")).IndexOf("Use \"Config File\"", StringComparison.Ordinal));
            Assert.Contains(new string(' ', column) + "Must set the backup filename (/file)", output);

            (exitCode, output) = Run("/nosuchswitch");
            Assert.Equal(2, exitCode);
            Assert.Contains("Unknown argument '/nosuchswitch'.", output);
            Assert.Contains("Changes the IpPbx configuration.", output);
        }

        [Theory]
        [InlineData("<IpPbxConfiguration><Task>", "Unexpected end of file")]
        [InlineData("<IpPbxConfiguration xmlns=\"" + Ns + "\"><Task Id=\"T1\" /></IpPbxConfiguration>", "The required attribute 'Type' is missing.")]
        [InlineData("<IpPbxConfiguration xmlns=\"" + Ns + "\"><Task Id=\"T1\" Type=\"No.Such.Task, NoSuchAssembly\" /></IpPbxConfiguration>", "Type No.Such.Task, NoSuchAssembly not found")]
        public void ValidatingABadTaskFileFailsWithTheReason(string xml, string reason)
        {
            var (exitCode, output) = Run("/vc", WriteTaskFile(xml));
            Assert.Equal(1, exitCode);
            Assert.Contains(reason, output);
        }

        [Fact]
        public void ValidatingReadsTheTaskParametersOfTheFile()
        {
            Assert.Equal(0, Run("/vc", GreetingTaskFile("hello")).ExitCode);
            var (exitCode, output) = Run("/vc", GreetingTaskFile(""));
            Assert.Equal(4, exitCode);
            Assert.Contains("Task parameter validation failed", output);
        }

        [Fact]
        public void ConfigurationRunsTheTasksWithTheCommandLineArgumentsOverTheFile()
        {
            var (exitCode, output) = Run("/c", GreetingTaskFile("hello"), "/cp", "Greeting=hi there;Other=1");
            Assert.Equal(0, exitCode);
            Assert.Contains("Greeting is hi there", output);
        }

        [Fact]
        public void AnElevationRequiredSwitchIsRefusedWithoutAdministratorRights()
        {
            var user = new WindowsPrincipal(new WindowsIdentity("nobody"));
            var (exitCode, output) = Run(user, "/c", GreetingTaskFile("hello"));
            Assert.Equal(3, exitCode);
            Assert.Contains("Administrator rights are required to use /c \"Config File\"", output);
            Assert.DoesNotContain("Greeting is", output);
        }
    }
}
