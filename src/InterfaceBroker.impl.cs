/*
 * Creates the client-side proxies and server-side stubs for the remote interfaces of the ssm2i
 * module, and unwraps stubs back to the local objects they serve. Each interface gets the same
 * trio of members: a proxy factory that wraps a remote stub id and its ConnectionHandler, a stub
 * factory that binds a key, an id and a local instance, and an accessor that returns the instance
 * a stub holds. Marshallers and the connector never construct proxies or stubs directly. They
 * reach these methods through IInterfaceBrokers.Ssm2i inside the factory delegates they hand to
 * ConnectionHandler.
 */
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Ssm2i
{
	/// <summary>
	/// Every member is virtual, so a subclass exposed through a custom IInterfaceBrokers can swap
	/// in its own proxy or stub types without touching the marshallers that call it.
	/// </summary>
	public class InterfaceBroker
	{
		/// <summary>
		/// The id is the remote stub id read from the wire; SsmManagerMarshaller.Decode calls this
		/// only on a client connection, inside the factory it hands to GetOrCreateProxy.
		/// </summary>
		public virtual IProxy MakeSsmManagerProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new SsmManagerProxy(id, ch, brokers);
		}

		/// <summary>
		/// The same brokers object is passed into the stub, so objects it returns from later calls
		/// are marshalled with the same factories; RegisterServerUsingBrokers and
		/// SsmManagerMarshaller.Encode both reach this with the local ISsmManager captured in their
		/// delegate.
		/// </summary>
		public virtual IStub MakeSsmManagerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ISsmManager instance)
		{
			return new SsmManagerStub(key, id, ch, brokers, instance);
        }

		/// <summary>
		/// The stub must be an SsmManagerStub: for any other IStub the 'as' cast gives null and
		/// reading Instance throws NullReferenceException, and a null stub does the same.
		/// </summary>
		public virtual ISsmManager GetSsmManagerInstance(IStub stub)
		{
			return (stub as SsmManagerStub).Instance;
		}

		public virtual IProxy MakeServerSessionProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new ServerSessionProxy(id, ch, brokers);
		}

		/// <summary>
		/// ServerSessionMarshaller.Encode reaches this on a server connection through the delegate
		/// it gives GetOrCreateStub, for example when RegisterClient returns a session.
		/// </summary>
		public virtual IStub MakeServerSessionStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IServerSession instance)
		{
			return new ServerSessionStub(key, id, ch, brokers, instance);
        }

		/// <summary>
		/// Used by ServerSessionMarshaller.Decode on the server to turn a received stub id back
		/// into the local session; the same cast rule as the other accessors applies.
		/// </summary>
		public virtual IServerSession GetServerSessionInstance(IStub stub)
		{
			return (stub as ServerSessionStub).Instance;
		}

		public virtual IProxy MakeModulePowerServerProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new ModulePowerServerProxy(id, ch, brokers);
		}

		public virtual IStub MakeModulePowerServerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IModulePowerServer instance)
		{
			return new ModulePowerServerStub(key, id, ch, brokers, instance);
        }

		/// <summary>
		/// Each accessor casts to exactly the class its own stub factory builds, so a subclass that
		/// overrides a Make…Stub method must override the matching Get…Instance as well.
		/// </summary>
		public virtual IModulePowerServer GetModulePowerServerInstance(IStub stub)
		{
			return (stub as ModulePowerServerStub).Instance;
		}

		public virtual IProxy MakeModulePowerClientProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new ModulePowerClientProxy(id, ch, brokers);
		}

		public virtual IStub MakeModulePowerClientStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IModulePowerClient instance)
		{
			return new ModulePowerClientStub(key, id, ch, brokers, instance);
        }

		public virtual IModulePowerClient GetModulePowerClientInstance(IStub stub)
		{
			return (stub as ModulePowerClientStub).Instance;
		}

		public virtual IProxy MakePowerStateServerProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new PowerStateServerProxy(id, ch, brokers);
		}

		public virtual IStub MakePowerStateServerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IPowerStateServer instance)
		{
			return new PowerStateServerStub(key, id, ch, brokers, instance);
        }

		public virtual IPowerStateServer GetPowerStateServerInstance(IStub stub)
		{
			return (stub as PowerStateServerStub).Instance;
		}

		public virtual IProxy MakePowerStateClientProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new PowerStateClientProxy(id, ch, brokers);
		}

		public virtual IStub MakePowerStateClientStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IPowerStateClient instance)
		{
			return new PowerStateClientStub(key, id, ch, brokers, instance);
        }

		public virtual IPowerStateClient GetPowerStateClientInstance(IStub stub)
		{
			return (stub as PowerStateClientStub).Instance;
		}

		public virtual IProxy MakeSystemModeServerProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new SystemModeServerProxy(id, ch, brokers);
		}

		public virtual IStub MakeSystemModeServerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ISystemModeServer instance)
		{
			return new SystemModeServerStub(key, id, ch, brokers, instance);
        }

		public virtual ISystemModeServer GetSystemModeServerInstance(IStub stub)
		{
			return (stub as SystemModeServerStub).Instance;
		}

		public virtual IProxy MakeSystemModeClientProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new SystemModeClientProxy(id, ch, brokers);
		}

		public virtual IStub MakeSystemModeClientStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ISystemModeClient instance)
		{
			return new SystemModeClientStub(key, id, ch, brokers, instance);
        }

		public virtual ISystemModeClient GetSystemModeClientInstance(IStub stub)
		{
			return (stub as SystemModeClientStub).Instance;
		}

		public virtual IProxy MakeShutdownServerProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new ShutdownServerProxy(id, ch, brokers);
		}

		public virtual IStub MakeShutdownServerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IShutdownServer instance)
		{
			return new ShutdownServerStub(key, id, ch, brokers, instance);
        }

		public virtual IShutdownServer GetShutdownServerInstance(IStub stub)
		{
			return (stub as ShutdownServerStub).Instance;
		}

		public virtual IProxy MakeShutdownClientProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new ShutdownClientProxy(id, ch, brokers);
		}

		public virtual IStub MakeShutdownClientStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IShutdownClient instance)
		{
			return new ShutdownClientStub(key, id, ch, brokers, instance);
        }

		public virtual IShutdownClient GetShutdownClientInstance(IStub stub)
		{
			return (stub as ShutdownClientStub).Instance;
		}

		public virtual IProxy MakeSystemBehaviorServerProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new SystemBehaviorServerProxy(id, ch, brokers);
		}

		public virtual IStub MakeSystemBehaviorServerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ISystemBehaviorServer instance)
		{
			return new SystemBehaviorServerStub(key, id, ch, brokers, instance);
        }

		/// <summary>
		/// SystemBehaviorServer has no client-side counterpart among these factories, unlike the
		/// power, mode, shutdown and saver pairs.
		/// </summary>
		public virtual ISystemBehaviorServer GetSystemBehaviorServerInstance(IStub stub)
		{
			return (stub as SystemBehaviorServerStub).Instance;
		}

		public virtual IProxy MakePowerSaverServerProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new PowerSaverServerProxy(id, ch, brokers);
		}

		public virtual IStub MakePowerSaverServerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IPowerSaverServer instance)
		{
			return new PowerSaverServerStub(key, id, ch, brokers, instance);
        }

		public virtual IPowerSaverServer GetPowerSaverServerInstance(IStub stub)
		{
			return (stub as PowerSaverServerStub).Instance;
		}

		public virtual IProxy MakePowerSaverClientProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new PowerSaverClientProxy(id, ch, brokers);
		}

		public virtual IStub MakePowerSaverClientStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IPowerSaverClient instance)
		{
			return new PowerSaverClientStub(key, id, ch, brokers, instance);
        }

		public virtual IPowerSaverClient GetPowerSaverClientInstance(IStub stub)
		{
			return (stub as PowerSaverClientStub).Instance;
		}

		public virtual IProxy MakeSettingsProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			return new SettingsProxy(id, ch, brokers);
		}

		public virtual IStub MakeSettingsStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ISettings instance)
		{
			return new SettingsStub(key, id, ch, brokers, instance);
        }

		/// <summary>
		/// Settings objects reach the client through SsmManagerProxy.GetSettingsServer, which
		/// decodes them with SettingsMarshaller using this broker set.
		/// </summary>
		public virtual ISettings GetSettingsInstance(IStub stub)
		{
			return (stub as SettingsStub).Instance;
		}
	};
}
