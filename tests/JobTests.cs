using System.Collections.Generic;
using Ixvera.IFace.Ssm2i;
using Xunit;

namespace Ixvera.IFace.Ssm2i.Tests
{
    /// <summary>
    /// One test a job, from a registered client's session to the SSM stand-in and back.
    /// </summary>
    public class JobTests : SsmTest
    {
        private readonly ISsmManager mManager;
        private readonly IServerSession mSession;
        /// <summary>
        /// One recorder that each test registers as whichever clients it needs; its TakeCalls
        /// empties it between steps.
        /// </summary>
        private readonly Module mModule = new Module();

        public JobTests()
        {
            mManager = Connect();
            mSession = mManager.RegisterClient("Feeder");
        }

        [Fact]
        public void Settings()
        {
            mSsm.PossibleValues["Units"] = new PossibleValues
            {
                SubKeys = new List<string> { "Length", "Weight" },
                Values = new List<List<string>> { new List<string> { "mm", "inch" }, new List<string> { "kg" } }
            };
            ISettings settings = mManager.GetSettingsServer("Machine");
            // A second request for the same name is expected to give the very same proxy object.
            Assert.Same(settings, mManager.GetSettingsServer("Machine"));

            settings.SetSetting(new List<SettingItem> { new SettingItem { Key = "Language", Value = "de" }, new SettingItem { Key = "Units", Value = "mm" } });
            List<SettingItem> items = settings.GetSetting(new List<string> { "Units", "Language", "Never" });

            Assert.Equal(new[] { "Units=mm", "Language=de", "Never=" }, items.ConvertAll(item => item.Key + "=" + item.Value));
            // The values come back over the connection as a new object, so this relies on
            // PossibleValues comparing by content.
            Assert.Equal(mSsm.PossibleValues["Units"], settings.GetPossibleValues("Units"));
            Assert.Equal(new PossibleValues(), settings.GetPossibleValues("Never"));
        }

        [Fact]
        public void ModulePowerManagement()
        {
            // mModule is only the power management client here, so it gets no
            // SystemPowerStateChanged calls and each TakeCalls shows one call.
            IModulePowerServer server = mSession.RegisterPowerManagement(mModule);

            server.ModuleStateChanged(ModuleStatus.BackgroundProcessing);
            // Ready goes to GoingToLowPower, and each power management client gets
            // PrepareForPowerSaving.
            mSession.ToggleSystemPowerStatus();
            Assert.Equal(new[] { "PrepareForPowerSaving" }, mModule.TakeCalls());
            // A second Module is registered only to get a power state server for confirming
            // GoingToLowPower into LowPower; its own calls are not checked.
            mSession.RegisterSystemPowerState(new Module()).ConfirmSystemPowerState();
            // From LowPower the toggle goes back to Ready and wakes the modules.
            mSession.ToggleSystemPowerStatus();
            Assert.Equal(new[] { "Wakeup" }, mModule.TakeCalls());
            mSession.ShutdownRequest(ShutdownMode.Shutdown);

            Assert.Equal(new[] { "SleepRequested(Shutdown)" }, mModule.TakeCalls());
            Assert.Contains("Feeder: ModuleStateChanged(BackgroundProcessing)", mLog.ToString());
        }

        [Fact]
        public void SystemPowerState()
        {
            // As power state client, mModule sees each status change with its reason.
            IPowerStateServer server = mSession.RegisterSystemPowerState(mModule);

            mSession.ToggleSystemPowerStatus();
            server.ConfirmSystemPowerState();
            mSession.ToggleSystemPowerStatus();
            server.SetLowPowerTimerEnabled(true);
            bool enabled = server.IsLowPowerTimerEnabled();
            server.SetLowPowerTimerEnabled(false);

            // Toggle, confirm and toggle give GoingToLowPower, LowPower and Ready, with the reason
            // left at StateTransitionOnly throughout.
            Assert.Equal(new[]
            {
                "SystemPowerStateChanged(GoingToLowPower, StateTransitionOnly)",
                "SystemPowerStateChanged(LowPower, StateTransitionOnly)",
                "SystemPowerStateChanged(Ready, StateTransitionOnly)"
            }, mModule.TakeCalls());
            Assert.True(enabled);
            Assert.False(server.IsLowPowerTimerEnabled());
        }

        [Fact]
        public void SystemMode()
        {
            ISystemModeServer server = mSession.RegisterSystemMode(mModule);

            // Qualified as Ssm2i.SystemMode, since inside this class the bare name means the test
            // method SystemMode.
            mSession.SystemModeRequest(Ssm2i.SystemMode.Service);
            server.ModuleModePrepared(Ssm2i.SystemMode.Service);

            Assert.Equal(new[] { "PrepareModuleMode(Service)", "SystemModeChanged(Service)" }, mModule.TakeCalls());
            Assert.Contains("Feeder: ModuleModePrepared(Service)", mLog.ToString());
        }

        [Fact]
        public void Shutdown()
        {
            IShutdownServer server = mSession.RegisterPrepareShutdown(mModule);
            // The same recorder as shutdown and power management client puts PrepareForShutdown
            // and SleepRequested into one list in their real order.
            mSession.RegisterPowerManagement(mModule);

            mSession.ShutdownRequest(ShutdownMode.Restart);
            Assert.Equal(new[] { "PrepareForShutdown(Restart)", "SleepRequested(Restart)" }, mModule.TakeCalls());
            mSession.RequestRebootRegardlessOfJobInQueue();
            // The reboot request is expected to arrive as the mode and reason Reboot.
            Assert.Equal(new[] { "PrepareForShutdown(Reboot)", "SleepRequested(Reboot)" }, mModule.TakeCalls());
            server.ShutdownPrepared();

            Assert.Contains("Feeder: ShutdownPrepared", mLog.ToString());
        }

        [Fact]
        public void SystemBehavior()
        {
            ISystemBehaviorServer server = mSession.RegisterSystemBehavior();

            server.SetWorkForEngine(true);
            server.SetHoGoStatus(HoGoStatus.Go);
            server.SetOrePresent(true);
            server.SetMrePresent(true);

            // The only session is the one the constructor registered.
            Ssm.Session session = mSsm.Sessions[0];
            Assert.Equal((true, HoGoStatus.Go, true, true), (session.WorkForEngine, session.HoGoStatus, session.OrePresent, session.MrePresent));
            // Expected as four consecutive log lines in the order of the calls.
            Assert.Contains("Feeder: SetWorkForEngine(True)\nFeeder: SetHoGoStatus(Go)\nFeeder: SetOrePresent(True)\nFeeder: SetMrePresent(True)", mLog.ToString());
        }

        [Fact]
        public void PowerSaver()
        {
            mSsm.WakeupTime = new DateTime { Day = 24, Month = 12, Year = 2026, Hour = 6, Minute = 30, Second = 15 };
            IPowerSaverServer server = mSession.RegisterPowerSaver(mModule);
            mSession.RegisterPowerManagement(mModule);

            DateTime wakeup = server.GetWakeupTime();
            server.TimerExpired();
            server.WakeupEvent(WakeupReason.PluginOccured);
            server.PowersavingModeExited();

            // Each field is compared on its own, after the value has crossed the connection.
            Assert.Equal(new[] { 24, 12, 2026, 6, 30, 15 }, new[] { wakeup.Day, wakeup.Month, wakeup.Year, wakeup.Hour, wakeup.Minute, wakeup.Second });
            // From the four server calls, the module is expected to be told to enter power saving
            // and then to wake up, in that order.
            Assert.Equal(new[] { "EnterPowersavingMode", "Wakeup" }, mModule.TakeCalls());
            Assert.Contains("Feeder: WakeupEvent(PluginOccured)", mLog.ToString());
            Assert.Contains("Feeder: PowersavingModeExited", mLog.ToString());
        }
    }
}
