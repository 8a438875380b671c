using System;
using System.Collections.Generic;
using System.IO;
using Beldanix.Cli;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The CLI verbs as a user runs them: the parser over the real engine (the composition root),
    /// on a temporary CDS store.
    /// </summary>
    [Collection("Store")]
    public class BeldanixCliTests : IDisposable, ILogEventSink
    {
        private readonly List<string> messages = new List<string>();
        private readonly string storeFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");

        public BeldanixCliTests()
        {
            Store.FileName = this.storeFile;
            Log.Logger = new LoggerConfiguration().MinimumLevel.Information().WriteTo.Sink(this).CreateLogger();
        }

        void ILogEventSink.Emit(LogEvent logEvent) => this.messages.Add(logEvent.RenderMessage());

        public void Dispose()
        {
            Log.Logger = Logger.None;
            File.Delete(this.storeFile);
        }

        private int Run(params string[] args)
        {
            using (var engine = new CommandlineEngine())
            {
                return new CommandlineParser(engine).Parse(args);
            }
        }

        private string RunWithConsole(out int exitCode, params string[] args)
        {
            var console = new StringWriter();
            var (output, error) = (Console.Out, Console.Error);
            Console.SetOut(console);
            Console.SetError(console);
            try
            {
                exitCode = this.Run(args);
            }
            finally
            {
                Console.SetOut(output);
                Console.SetError(error);
            }

            return console.ToString();
        }

        [Fact]
        public void HelpListsThePublicVerbsAndAnUnknownVerbIsAParseError()
        {
            var help = this.RunWithConsole(out var exitCode, "--help");
            Assert.Equal(0, exitCode);
            foreach (var verb in new[] { "show", "configure", "unregister", "reset" })
            {
                Assert.Contains("  " + verb + " ", help);
            }

            foreach (var expertVerb in new[] { "install", "swyxondns", "renew-letsencrypt" })
            {
                Assert.DoesNotContain(expertVerb, help);
            }

            var error = this.RunWithConsole(out exitCode, "frobnicate");
            Assert.NotEqual(0, exitCode);
            Assert.Contains("Unrecognized command or argument 'frobnicate'", error);
        }

        [Fact]
        public void ShowConfigurationPrintsTheStoredConfigurationAndRemoteConnector()
        {
            Store.Write("BeldanixConfiguration/IpPbxServer", new BeldanixConfiguration { ServerName = "pbx.example", ServerNameMode = BeldanixServerNameMode.Manual, TlsCertificateMode = BeldanixCertificateMode.Manual });

            Assert.Equal(0, this.Run("show", "configuration"));
            Assert.Contains(this.messages, m => m.StartsWith("BELDANIX configuration:") && m.Contains("\"pbx.example\"") && m.Contains("TLS Certificate Mode:         Manual"));
            Assert.Contains(this.messages, m => m.StartsWith("RemoteConnector configuration:") && m.Contains("Enable Remote Access:         False"));
        }

        [Fact]
        public void RemoteConnectorEnableNeedsHostsAndDisableIsStored()
        {
            Assert.Equal(3, this.Run("configure", "remoteconnector", "enable"));
            Assert.Contains("Cannot enable remote access without valid Authentication and RemoteConnector Server Hosts!", this.messages);

            Store.Write("RemoteConnectorConfig", new RemoteConnectorConfig
            {
                Enabled = true,
                AuthenticationEndpoint = new EndPoint { Host = "auth.example", Port = 9101 },
                ConnectorEndpoint = new EndPoint { Host = "rc.example", Port = 16203 },
            });
            Assert.Equal(0, this.Run("configure", "remoteconnector", "disable"));
            Assert.Equal(0, this.Run("show", "configuration"));
            Assert.Contains(this.messages, m => m.Contains("Enable Remote Access:         False") && m.Contains("\"auth.example\":9101"));
        }

        [Fact]
        public void ConfigureAutomaticIsRefusedWithoutOnlineLicensing()
        {
            Assert.Equal(3, this.Run("configure", "automatic", "-e", "a@b.example"));
            Assert.Contains("For this command Velvodex Online Licensing must be used.", this.messages);
            Assert.Null(Store.Read<BeldanixConfiguration>("BeldanixConfiguration/IpPbxServer"));
        }
    }
}
