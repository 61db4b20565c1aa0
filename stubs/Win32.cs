// Stand-in for the parts of Windows, the C runtime and COM support that the program calls: handles,
// critical sections, the last error, DCs, the current directory, VARIANT copies and raised errors.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

internal struct HKEY__ { }

internal struct HINSTANCE__ { }

internal struct HDC__ { }

internal struct HWND__ { }

internal struct tagRECT { internal int left, top, right, bottom; }

/// <summary>
/// A lock that the owning thread may enter again: a handle to the object a Monitor locks.
/// </summary>
internal struct CRITICAL_SECTION { internal nint lockObject; }

internal struct tagVARIANT
{
    internal ushort vt;
    internal ulong value;
}

internal struct _variant_t
{
    internal ushort vt;
    internal ulong value;
}

internal static unsafe partial class Module1
{
    [ThreadStatic] static uint lastError;

    internal static int InitializeCriticalSectionEx(CRITICAL_SECTION* section, uint spinCount, uint flags)
    {
        section->lockObject = GCHandle.ToIntPtr(GCHandle.Alloc(new object()));
        return 1;
    }

    internal static void EnterCriticalSection(CRITICAL_SECTION* section) =>
        Monitor.Enter(GCHandle.FromIntPtr(section->lockObject).Target);

    internal static void LeaveCriticalSection(CRITICAL_SECTION* section) =>
        Monitor.Exit(GCHandle.FromIntPtr(section->lockObject).Target);

    internal static void DeleteCriticalSection(CRITICAL_SECTION* section) =>
        GCHandle.FromIntPtr(section->lockObject).Free();

    internal static uint GetLastError() => lastError;

    internal static int DeleteDC(HDC__* hdc)
    {
        NativeMemory.Free(hdc);
        return 1;
    }

    internal static int SetCurrentDirectoryA(sbyte* lpPathName)
    {
        try
        {
            Directory.SetCurrentDirectory(new string(lpPathName));
            return 1;
        }
        catch (DirectoryNotFoundException)
        {
            lastError = 3;
            return 0;
        }
    }

    /// <summary>
    /// A buffer too small for the path and its terminator gets nothing, and the size it needs is
    /// returned.
    /// </summary>
    internal static uint GetCurrentDirectoryA(uint nBufferLength, sbyte* lpBuffer)
    {
        var path = Encoding.UTF8.GetBytes(Directory.GetCurrentDirectory());
        if (nBufferLength < path.Length + 1) return (uint)path.Length + 1;
        path.CopyTo(new Span<byte>(lpBuffer, path.Length));
        lpBuffer[path.Length] = 0;
        return (uint)path.Length;
    }

    internal static void VariantInit(tagVARIANT* pvarg) => pvarg->vt = 0;

    /// <summary>
    /// Copies the types whose value is held in the variant itself; any other type is refused.
    /// </summary>
    internal static int VariantCopy(tagVARIANT* pvargDest, tagVARIANT* pvargSrc)
    {
        var vt = pvargSrc->vt;
        if (vt > 7 && vt != 10 && vt != 11 && (vt < 16 || vt > 23)) return unchecked((int)0x80020008);
        *pvargDest = *pvargSrc;
        return 0;
    }

    internal static void _com_issue_error(int hr) => throw new COMException(null, hr);

    internal static void _AtlRaiseException(uint code, uint flags) => throw new ExternalException(null, unchecked((int)code));

    internal static void free(void* memory) => NativeMemory.Free(memory);

    internal static void delete(void* memory, uint size) => NativeMemory.Free(memory);
}
