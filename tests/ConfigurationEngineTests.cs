/*
 * Loads task files through ConfigurationEngine.LoadTaskConfiguration and checks its failures and
 * bookkeeping. Malformed XML throws XmlException. A Type that cannot be resolved is reported
 * through MessageLogged, throws TypeLoadException and leaves TaskQueue empty. A known task loaded
 * with false appears in TaskNames, while GetTask returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using IpPbxConfigurationEngine;
using Xunit;

namespace Tests
{
    public class ConfigurationEngineTests
    {
        /// <summary>
        /// Returns the path of a new temporary file holding the XML; the caller deletes it.
        /// </summary>
        private static string WriteTaskFile(string xml)
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, xml);
            return file;
        }

        [Fact]
        public void LoadingATaskFileThatIsNotWellFormedThrows()
        {
            var file = WriteTaskFile("<IpPbxConfiguration><Task>");
            Assert.Throws<XmlException>(() => new ConfigurationEngine().LoadTaskConfiguration(file, true));
            File.Delete(file);
        }

        [Fact]
        public void LoadingATaskOfAnUnknownTypeLogsAndThrows()
        {
            var file = WriteTaskFile("<IpPbxConfiguration xmlns=\"http://www.pbxvendor.example/schemas/2008/IpPbxConfiguration\">" +
                "<Task Id=\"T1\" Type=\"No.Such.Task, NoSuchAssembly\" /></IpPbxConfiguration>");
            var engine = new ConfigurationEngine();
            var messages = new List<string>();
            engine.MessageLogged += (sender, e) => messages.Add(e.Message);
            Assert.Throws<TypeLoadException>(() => engine.LoadTaskConfiguration(file, true));
            Assert.Contains(messages, m => m.Contains("Type not found No.Such.Task, NoSuchAssembly"));
            Assert.Empty(engine.TaskQueue);
            File.Delete(file);
        }

        [Fact]
        public void GetTaskOfAKnownTaskThatIsNotQueuedIsNull()
        {
            var file = WriteTaskFile("<IpPbxConfiguration xmlns=\"http://www.pbxvendor.example/schemas/2008/IpPbxConfiguration\">" +
                "<Task Id=\"Dcf\" Type=\"ConfigurationTasks.DcfConfigTask, ConfigurationTasks\" /></IpPbxConfiguration>");
            var engine = new ConfigurationEngine();
            // With false the task is only known by name and not queued, so GetTask finds nothing.
            engine.LoadTaskConfiguration(file, false);
            Assert.Contains("Dcf", engine.TaskNames);
            Assert.Null(engine.GetTask("Dcf"));
            File.Delete(file);
        }
    }
}
