/*
 * Runs the configuration tasks through IpPbxConfig.Program.Main as from the command line. Run
 * wraps the given Task elements in a task file with the global server name ".". It calls Main with
 * /c plus any extra arguments, then returns the exit code with the captured console output.
 * Effects are read back from the per-test CDS store file, the per-test task scheduler file, and a
 * HKLM key whose value names mark features as installed. The constructor gives each test fresh
 * file names, and Dispose deletes both files and the feature key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Xml.Linq;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using Microsoft.Win32;
using SWConfigDataClientLib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The configuration tasks (ConfigurationTasks) as IpPbxConfig runs them from a task file (/c, /vc), over a
    /// temporary CDS store and task scheduler file.
    /// </summary>
    [Collection("Store")]
    public class ConfigurationTasksTests : IDisposable
    {
        private const string Ns = "http://www.pbxvendor.example/schemas/2008/IpPbxConfiguration";
        /// <summary>
        /// Value names under this key mark features as installed; tests create it to turn on
        /// feature-dependent steps.
        /// </summary>
        private const string FeaturesKey = @"SOFTWARE\Classes\Installer\Features\0F1E2D3C4B5A69788796A5B4C3D2E1F0";

        public ConfigurationTasksTests()
        {
            Store.FileName = Path.Combine(Path.GetTempPath(), "CdsStore-" + Guid.NewGuid().ToString("N") + ".xml");
            TaskScheduler.TaskStore.FileName = Path.Combine(Path.GetTempPath(), "Tasks-" + Guid.NewGuid().ToString("N") + ".xml");
        }

        public void Dispose()
        {
            // false: no exception when the test never created the key.
            Registry.LocalMachine.DeleteSubKeyTree(FeaturesKey, false);
            File.Delete(Store.FileName);
            File.Delete(TaskScheduler.TaskStore.FileName);
        }

        /// <summary>
        /// Type always resolves into the ConfigurationTasks assembly; attributes go raw into the
        /// start tag, for example Enabled="false" or NextTask="IMOn".
        /// </summary>
        private static string Task(string id, string type, string parameters = "", string attributes = "") =>
            "<Task Id=\"" + id + "\" Type=\"ConfigurationTasks." + type + ", ConfigurationTasks\" " + attributes + ">" + parameters + "</Task>";

        /// <summary>
        /// The task of that name in the task scheduler file, null when it is not registered.
        /// </summary>
        private static XElement ScheduledTask(string name) => !File.Exists(TaskScheduler.TaskStore.FileName) ? null :
            XDocument.Load(TaskScheduler.TaskStore.FileName).Root.Elements("Task").FirstOrDefault(e => (string)e.Attribute("Path") == "\\" + name);

        private static string Parameter(string name, string value) => "<Parameter Name=\"" + name + "\">" + value + "</Parameter>";

        private static (int ExitCode, string Output) Run(string command, string tasks, params string[] args)
        {
            var file = Path.GetTempFileName();
            // IpPbxServerName is "." unless overridden after the file, as in /cp
            // IpPbxServerName=other.
            File.WriteAllText(file, "<IpPbxConfiguration xmlns=\"" + Ns + "\"><GlobalParameter>" + Parameter("IpPbxServerName", ".") +
                "</GlobalParameter>" + tasks + "</IpPbxConfiguration>");
            var output = new StringWriter();
            var (stdout, stderr, principal) = (Console.Out, Console.Error, Thread.CurrentPrincipal);
            Console.SetOut(output);
            Console.SetError(output);
            // Main runs under the current Windows identity's principal; console writers and
            // principal are restored, and the file deleted, in finally even if Main throws.
            Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            try
            {
                return (IpPbxConfig.Program.Main(new[] { command, file }.Concat(args).ToArray()), output.ToString());
            }
            finally
            {
                Console.SetOut(stdout);
                Console.SetError(stderr);
                Thread.CurrentPrincipal = principal;
                File.Delete(file);
            }
        }

        private static List<User> Users() => StoreList.Read<User>(User.StoreKey);

        /// <summary>
        /// Null when no global config item matches the section, subsection and key.
        /// </summary>
        private static object Item(string section, string subSection, string key) =>
            StoreList.Read<GlobalConfigItem>(GlobalConfigItem.StoreKey).Find(x => x.Is(section, subSection, key))?.Value;

        [Fact]
        public void TheSampleTaskFileWithAllTasksValidates()
        {
            // The sample tasks.xml beside the test binaries; /vc only validates, and with /verbose
            // exactly 13 lines must contain "Validate queued task".
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tasks.xml");
            var output = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, IpPbxConfig.Program.Main(new[] { "/vc", file, "/verbose" }));
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Assert.Equal(13, output.ToString().Split('\n').Count(x => x.Contains("Validate queued task")));
        }

        [Fact]
        public void DcfTaskCreatesThePoolUserOnceAndNeedsAReachableServer()
        {
            var dcf = Task("Dcf", "DcfConfigTask");
            Assert.Contains("dcfPool user 'dcfPool' created", Run("/c", dcf).Output);
            // A second run updates the existing user instead of adding one, leaving a single user.
            Assert.Contains("dcfPool user 'dcfPool' updated", Run("/c", dcf).Output);
            var user = Assert.Single(Users());
            Assert.Equal(("dcfPool", (int)LoginDeviceType.Signaling, true, false), (user.ShortName, user.LoginDeviceType, user.SIPLoginAllowed, user.WindowsLoginAllowed));

            // With the store file gone and server name "other", the connection fails; the task
            // reports it, yet the exit code stays 0 and no user exists.
            File.Delete(Store.FileName);
            var (exitCode, output) = Run("/c", dcf, "/cp", "IpPbxServerName=other");
            Assert.Equal(0, exitCode);
            Assert.Contains("Connection to ConfigDataStore failed", output);
            Assert.Empty(Users());
        }

        [Fact]
        public void IMTaskSetsTheMessagingSystem()
        {
            Run("/c", Task("IM", "IMConfigurationTask", Parameter("UseNewIMService", "TRUE")));
            // "TRUE" sets MessagingSystem to 1 but "1" sets 0, so the digit is not taken as true
            // here.
            Assert.Equal(1, Item("CDS", "GlobalConfig", "MessagingSystem"));
            Run("/c", Task("IM", "IMConfigurationTask", Parameter("UseNewIMService", "1")));
            Assert.Equal(0, Item("CDS", "GlobalConfig", "MessagingSystem"));
        }

        [Fact]
        public void DeleteCdrsTaskSchedulesTheTaskButNotInPowerCloudMode()
        {
            var cdrs = Task("Cdrs", "DeleteCdrsConfigTask", Parameter("DeleteCdrsUserName", "cdruser") + Parameter("DeleteCdrsPassword", "secret"));
            // PowerCloudMode=true skips the task, so nothing is registered in the scheduler file.
            Assert.Contains("PowerCloud Installation --> skipping", Run("/c", cdrs, "/cp", "PowerCloudMode=true").Output);
            Assert.Null(ScheduledTask("DeleteCDRs"));

            Run("/c", cdrs);
            // After two runs, the scheduled task reads back with the given user and S4U logon.
            Run("/c", cdrs);
            var task = ScheduledTask("DeleteCDRs");
            Assert.Equal(("cdruser", "TASK_LOGON_S4U"), ((string)task.Attribute("UserId"), (string)task.Attribute("LogonType")));
        }

        [Fact]
        public void UsersGroupsTaskCreatesGroupsAndUsersOfTheInstalledFeatures()
        {
            var usersGroups = Task("UsersGroups", "UsersGroupsConfigTask", Parameter("AdministratorAccountLogin", "Administrator") +
                Parameter("AdministratorAccountUPNLogin", "admin") + Parameter("AdministratorAccountPassword", "Adm1n-Passw0rd") +
                Parameter("AdministratorAccountProfile", "IpPbxAdministrator"));
            Run("/c", usersGroups);
            // Without the feature key no groups are created.
            Assert.Empty(StoreList.Read<Group>(Group.StoreKey));

            using (var features = Registry.LocalMachine.CreateSubKey(FeaturesKey))
            {
                features.SetValue("IpPbxSrv", string.Empty);
                features.SetValue("AutoAttendant", string.Empty);
            }
            var output = Run("/c", usersGroups).Output;
            // No admin profile named IpPbxServer is stored; the task reports this yet still
            // creates groups and users.
            Assert.Contains("AdminProfile 'IpPbxServer' not found.", output);
            var groups = StoreList.Read<Group>(Group.StoreKey);
            Assert.Equal(new[] { "everyone", "sales", "support" }, groups.Select(x => x.InternalName));
            var users = Users();
            Assert.Equal(new[] { "operator", "admin" }, users.Select(x => x.ShortName));
            // The first group, everyone, has all created users as members, in their order.
            Assert.Equal(users.Select(x => x.UserID), groups[0].Members.Select(x => x.UserID));
            var relation = Assert.Single(groups[0].SignalRelations);
            Assert.Equal((1, 1), (relation.SignalToGroupId, relation.SiteId));
            // The password from the parameters logs in as the created admin user.
            Assert.Equal(users[1].UserID, new LibManager().ApplyCredentials("admin", "Adm1n-Passw0rd").UserId);
        }

        [Fact]
        public void UsersGroupsTaskLogsInAsTheContainerAdminWithTheDefaultsOfMissingParameters()
        {
            using (var features = Registry.LocalMachine.CreateSubKey(FeaturesKey))
            {
                features.SetValue("IpPbxSrv", string.Empty);
            }
            // Seeds an admin profile named IpPbxAdministrator before the container run.
            StoreList.Update<AdminProfile>(AdminProfile.StoreKey, x => x.Add(new AdminProfile { AdminProfileID = 1, Name = "IpPbxAdministrator" }));
            var container = Parameter("ContainerInstallation", "true");
            Run("/c", Task("UsersGroups", "UsersGroupsConfigTask", container));
            // Without ContainerAdminUserName the created user is cadmin.
            Assert.Equal("cadmin", Users()[0].ShortName);

            Registry.LocalMachine.DeleteSubKeyTree(FeaturesKey);
            // With the feature key gone and the name given as Admin, the run ends with exit 0 and
            // no connection failure.
            var (exitCode, output) = Run("/c", Task("UsersGroups", "UsersGroupsConfigTask", container + Parameter("ContainerAdminUserName", "Admin")));
            Assert.Equal(0, exitCode);
            Assert.DoesNotContain("Connection to ConfigDataStore failed", output);
        }

        [Fact]
        public void AStepThatNeedsAWindowsServiceEndsTheQueueWithTheErrorItReports()
        {
            using (var features = Registry.LocalMachine.CreateSubKey(FeaturesKey))
            {
                features.SetValue("IpPbxSrv", string.Empty);
            }
            // With a profile named IpPbxServer present, UsersGroups throws; the queue stops with
            // exit 1 and Dcf never logs.
            StoreList.Update<AdminProfile>(AdminProfile.StoreKey, x => x.Add(new AdminProfile { AdminProfileID = 1, Name = "IpPbxServer" }));

            var (exitCode, output) = Run("/c", Task("UsersGroups", "UsersGroupsConfigTask") + Task("Dcf", "DcfConfigTask"));
            Assert.Equal(1, exitCode);
            Assert.Contains("Exception in Task 'UsersGroups'", output);
            Assert.DoesNotContain("dcfPool", output);
        }

        [Fact]
        public void TheQueueFollowsEnabledNextTaskAndNextTaskWhenSkipped()
        {
            var cdrsParameters = Parameter("DeleteCdrsUserName", "cdruser") + Parameter("DeleteCdrsPassword", "secret");
            // IMOff is disabled and jumps to Cdrs, skipping Dcf; Cdrs names IMOn next, skipping
            // Dcf2. So no user is made, DeleteCDRs gets scheduled, and IMOn with false leaves
            // MessagingSystem at 0.
            var (exitCode, output) = Run("/c",
                Task("IMOff", "IMConfigurationTask", string.Empty, "Enabled=\"false\" NextTaskWhenSkipped=\"Cdrs\"") +
                Task("Dcf", "DcfConfigTask") +
                Task("Cdrs", "DeleteCdrsConfigTask", cdrsParameters, "NextTask=\"IMOn\"") +
                Task("Dcf2", "DcfConfigTask") +
                Task("IMOn", "IMConfigurationTask", Parameter("UseNewIMService", "false")));

            Assert.Equal(0, exitCode);
            Assert.Empty(Users());
            Assert.NotNull(ScheduledTask("DeleteCDRs"));
            Assert.Equal(0, Item("CDS", "GlobalConfig", "MessagingSystem"));
        }
    }
}
