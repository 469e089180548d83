// Stand-in for the maker's runtime: the interface library names these two namespaces in using
// lines but takes nothing from them, so they are declared here, empty.
namespace Ixvera.Proglibs.Common
{
}

namespace Ixvera.Proglibs.Ipc2.Serialization
{
}
