using System;
using System.Collections.Generic;
using Ixvera.Proglibs.Ipc2;

/// <summary>
/// Declared outside any namespace, so the module name constant is reached from the global
/// namespace.
/// </summary>
struct Defines
{
    public const string ModuleName = "SSM2I";
}

namespace Ixvera.IFace.Ssm2i
{
    /// <summary>
    /// Numbering starts at 0 and each member takes the next value, so inserting or reordering
    /// members shifts every later identifier; both ends of a connection must be built from the same
    /// list.
    /// </summary>
    public enum FunctionID
    {
        /// <summary>
        /// Identifiers are grouped by interface, each group opening with its _REMOVE_REF entry
        /// followed by the interface's methods in declaration order.
        /// </summary>
        SSMMANAGER__CONNECT = 0,
        SSMMANAGER__REMOVE_REF,
        SSMMANAGER_GET_SETTINGS_SERVER,
        SSMMANAGER_REGISTER_CLIENT,
        SERVERSESSION__REMOVE_REF,
        SERVERSESSION_REGISTER_POWER_MANAGEMENT,
        SERVERSESSION_REGISTER_SYSTEM_POWER_STATE,
        SERVERSESSION_REGISTER_SYSTEM_MODE,
        SERVERSESSION_REGISTER_PREPARE_SHUTDOWN,
        SERVERSESSION_REGISTER_SYSTEM_BEHAVIOR,
        SERVERSESSION_TOGGLE_SYSTEM_POWER_STATUS,
        SERVERSESSION_SYSTEM_MODE_REQUEST,
        SERVERSESSION_SHUTDOWN_REQUEST,
        SERVERSESSION_REQUEST_REBOOT_REGARDLESS_OF_JOB_IN_QUEUE,
        SERVERSESSION_REGISTER_POWER_SAVER,
        SERVERSESSION_UNREGISTER_CLIENT,
        MODULEPOWERSERVER__REMOVE_REF,
        MODULEPOWERSERVER_MODULE_STATE_CHANGED,
        MODULEPOWERCLIENT__REMOVE_REF,
        MODULEPOWERCLIENT_PREPARE_FOR_POWER_SAVING,
        MODULEPOWERCLIENT_WAKEUP,
        MODULEPOWERCLIENT_SLEEP_REQUESTED,
        POWERSTATESERVER__REMOVE_REF,
        POWERSTATESERVER_CONFIRM_SYSTEM_POWER_STATE,
        POWERSTATESERVER_IS_LOW_POWER_TIMER_ENABLED,
        POWERSTATESERVER_SET_LOW_POWER_TIMER_ENABLED,
        POWERSTATECLIENT__REMOVE_REF,
        POWERSTATECLIENT_SYSTEM_POWER_STATE_CHANGED,
        SYSTEMMODESERVER__REMOVE_REF,
        SYSTEMMODESERVER_MODULE_MODE_PREPARED,
        SYSTEMMODECLIENT__REMOVE_REF,
        SYSTEMMODECLIENT_PREPARE_MODULE_MODE,
        SYSTEMMODECLIENT_SYSTEM_MODE_CHANGED,
        SHUTDOWNSERVER__REMOVE_REF,
        SHUTDOWNSERVER_SHUTDOWN_PREPARED,
        SHUTDOWNCLIENT__REMOVE_REF,
        SHUTDOWNCLIENT_PREPARE_FOR_SHUTDOWN,
        SYSTEMBEHAVIORSERVER__REMOVE_REF,
        SYSTEMBEHAVIORSERVER_SET_WORK_FOR_ENGINE,
        SYSTEMBEHAVIORSERVER_SET_HO_GO_STATUS,
        SYSTEMBEHAVIORSERVER_SET_ORE_PRESENT,
        SYSTEMBEHAVIORSERVER_SET_MRE_PRESENT,
        POWERSAVERSERVER__REMOVE_REF,
        POWERSAVERSERVER_GET_WAKEUP_TIME,
        POWERSAVERSERVER_POWERSAVING_MODE_EXITED,
        POWERSAVERSERVER_TIMER_EXPIRED,
        POWERSAVERSERVER_WAKEUP_EVENT,
        POWERSAVERCLIENT__REMOVE_REF,
        POWERSAVERCLIENT_ENTER_POWERSAVING_MODE,
        SETTINGS__REMOVE_REF,
        SETTINGS_GET_SETTING,
        SETTINGS_SET_SETTING,
        SETTINGS_GET_POSSIBLE_VALUES
    }

    /// <summary>
    /// Requested through IServerSession.SystemModeRequest and announced to modules through
    /// ISystemModeClient, which first prepares each module and then reports the change.
    /// </summary>
    public enum SystemMode
    {
        NormalUser, // Normal operating mode
        Service // Service mode
    }

    /// <summary>
    /// The two "Going" states are transitional and are left once the request is confirmed through
    /// IPowerStateServer.ConfirmSystemPowerState.
    /// </summary>
    public enum SystemPowerStatus
    {
        Ready,           // Powered Normally
        GoingToLowPower, // System Requested to Low Power, Waiting for Confirmation
        GoingToSleep,    // System Requested to Sleep, Waiting for Confirmation
        LowPower,        // Confirmed in Low Power
        Sleep            // Confirmed in Sleep
    }

    /// <summary>
    ///  Specifies the reason for a power state transition
    /// </summary>
    public enum StateTransitionReason
    {
        StateTransitionOnly, // The state transition is performed without
                             // shut down or reboot of the machine
        Shutdown,            // Shut down the operating system
        Restart,             // Restart the operating system
        Reboot               // Restart the machine
    }

    /// <summary>
    /// Reported by a module through IModulePowerServer.ModuleStateChanged.
    /// </summary>
    public enum ModuleStatus
    {
        Busy,   // In-use and doing some work
        BackgroundProcessing,  // Busy doing some background processing that will take longer to complete than MaximumBackGroundProcessingTime
        Idle,   // No Job will be started in the next 30s.
        PowerSavingPrepared,   // Module finished for powersaving and waits for module to sleep
    }

    public enum WakeupReason
    {
        PluginOccured,     // Plugin occured, system must be waked up due to this reason
        ManualOnPushed,    // Manual on push button. This wakeup reason is only valid to Service
                           // module. System must prohibit power saving to use manual on function
    }

    /// <summary>
    /// Mirrors the last three members of StateTransitionReason but is numbered from 0, so the two
    /// enums cannot be converted into each other by value.
    /// </summary>
    public enum ShutdownMode
    {
        Shutdown,  // Shut down the operating system
        Restart,   // Restart the operating system
        Reboot     // Restart the machine
    }

    /// <summary>
    /// Specifies work and processing mode for engine, e.g. wether it is
    /// allowed to switch to low power or sleep, etc.
    /// </summary>
    public enum HoGoStatus
    {
        Ho, // Work mode is not allowed
        Go  // Work mode is allowed
    }

    public interface IInterfaceBrokers
    {
        InterfaceBroker Ssm2i { get; }
    }
    
    /// <summary>
    /// Implemented by a module and handed to RegisterPowerManagement; the returned server is the
    /// module's channel back to the manager.
    /// </summary>
    public interface IModulePowerClient
    {
        void PrepareForPowerSaving();
        void Wakeup();
        void SleepRequested(StateTransitionReason reason);
    }
    
    public interface IModulePowerServer
    {
        void ModuleStateChanged(ModuleStatus moduleStatus);
    }
    
    public interface IPowerStateClient
    {
        void SystemPowerStateChanged(SystemPowerStatus powerStatus, StateTransitionReason reason);
    }
    
    public interface IPowerStateServer
    {
        void ConfirmSystemPowerState();
        bool IsLowPowerTimerEnabled();
        void SetLowPowerTimerEnabled(bool enabled);
    }
    
    public interface ISystemModeClient
    {
        void PrepareModuleMode(SystemMode moduleMode);
        void SystemModeChanged(SystemMode systemMode);
    }
    
    public interface ISystemModeServer
    {
        void ModuleModePrepared(SystemMode moduleMode);
    }
    
    public interface IShutdownClient
    {
        void PrepareForShutdown(ShutdownMode mode);
    }
    
    public interface IShutdownServer
    {
        void ShutdownPrepared();
    }
    
    /// <summary>
    /// Entry point of the contract: a module registers by name and receives the session through
    /// which every other registration is made.
    /// </summary>
    public interface ISsmManager
    {
        ISettings GetSettingsServer(string name);
        IServerSession RegisterClient(string clientName);
    }
    
    public interface ISystemBehaviorServer
    {
        void SetWorkForEngine(bool workTodo);
        void SetHoGoStatus(HoGoStatus status);
        void SetOrePresent(bool present);
        void SetMrePresent(bool present);
    }
    
    public interface IPowerSaverClient
    {
        void EnterPowersavingMode();
    }
    
    public interface IPowerSaverServer
    {
        DateTime GetWakeupTime();
        void PowersavingModeExited();
        void TimerExpired();
        void WakeupEvent(WakeupReason reason);
    }
    
    /// <summary>
    /// Each Register method takes the module's callback and returns the matching server interface;
    /// RegisterSystemBehavior is the one registration that takes no callback.
    /// </summary>
    public interface IServerSession
    {
        IModulePowerServer RegisterPowerManagement(IModulePowerClient client);
        IPowerStateServer RegisterSystemPowerState(IPowerStateClient client);
        ISystemModeServer RegisterSystemMode(ISystemModeClient client);
        IShutdownServer RegisterPrepareShutdown(IShutdownClient client);
        ISystemBehaviorServer RegisterSystemBehavior();
        void ToggleSystemPowerStatus();
        void SystemModeRequest(SystemMode requestedSystemMode);
        void ShutdownRequest(ShutdownMode requestedShutdownMode);
        void RequestRebootRegardlessOfJobInQueue();
        IPowerSaverServer RegisterPowerSaver(IPowerSaverClient client);
        void UnregisterClient();
    }
    
    /// <summary>
    /// Reads and writes settings in batches keyed by string.
    /// </summary>
    public interface ISettings
    {
        List<SettingItem> GetSetting(List<string> keys);
        void SetSetting(List<SettingItem> items);
        PossibleValues GetPossibleValues(string key);
    }
}
