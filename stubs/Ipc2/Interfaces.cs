// Stand-in for the maker's IPC runtime Ixvera.Proglibs.Ipc2, which is not to be had: the two
// sides of a remote object, as the interface library implements them.
namespace Ixvera.Proglibs.Ipc2
{
    /// <summary>
    /// The calling side of a remote object: it stands for the stub with StubId on the other end
    /// and counts the references that it was handed.
    /// </summary>
    public interface IProxy
    {
        int StubId { get; }

        void ReleaseReferences();

        void IncreaseReferenceCount();
    }

    /// <summary>
    /// The receiving side of a remote object: it decodes the calls for its id and answers them.
    /// DecreaseReferenceCount returns the count that is left.
    /// </summary>
    public interface IStub
    {
        int Id { get; }

        object Key { get; }

        ByteStream Receive(ByteStream data, ConnectionHandler ch);

        void IncreaseReferenceCount();

        int DecreaseReferenceCount(int amount);
    }
}
