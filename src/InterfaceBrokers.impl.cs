/*
 * Bundles a single InterfaceBroker, exposed as Ssm2i, for marshallers.
 */
namespace Ixvera.IFace.Ssm2i
{
	public class InterfaceBrokers :  IInterfaceBrokers
	{
		public InterfaceBrokers()
		{
			Ssm2i = new InterfaceBroker();
		}
		public InterfaceBroker Ssm2i
		{
			get;
		}
	};
}
