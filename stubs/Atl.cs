// Stand-in for the parts of ATL that the program calls: the registry key, the window module, the
// string manager, CImage's GDI+ and DC cache objects and the trace categories.
using System.Runtime.InteropServices;
using ATL;

namespace ATL
{
    internal unsafe struct CRegKey
    {
        internal HKEY__* m_hKey;
        internal uint m_samWOW64;
        internal CAtlTransactionManager* m_pTM;
    }

    internal struct CAtlTransactionManager { }

    internal struct IAtlStringMgr { }

    internal struct CAtlStringMgr { }

    internal unsafe struct _ATL_WIN_MODULE70
    {
        internal uint cbSize;
        internal CRITICAL_SECTION m_csWindowCreate;
        internal void* m_pCreateWndList;
    }

    internal struct CImage
    {
        internal struct CInitGDIPlus
        {
            internal nuint m_dwToken;
            internal int m_nCImageObjects;
            internal uint m_dwLastError;
            internal CRITICAL_SECTION m_sect;
        }

        internal struct CDCCache { internal DCSlots m_apDC; }

        /// <summary>
        /// The cache's four DC slots.
        /// </summary>
        internal unsafe struct DCSlots
        {
            fixed long slots[4];

            internal HDC__* this[int i]
            {
                get => (HDC__*)slots[i];
                set => slots[i] = (long)value;
            }
        }
    }

    internal struct lt { } internal struct lv { } internal struct lx { } internal struct lz { }
    internal struct mb { } internal struct md { } internal struct mf { } internal struct mh { }
    internal struct mj { } internal struct ml { } internal struct mn { } internal struct mp { }
    internal struct mr { } internal struct mt { } internal struct mv { } internal struct mx { }
    internal struct mz { } internal struct nb { } internal struct nd { } internal struct nf { }
    internal struct nh { } internal struct nj { } internal struct nl { }

    namespace ATLImplementationDetails
    {
        internal struct CAtlStringMgrStaticInitializer { }

        internal struct CImageStaticInitializer { }
    }
}

internal static unsafe partial class Module1
{
    static CAtlStringMgr* atlStringMgr;
    static CImage.CInitGDIPlus* initGDIPlus;
    static CImage.CDCCache* dcCache;

    /// <summary>
    /// Initializes the critical section. A failure is returned as the HRESULT of the last error.
    /// </summary>
    internal static int Init(CRITICAL_SECTION* section)
    {
        if (InitializeCriticalSectionEx(section, 0u, 0u) != 0) return 0;
        var error = GetLastError();
        return (int)error <= 0 ? (int)error : (int)error & 0xFFFF | unchecked((int)0x80070000);
    }

    internal static IAtlStringMgr* GetInstance()
    {
        // ATL's GetInstance returns a function-local static string manager built over a process
        // heap. This stub instead allocates one zeroed block on the first call, with no heap or
        // memory manager behind it.
        if (atlStringMgr == null) atlStringMgr = (CAtlStringMgr*)NativeMemory.AllocZeroed((nuint)sizeof(CAtlStringMgr));
        return (IAtlStringMgr*)atlStringMgr;
    }

    internal static CImage.CInitGDIPlus* GetInitGDIPlusInstance()
    {
        if (initGDIPlus == null) initGDIPlus = Construct((CImage.CInitGDIPlus*)NativeMemory.AllocZeroed((nuint)sizeof(CImage.CInitGDIPlus)));
        return initGDIPlus;
    }

    internal static CImage.CDCCache* GetCDCCacheInstance()
    {
        if (dcCache == null) dcCache = Construct((CImage.CDCCache*)NativeMemory.AllocZeroed((nuint)sizeof(CImage.CDCCache)));
        return dcCache;
    }
}
