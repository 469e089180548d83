// The library's one short example: a module that connects to the SSM (on the host named by the
// first argument, else on this machine), registers as a client and does each job once.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Ixvera.IFace.Ssm2i;

namespace Example
{
    /// <summary>
    /// The module's call-backs: each prints what the SSM calls it with.
    /// </summary>
    public class Module : IModulePowerClient, IPowerStateClient, ISystemModeClient, IShutdownClient, IPowerSaverClient
    {
        public void PrepareForPowerSaving()
        {
            Print("PrepareForPowerSaving");
        }

        public void Wakeup()
        {
            Print("Wakeup");
        }

        public void SleepRequested(StateTransitionReason reason)
        {
            Print("SleepRequested(" + reason + ")");
        }

        public void SystemPowerStateChanged(SystemPowerStatus powerStatus, StateTransitionReason reason)
        {
            Print("SystemPowerStateChanged(" + powerStatus + ", " + reason + ")");
        }

        public void PrepareModuleMode(SystemMode moduleMode)
        {
            Print("PrepareModuleMode(" + moduleMode + ")");
        }

        public void SystemModeChanged(SystemMode systemMode)
        {
            Print("SystemModeChanged(" + systemMode + ")");
        }

        public void PrepareForShutdown(ShutdownMode mode)
        {
            Print("PrepareForShutdown(" + mode + ")");
        }

        public void EnterPowersavingMode()
        {
            Print("EnterPowersavingMode");
        }

        /// <summary>
        /// The two-space indent and the prefix set call-backs apart from the section headings,
        /// which Main prints flush left.
        /// </summary>
        private static void Print(string call)
        {
            Console.WriteLine("  called back: " + call);
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            ISsmManager ssm;
            try
            {
                // Only a SocketException, such as no SSM listening on that host, becomes exit code
                // 1; anything else thrown while connecting leaves Main unhandled.
                ssm = args.Length > 0 ? SsmManagerConnector.Connect(args[0]) : SsmManagerConnector.Connect();
            }
            catch (SocketException e)
            {
                Console.Error.WriteLine("No SSM to connect to: " + e.Message);
                return 1;
            }
            // The session is the module's handle for every registration and request below, and it
            // is given up by UnregisterClient at the end, before the connection itself is closed.
            IServerSession session = ssm.RegisterClient("Example");
            // One Module object is passed to each of the five registrations that take a call-back,
            // which is why it implements all five client interfaces.
            Module module = new Module();

            Console.WriteLine("Settings");
            // Settings are reached through the SSM object, not through the session, by the name of
            // a settings server.
            ISettings settings = ssm.GetSettingsServer("Machine");
            settings.SetSetting(new List<SettingItem> { new SettingItem { Key = "Language", Value = "en" } });
            // Language is written before this read, so the read can show the value that was just
            // set; Units is read in the same call.
            foreach (SettingItem item in settings.GetSetting(new List<string> { "Language", "Units" }))
            {
                Console.WriteLine("GetSetting: " + item);
            }
            PossibleValues values = settings.GetPossibleValues("Units");
            // SubKeys and Values are parallel lists, with Values[i] holding the choices for
            // SubKeys[i]; for example, SubKeys ["Length", "Weight"] with Values [["mm", "inch"],
            // ["kg", "lb"]] prints "Length = mm|inch" and then "Weight = kg|lb".
            for (int i = 0; i < values.SubKeys.Count; i++)
            {
                Console.WriteLine("GetPossibleValues: " + values.SubKeys[i] + " = " + string.Join("|", values.Values[i]));
            }

            Console.WriteLine("Module power management");
            // Each Register call hands the module over as the call-back and returns the server
            // side, which the module uses for its own reports; here it reports itself idle.
            IModulePowerServer modulePower = session.RegisterPowerManagement(module);
            modulePower.ModuleStateChanged(ModuleStatus.Idle);

            Console.WriteLine("System power state: toggle, confirm, toggle back");
            IPowerStateServer powerState = session.RegisterSystemPowerState(module);
            // Only the first toggle is followed by ConfirmSystemPowerState; the second toggle
            // switches the power status back without one.
            session.ToggleSystemPowerStatus();
            powerState.ConfirmSystemPowerState();
            session.ToggleSystemPowerStatus();
            // The flag is set and then read back, so the printed value shows what the SSM holds
            // after the set.
            powerState.SetLowPowerTimerEnabled(true);
            Console.WriteLine("IsLowPowerTimerEnabled: " + powerState.IsLowPowerTimerEnabled());

            Console.WriteLine("System mode");
            ISystemModeServer systemMode = session.RegisterSystemMode(module);
            session.SystemModeRequest(SystemMode.Service);
            // The module reports itself prepared for the same mode that it just requested.
            systemMode.ModuleModePrepared(SystemMode.Service);

            Console.WriteLine("Shutdown: restart, then reboot");
            IShutdownServer shutdown = session.RegisterPrepareShutdown(module);
            // A restart is requested and its preparation reported, and then a reboot is requested
            // regardless of any job in the queue.
            session.ShutdownRequest(ShutdownMode.Restart);
            shutdown.ShutdownPrepared();
            session.RequestRebootRegardlessOfJobInQueue();

            Console.WriteLine("System behaviour");
            // This registration takes no call-back: through the returned server, the module only
            // tells the SSM about itself.
            ISystemBehaviorServer behavior = session.RegisterSystemBehavior();
            behavior.SetWorkForEngine(true);
            behavior.SetHoGoStatus(HoGoStatus.Go);
            behavior.SetOrePresent(true);
            behavior.SetMrePresent(false);

            Console.WriteLine("Power saver: timer expired, then a wakeup event");
            IPowerSaverServer powerSaver = session.RegisterPowerSaver(module);
            Console.WriteLine("GetWakeupTime: " + powerSaver.GetWakeupTime());
            // These three calls run one full round of power saving: the timer runs out, a wakeup
            // event follows, and the module reports that it has left power saving.
            powerSaver.TimerExpired();
            powerSaver.WakeupEvent(WakeupReason.ManualOnPushed);
            powerSaver.PowersavingModeExited();

            // Unregistering comes before disconnecting, because it is a call on the session that
            // was obtained over this connection.
            session.UnregisterClient();
            SsmManagerConnector.Disconnect(ssm);
            Console.WriteLine("Unregistered and disconnected.");
            return 0;
        }
    }
}
