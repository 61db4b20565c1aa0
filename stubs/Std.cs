// Stand-in for the parts of the C++ standard library that the program calls: exception_ptr with
// its shared count, and the iterator base.
namespace std
{
    /// <summary>
    /// _Data1 is the exception's data and _Data2 the count of its owners.
    /// </summary>
    internal unsafe struct exception_ptr
    {
        internal void* _Data1;
        internal void* _Data2;
    }

    internal unsafe struct _Iterator_base12
    {
        internal void* _Myproxy;
        internal _Iterator_base12* _Mynextiter;
    }

    internal struct jv { }
}

internal static unsafe partial class Module1
{
    internal static void __ExceptionPtrCopy(std.exception_ptr* dst, std.exception_ptr* src)
    {
        dst->_Data1 = src->_Data1;
        dst->_Data2 = src->_Data2;
        if (dst->_Data2 != null) ++*(int*)dst->_Data2;
    }

    /// <summary>
    /// The last owner frees the data and the count.
    /// </summary>
    internal static void __ExceptionPtrDestroy(std.exception_ptr* p)
    {
        if (p->_Data2 != null && --*(int*)p->_Data2 == 0)
        {
            free(p->_Data1);
            free(p->_Data2);
        }
        p->_Data1 = null;
        p->_Data2 = null;
    }
}
