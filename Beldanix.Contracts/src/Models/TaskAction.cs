/*
 * What a task runs: executable path, arguments and daily trigger start time.
 */
using System;

namespace Beldanix.Contracts.Models
{
    public class TaskAction

    {
        public string ExecutablePath { get; set; }
        public string Arguments { get; set; }
        public DateTime DailyTriggerStartTime { get; set; }
    }
}
