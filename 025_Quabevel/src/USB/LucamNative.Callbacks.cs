/*
 * Native callback signatures; keep any registered delegate referenced, because its marshaled
 * function pointer does not keep it alive.
 */
namespace Quabevel.USB
{
    public static partial class LucamNative
    {
        public delegate void LucamRgbPreviewCallback(System.IntPtr context, System.IntPtr pData, int n, uint unused);

        public delegate void LucamStreamingCallback(System.IntPtr context, System.IntPtr pData, int n);

        public delegate void LucamProgressCallback(System.IntPtr context, float percentageCompleted);
    }
}
