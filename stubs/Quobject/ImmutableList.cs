// Stand-in shim for Quobject.Collections.Immutable.ImmutableList (older EngineIoClientDotNet builds);
// SocketIoClientDotNet 1.0.5 takes System.Collections.Immutable lists, so this forwards there.
namespace Quobject.Collections.Immutable
{
    public static class ImmutableList
    {
        public static System.Collections.Immutable.ImmutableList<T> Create<T>(params T[] items)
        {
            return System.Collections.Immutable.ImmutableList.Create(items);
        }
    }
}
