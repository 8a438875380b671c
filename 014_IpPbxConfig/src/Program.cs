using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using IpPbxConfigUtility;
using IpPbxConfigurationEngine;
using RJH.CommandLineHelper;

namespace IpPbxConfig
{
    /// <summary>
    /// The IpPbx configuration tool: parses the switches into <see cref="CommandLineParameters"/>
    /// and runs what they ask for.
    /// </summary>
    ///
    public static class Program
    {
        /// <summary>
        /// Entry point. Returns an <see cref="ExitCode"/>.
        /// </summary>
        ///
        public static int Main(string[] args)
        {
            // Elevation is read from the thread's principal, which is the process's Windows identity.
            AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
            Assembly assembly = Assembly.GetExecutingAssembly();
            Console.Title = assembly.GetCustomAttribute<AssemblyTitleAttribute>().Title + " " + assembly.GetName().Version;

            CommandLineParameters parameters = new CommandLineParameters();
            Parser parser = new Parser(args, parameters);
            if (!parser.Parse() || parameters.ShowHelp || args.Length == 0)
            {
                if (parser.Error != null)
                {
                    Console.WriteLine(parser.Error);
                }
                CommandLineParameters.PrintHelp(parser);
                return (int)(parser.Error == null ? ExitCode.Success : ExitCode.InvalidArguments);
            }

            SwitchInfo elevationRequired = parser.Switches.FirstOrDefault(s => s.IsSet && s.Attribute == SwitchAttribute.ElevationRequired);
            if (elevationRequired != null && !IsElevated())
            {
                Console.Error.WriteLine("Administrator rights are required to use {0} in an elevated command prompt!",
                    elevationRequired.Description.Split('\t')[0]);
                return (int)ExitCode.NotElevated;
            }

            try
            {
                IpPbxServiceControllerExtensions.GenerateConsoleOutput = true;
                if (parameters.ServiceStop)
                {
                    new IpPbxServices().Stop(false);
                }
                if (parameters.ServiceStart)
                {
                    new IpPbxServices().Start();
                }
                if (parameters.ValidateConfigurationFile != null)
                {
                    RunTaskFile(parameters, parameters.ValidateConfigurationFile, false);
                }
                if (parameters.ConfigurationFile != null)
                {
                    RunTaskFile(parameters, parameters.ConfigurationFile, true);
                }
                return (int)ExitCode.Success;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(parameters.ExtendedExceptions ? ex.ToString() : ex.Message);
                return (int)((ex as IpPbxConfigException)?.ExitCode ?? ExitCode.Exception);
            }
        }

        /// <summary>
        /// True when the thread's principal is in the Administrators role.
        /// </summary>
        ///
        private static bool IsElevated()
        {
            return Thread.CurrentPrincipal is WindowsPrincipal principal && principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Loads the task file into the engine with the /cp arguments, validates its tasks and,
        /// when asked to, runs them.
        /// </summary>
        ///
        private static void RunTaskFile(CommandLineParameters parameters, string configurationFile, bool run)
        {
            LoadConfigurationTasks();
            using (ConfigurationEngine engine = new ConfigurationEngine())
            {
                foreach (string argument in (parameters.UnattendedArguments ?? String.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] nameValue = argument.Split(new[] { '=' }, 2);
                    if (nameValue.Length != 2)
                    {
                        throw new IpPbxConfigException(ExitCode.InvalidArguments, "/cp: '" + argument + "' is not name=value");
                    }
                    engine.CommandLineParameters[nameValue[0]] = nameValue[1];
                }
                engine.MessageLogged += (sender, e) =>
                {
                    if (e.TraceEventType != System.Diagnostics.TraceEventType.Verbose || parameters.DebugOutput)
                    {
                        Console.WriteLine("[{0}] {1}: {2}", e.TraceEventType, e.MethodName, e.Message);
                    }
                };
                engine.LoadTaskConfiguration(configurationFile, true);
                if (!engine.ValidateQueuedTaskParameter())
                {
                    throw new IpPbxConfigException(ExitCode.ValidationFailed, "Task parameter validation failed: " + configurationFile);
                }
                if (run)
                {
                    engine.RunQueue();
                }
            }
        }

        /// <summary>
        /// Loads the ConfigurationTasks assembly when it lies beside the program, so that the
        /// engine finds its task types.
        /// </summary>
        ///
        private static void LoadConfigurationTasks()
        {
            try
            {
                Assembly.Load("ConfigurationTasks");
            }
            catch (FileNotFoundException)
            {
            }
        }
    }
}
