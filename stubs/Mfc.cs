// Stand-in for the parts of MFC that the program calls: CString, CPlex blocks, the DWORD and
// CString lists, the WORD and DWORD arrays, CArchive over a memory buffer, its exceptions and the
// module state.
using System;
using System.Runtime.InteropServices;
using ATL;

/// <summary>
/// The text in native memory; null stands for "".
/// </summary>
internal unsafe struct CSimpleString { internal sbyte* m_pszData; }

/// <summary>
/// Laid out as CSimpleString.
/// </summary>
internal unsafe struct CString { internal sbyte* m_pszData; }

/// <summary>
/// A block of list nodes; the nodes start 8 bytes in.
/// </summary>
internal unsafe struct CPlex { internal CPlex* pNext; }

internal struct __POSITION { }

internal unsafe struct CDWordList
{
    internal struct CNode
    {
        internal CNode* pNext;
        internal CNode* pPrev;
        internal uint data;
    }

    internal CNode* m_pNodeHead, m_pNodeTail;
    internal int m_nCount;
    internal CNode* m_pNodeFree;
    internal CPlex* m_pBlocks;
}

internal unsafe struct CStringList
{
    internal struct CNode
    {
        internal CNode* pNext;
        internal CNode* pPrev;
        internal CString data;
    }

    internal CNode* m_pNodeHead, m_pNodeTail;
    internal int m_nCount;
    internal CNode* m_pNodeFree;
    internal CPlex* m_pBlocks;
}

internal unsafe struct CWordArray
{
    internal ushort* m_pData;
    internal int m_nSize;
    internal int m_nMaxSize;
}

internal unsafe struct CDWordArray
{
    internal uint* m_pData;
    internal int m_nSize;
    internal int m_nMaxSize;
}

/// <summary>
/// An archive over a memory buffer: bit 0 of m_nMode set means loading.
/// </summary>
internal unsafe struct CArchive
{
    internal uint m_nMode;
    internal byte* m_lpBufCur;
    internal byte* m_lpBufMax;
}

internal sealed class CArchiveException(int cause) : Exception
{
    internal readonly int m_cause = cause;
}

internal struct CWinApp { }

internal unsafe struct AFX_MODULE_STATE
{
    internal CWinApp* m_pCurrentWinApp;
    internal HINSTANCE__* m_hCurrentResourceHandle;
}

internal struct CMFCRestoredTabInfo { internal CString m_strText; }

internal static unsafe partial class Module1
{
    static readonly sbyte* emptyString = (sbyte*)NativeMemory.AllocZeroed(1);
    static AFX_MODULE_STATE* moduleState;
    static IAtlStringMgr* mfcStringMgr;

    internal static void Construct(CString* self) => self->m_pszData = null;

    internal static void Destruct(CString* self)
    {
        NativeMemory.Free(self->m_pszData);
        self->m_pszData = null;
    }

    internal static void Assign(CString* self, CString* source)
    {
        sbyte* copy = null;
        if (source->m_pszData != null)
        {
            var text = MemoryMarshal.CreateReadOnlySpanFromNullTerminated((byte*)source->m_pszData);
            copy = (sbyte*)NativeMemory.Alloc((nuint)text.Length + 1);
            text.CopyTo(new Span<byte>(copy, text.Length));
            copy[text.Length] = 0;
        }
        NativeMemory.Free(self->m_pszData);
        self->m_pszData = copy;
    }

    internal static sbyte* GetString(CSimpleString* self) => self->m_pszData != null ? self->m_pszData : emptyString;

    internal static void FreeDataChain(CPlex* self)
    {
        while (self != null)
        {
            var next = self->pNext;
            NativeMemory.Free(self);
            self = next;
        }
    }

    /// <summary>
    /// An empty free list is refilled from a new block of ten nodes.
    /// </summary>
    internal static __POSITION* AddTail(CDWordList* self, uint* newElement)
    {
        if (self->m_pNodeFree == null)
        {
            var block = (CPlex*)NativeMemory.AllocZeroed((nuint)(sizeof(CPlex) + 10 * sizeof(CDWordList.CNode)));
            block->pNext = self->m_pBlocks;
            self->m_pBlocks = block;
            var nodes = (CDWordList.CNode*)Data(block);
            for (var i = 9; i >= 0; --i)
            {
                nodes[i].pNext = self->m_pNodeFree;
                self->m_pNodeFree = &nodes[i];
            }
        }
        var node = self->m_pNodeFree;
        self->m_pNodeFree = node->pNext;
        node->pPrev = self->m_pNodeTail;
        node->pNext = null;
        node->data = *newElement;
        if (self->m_pNodeTail != null) self->m_pNodeTail->pNext = node; else self->m_pNodeHead = node;
        self->m_pNodeTail = node;
        self->m_nCount++;
        return (__POSITION*)node;
    }

    /// <summary>
    /// The elements kept stay, new ones are zero.
    /// </summary>
    internal static void SetSize(CDWordArray* self, int nNewSize, int nGrowBy)
    {
        if (nNewSize > self->m_nMaxSize)
        {
            self->m_pData = (uint*)NativeMemory.Realloc(self->m_pData, (nuint)nNewSize * 4);
            self->m_nMaxSize = nNewSize;
        }
        if (nNewSize > self->m_nSize) new Span<uint>(self->m_pData + self->m_nSize, nNewSize - self->m_nSize).Clear();
        self->m_nSize = nNewSize;
    }

    /// <summary>
    /// Writes nMax bytes. Writing past the end of the buffer throws.
    /// </summary>
    internal static void Write(CArchive* ar, void* lpBuf, uint nMax)
    {
        if (nMax > ar->m_lpBufMax - ar->m_lpBufCur) AfxThrowArchiveException(3, null);
        Buffer.MemoryCopy(lpBuf, ar->m_lpBufCur, nMax, nMax);
        ar->m_lpBufCur += nMax;
    }

    /// <summary>
    /// Reads up to nMax bytes and returns how many there were.
    /// </summary>
    internal static uint Read(CArchive* ar, void* lpBuf, uint nMax)
    {
        var count = (uint)Math.Min(nMax, ar->m_lpBufMax - ar->m_lpBufCur);
        Buffer.MemoryCopy(ar->m_lpBufCur, lpBuf, count, count);
        ar->m_lpBufCur += count;
        return count;
    }

    internal static void WriteCount(CArchive* ar, uint dwCount) => Write(ar, &dwCount, 4u);

    internal static uint ReadCount(CArchive* ar)
    {
        uint count;
        if (Read(ar, &count, 4u) != 4u) AfxThrowArchiveException(3, null);
        return count;
    }

    internal static void AfxThrowArchiveException(int cause, sbyte* lpszArchiveName) => throw new CArchiveException(cause);

    internal static void AfxThrowInvalidArgException() => throw new ArgumentException();

    internal static AFX_MODULE_STATE* AfxGetModuleState()
    {
        if (moduleState == null) moduleState = (AFX_MODULE_STATE*)NativeMemory.AllocZeroed((nuint)sizeof(AFX_MODULE_STATE));
        return moduleState;
    }

    internal static IAtlStringMgr* AfxGetStringManager()
    {
        if (mfcStringMgr == null) mfcStringMgr = (IAtlStringMgr*)NativeMemory.AllocZeroed(1);
        return mfcStringMgr;
    }
}
