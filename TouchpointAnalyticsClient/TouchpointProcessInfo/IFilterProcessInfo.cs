/*
 * Contract that decides whether a process is accepted and builds a T item from it.
 */
using System.Diagnostics;

namespace TouchpointProcessInfo
{
    interface IFilterProcessInfo<T>
    {
        bool IsAllowed(Process p);
        T GetItemInstance(Process p);
    }
}
