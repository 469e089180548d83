// Plain stand-in for the system state manager (the SSM): the program that serves it to the
// modules until it is stopped. With --allow-remote it listens on every interface.
using System.Collections.Generic;
using System.Threading;
using Ixvera.IFace.Ssm2i;
using Ixvera.Proglibs.Ipc2;

namespace Ssm
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            SsmManager manager = new SsmManager(System.Console.Out);
            System.DateTime now = System.DateTime.Now;
            manager.WakeupTime = new DateTime { Day = now.Day, Month = now.Month, Year = now.Year, Hour = now.Hour, Minute = now.Minute, Second = now.Second };
            manager.PossibleValues["Language"] = new PossibleValues
            {
                SubKeys = new List<string> { "Language" },
                Values = new List<List<string>> { new List<string> { "de", "en", "fr" } }
            };
            manager.PossibleValues["Units"] = new PossibleValues
            {
                SubKeys = new List<string> { "Length", "Weight" },
                Values = new List<List<string>> { new List<string> { "mm", "inch" }, new List<string> { "kg", "lb" } }
            };
            bool allowRemote = args.Length > 0 && args[0] == "--allow-remote";
            SsmManagerConnector.RegisterServer(manager, allowRemote);
            System.Console.WriteLine("SSM listening on port " + Connector.Port + (allowRemote ? " (all interfaces)" : " (this machine)") + "; Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
