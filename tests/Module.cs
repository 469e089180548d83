/*
 * Records each SSM call-back as a string and implements every client interface the tests register,
 * so one object can stand in for all of them at once. Each entry is the call's name with its
 * arguments in brackets, enums by name, as in "SleepRequested(Shutdown)", and the tests compare
 * these strings exactly. Note and TakeCalls lock the same list. Because of this, a call noted
 * while the calls are being taken can be neither lost nor half copied.
 */
using System.Collections.Generic;
using Ixvera.IFace.Ssm2i;

namespace Ixvera.IFace.Ssm2i.Tests
{
    /// <summary>
    /// A module's call-backs, each noting how the SSM called it.
    /// </summary>
    public class Module : IModulePowerClient, IPowerStateClient, ISystemModeClient, IShutdownClient, IPowerSaverClient
    {
        /// <summary>
        /// Also serves as the lock object for every access.
        /// </summary>
        private readonly List<string> mCalls = new List<string>();

        /// <summary>
        /// The calls so far, which are forgotten then.
        /// </summary>
        public List<string> TakeCalls()
        {
            lock (mCalls)
            {
                // Copying and clearing under one lock means each noted call is returned exactly
                // once.
                List<string> calls = new List<string>(mCalls);
                mCalls.Clear();
                return calls;
            }
        }

        public void PrepareForPowerSaving()
        {
            Note("PrepareForPowerSaving");
        }

        public void Wakeup()
        {
            Note("Wakeup");
        }

        /// <summary>
        /// The reason is printed by its enum name.
        /// </summary>
        public void SleepRequested(StateTransitionReason reason)
        {
            Note("SleepRequested(" + reason + ")");
        }

        public void SystemPowerStateChanged(SystemPowerStatus powerStatus, StateTransitionReason reason)
        {
            Note("SystemPowerStateChanged(" + powerStatus + ", " + reason + ")");
        }

        public void PrepareModuleMode(SystemMode moduleMode)
        {
            Note("PrepareModuleMode(" + moduleMode + ")");
        }

        public void SystemModeChanged(SystemMode systemMode)
        {
            Note("SystemModeChanged(" + systemMode + ")");
        }

        /// <summary>
        /// The mode is printed by its enum name, e.g. "PrepareForShutdown(Restart)".
        /// </summary>
        public void PrepareForShutdown(ShutdownMode mode)
        {
            Note("PrepareForShutdown(" + mode + ")");
        }

        public void EnterPowersavingMode()
        {
            Note("EnterPowersavingMode");
        }

        private void Note(string call)
        {
            lock (mCalls)
            {
                mCalls.Add(call);
            }
        }
    }
}
