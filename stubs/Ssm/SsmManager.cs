// Plain stand-in for the system state manager (the SSM), another program of the machine that
// commands its modules: it keeps the settings, the power state and the sessions of the modules,
// calls the modules back as the requests say, and prints every call it gets, with its values.
using System.Collections.Generic;
using System.IO;
using Ixvera.IFace.Ssm2i;

namespace Ssm
{
    /// <summary>
    /// The manager that modules connect to. Call-backs are made outside the lock, because a module
    /// may call the manager again while it is being called back.
    /// </summary>
    public class SsmManager : ISsmManager
    {
        private readonly TextWriter mOut;
        private readonly object mLock = new object();
        private readonly List<Session> mSessions = new List<Session>();
        private readonly Dictionary<string, Settings> mSettings = new Dictionary<string, Settings>();
        private SystemPowerStatus mPowerStatus = SystemPowerStatus.Ready;
        private StateTransitionReason mReason = StateTransitionReason.StateTransitionOnly;

        public SsmManager(TextWriter output)
        {
            mOut = TextWriter.Synchronized(output);
        }

        /// <summary>
        /// The allowed values of each settings key.
        /// </summary>
        public Dictionary<string, PossibleValues> PossibleValues { get; } = new Dictionary<string, PossibleValues>();

        public DateTime WakeupTime { get; set; } = new DateTime();

        public bool LowPowerTimerEnabled { get; set; }

        public List<Session> Sessions
        {
            get
            {
                lock (mLock)
                {
                    return new List<Session>(mSessions);
                }
            }
        }

        public ISettings GetSettingsServer(string name)
        {
            Print("GetSettingsServer(" + name + ")");
            lock (mLock)
            {
                if (!mSettings.TryGetValue(name, out Settings settings))
                {
                    settings = new Settings(this, name);
                    mSettings[name] = settings;
                }
                return settings;
            }
        }

        public IServerSession RegisterClient(string clientName)
        {
            Print("RegisterClient(" + clientName + ")");
            Session session = new Session(this, clientName);
            lock (mLock)
            {
                mSessions.Add(session);
            }
            return session;
        }

        internal void Print(string line)
        {
            mOut.WriteLine(line);
        }

        internal void Unregister(Session session)
        {
            lock (mLock)
            {
                mSessions.Remove(session);
            }
        }

        /// <summary>
        /// From Ready to GoingToLowPower, preparing the modules for power saving; from LowPower back
        /// to Ready, waking them up. In the other states it does nothing.
        /// </summary>
        internal void ToggleSystemPowerStatus()
        {
            SystemPowerStatus from;
            lock (mLock)
            {
                from = mPowerStatus;
            }
            if (from == SystemPowerStatus.Ready)
            {
                ChangePowerStatus(SystemPowerStatus.GoingToLowPower, StateTransitionReason.StateTransitionOnly);
                foreach (Session session in Sessions)
                {
                    session.ModulePowerClient?.PrepareForPowerSaving();
                }
            }
            else if (from == SystemPowerStatus.LowPower)
            {
                ChangePowerStatus(SystemPowerStatus.Ready, StateTransitionReason.StateTransitionOnly);
                WakeupModules();
            }
        }

        /// <summary>
        /// Confirms a "Going" state: GoingToLowPower becomes LowPower and GoingToSleep becomes Sleep.
        /// </summary>
        internal void ConfirmSystemPowerState()
        {
            SystemPowerStatus from;
            StateTransitionReason reason;
            lock (mLock)
            {
                from = mPowerStatus;
                reason = mReason;
            }
            if (from == SystemPowerStatus.GoingToLowPower)
            {
                ChangePowerStatus(SystemPowerStatus.LowPower, reason);
            }
            else if (from == SystemPowerStatus.GoingToSleep)
            {
                ChangePowerStatus(SystemPowerStatus.Sleep, reason);
            }
        }

        internal void SystemModeRequest(SystemMode mode)
        {
            foreach (Session session in Sessions)
            {
                session.SystemModeClient?.PrepareModuleMode(mode);
            }
            foreach (Session session in Sessions)
            {
                session.SystemModeClient?.SystemModeChanged(mode);
            }
        }

        /// <summary>
        /// Prepares the shutdown clients, then sends the system to sleep for the reason of the same
        /// name (the two enums differ in value).
        /// </summary>
        internal void ShutdownRequest(ShutdownMode mode)
        {
            foreach (Session session in Sessions)
            {
                session.ShutdownClient?.PrepareForShutdown(mode);
            }
            StateTransitionReason reason = (StateTransitionReason) System.Enum.Parse(typeof(StateTransitionReason), mode.ToString());
            ChangePowerStatus(SystemPowerStatus.GoingToSleep, reason);
            foreach (Session session in Sessions)
            {
                session.ModulePowerClient?.SleepRequested(reason);
            }
        }

        internal void EnterPowersavingMode()
        {
            foreach (Session session in Sessions)
            {
                session.PowerSaverClient?.EnterPowersavingMode();
            }
        }

        internal void WakeupModules()
        {
            foreach (Session session in Sessions)
            {
                session.ModulePowerClient?.Wakeup();
            }
        }

        private void ChangePowerStatus(SystemPowerStatus status, StateTransitionReason reason)
        {
            lock (mLock)
            {
                mPowerStatus = status;
                mReason = reason;
            }
            Print("System power status: " + status + " (" + reason + ")");
            foreach (Session session in Sessions)
            {
                session.PowerStateClient?.SystemPowerStateChanged(status, reason);
            }
        }
    }
}
