// Plain stand-in for the system state manager (the SSM): the session of one registered module,
// which serves every server interface that the session hands out.
using Ixvera.IFace.Ssm2i;

namespace Ssm
{
    /// <summary>
    /// Holds the module's call-backs and its behaviour record; the requests go to the manager.
    /// </summary>
    public class Session : IServerSession, IModulePowerServer, IPowerStateServer, ISystemModeServer, IShutdownServer, ISystemBehaviorServer, IPowerSaverServer
    {
        private readonly SsmManager mManager;

        internal Session(SsmManager manager, string name)
        {
            mManager = manager;
            Name = name;
        }

        public string Name { get; }

        public bool WorkForEngine { get; private set; }

        public HoGoStatus HoGoStatus { get; private set; }

        public bool OrePresent { get; private set; }

        public bool MrePresent { get; private set; }

        internal IModulePowerClient ModulePowerClient { get; private set; }

        internal IPowerStateClient PowerStateClient { get; private set; }

        internal ISystemModeClient SystemModeClient { get; private set; }

        internal IShutdownClient ShutdownClient { get; private set; }

        internal IPowerSaverClient PowerSaverClient { get; private set; }

        public IModulePowerServer RegisterPowerManagement(IModulePowerClient client)
        {
            Print("RegisterPowerManagement");
            ModulePowerClient = client;
            return this;
        }

        public IPowerStateServer RegisterSystemPowerState(IPowerStateClient client)
        {
            Print("RegisterSystemPowerState");
            PowerStateClient = client;
            return this;
        }

        public ISystemModeServer RegisterSystemMode(ISystemModeClient client)
        {
            Print("RegisterSystemMode");
            SystemModeClient = client;
            return this;
        }

        public IShutdownServer RegisterPrepareShutdown(IShutdownClient client)
        {
            Print("RegisterPrepareShutdown");
            ShutdownClient = client;
            return this;
        }

        public ISystemBehaviorServer RegisterSystemBehavior()
        {
            Print("RegisterSystemBehavior");
            return this;
        }

        public IPowerSaverServer RegisterPowerSaver(IPowerSaverClient client)
        {
            Print("RegisterPowerSaver");
            PowerSaverClient = client;
            return this;
        }

        public void ToggleSystemPowerStatus()
        {
            Print("ToggleSystemPowerStatus");
            mManager.ToggleSystemPowerStatus();
        }

        public void SystemModeRequest(SystemMode requestedSystemMode)
        {
            Print("SystemModeRequest(" + requestedSystemMode + ")");
            mManager.SystemModeRequest(requestedSystemMode);
        }

        public void ShutdownRequest(ShutdownMode requestedShutdownMode)
        {
            Print("ShutdownRequest(" + requestedShutdownMode + ")");
            mManager.ShutdownRequest(requestedShutdownMode);
        }

        public void RequestRebootRegardlessOfJobInQueue()
        {
            Print("RequestRebootRegardlessOfJobInQueue");
            mManager.ShutdownRequest(ShutdownMode.Reboot);
        }

        /// <summary>
        /// Forgets the call-backs: the manager calls this module back no more.
        /// </summary>
        public void UnregisterClient()
        {
            Print("UnregisterClient");
            mManager.Unregister(this);
        }

        public void ModuleStateChanged(ModuleStatus moduleStatus)
        {
            Print("ModuleStateChanged(" + moduleStatus + ")");
        }

        public void ConfirmSystemPowerState()
        {
            Print("ConfirmSystemPowerState");
            mManager.ConfirmSystemPowerState();
        }

        public bool IsLowPowerTimerEnabled()
        {
            Print("IsLowPowerTimerEnabled: " + mManager.LowPowerTimerEnabled);
            return mManager.LowPowerTimerEnabled;
        }

        public void SetLowPowerTimerEnabled(bool enabled)
        {
            Print("SetLowPowerTimerEnabled(" + enabled + ")");
            mManager.LowPowerTimerEnabled = enabled;
        }

        public void ModuleModePrepared(SystemMode moduleMode)
        {
            Print("ModuleModePrepared(" + moduleMode + ")");
        }

        public void ShutdownPrepared()
        {
            Print("ShutdownPrepared");
        }

        public void SetWorkForEngine(bool workTodo)
        {
            Print("SetWorkForEngine(" + workTodo + ")");
            WorkForEngine = workTodo;
        }

        public void SetHoGoStatus(HoGoStatus status)
        {
            Print("SetHoGoStatus(" + status + ")");
            HoGoStatus = status;
        }

        public void SetOrePresent(bool present)
        {
            Print("SetOrePresent(" + present + ")");
            OrePresent = present;
        }

        public void SetMrePresent(bool present)
        {
            Print("SetMrePresent(" + present + ")");
            MrePresent = present;
        }

        public DateTime GetWakeupTime()
        {
            Print("GetWakeupTime: " + mManager.WakeupTime);
            return mManager.WakeupTime;
        }

        public void PowersavingModeExited()
        {
            Print("PowersavingModeExited");
        }

        public void TimerExpired()
        {
            Print("TimerExpired");
            mManager.EnterPowersavingMode();
        }

        public void WakeupEvent(WakeupReason reason)
        {
            Print("WakeupEvent(" + reason + ")");
            mManager.WakeupModules();
        }

        private void Print(string call)
        {
            mManager.Print(Name + ": " + call);
        }
    }
}
