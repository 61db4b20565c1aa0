/*
 * Declares GDI+ value types and two native entry points. StringFormat and GraphicsPath each pair a
 * pointer to an opaque native object with the last Status seen.
 */
using System.Runtime.InteropServices;
using Gdiplus;

namespace Gdiplus
{
    internal struct Size { internal int Width, Height; }

    internal struct Point { internal int X, Y; }

    internal struct SizeF { internal float Width, Height; }

    internal struct PointF { internal float X, Y; }

    /// <summary>
    /// Only Ok is named; any other code a native call returns arrives as an unnamed value.
    /// </summary>
    internal enum Status { Ok = 0 }

    internal struct GpPath { }

    internal struct GpStringFormat { }

    internal unsafe struct StringFormat
    {
        internal GpStringFormat* nativeFormat;
        internal Status lastError;
    }

    internal unsafe struct GraphicsPath
    {
        internal GpPath* nativePath;
        internal Status lastResult;
    }
}

/// <summary>
/// The flat GDI+ API, served by libgdiplus.
/// </summary>
internal static unsafe partial class Module1
{
    /// <summary>
    /// The clone's pointer is written through newFormat.
    /// </summary>
    [DllImport("gdiplus")]
    internal static extern Status GdipCloneStringFormat(GpStringFormat* format, GpStringFormat** newFormat);

    [DllImport("gdiplus")]
    internal static extern void GdiplusShutdown(nuint token);
}
