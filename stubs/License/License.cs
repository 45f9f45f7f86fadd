// Stand-in for the native (C++) licence classes License, LicenseForOCT and LicenseUsingSmartOnly and the
// C++ runtime helpers (Module1: operator new/delete and the constructors) that the C++/CLI LicenseWorker
// was compiled against. It checks nothing and holds no key: every licence it constructs is refused.
using System.Runtime.InteropServices;

namespace SYLELIN.Common.Licensing
{
    public enum LicenseState
    {
        Unchecked,
        Refused,
    }

    /// <summary>A licence of one kind (0 base, 1 OCT, 2 smart key only) and the outcome of its check.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct License
    {
        public int Kind;
        public LicenseState State;

        public bool IsLicensed
        {
            get { return false; }
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LicenseForOCT
    {
        public License Base;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LicenseUsingSmartOnly
    {
        public License Base;
    }

    public static unsafe class Module1
    {
        public static void* @new(uint size)
        {
            return (void*)Marshal.AllocHGlobal((int)size);
        }

        public static void delete(void* memory)
        {
            Marshal.FreeHGlobal((System.IntPtr)memory);
        }

        public static License* ConstructLicense(License* license)
        {
            Refuse(license, 0);
            return license;
        }

        public static LicenseForOCT* ConstructLicenseForOCT(LicenseForOCT* license)
        {
            Refuse(&license->Base, 1);
            return license;
        }

        public static LicenseUsingSmartOnly* ConstructLicenseUsingSmartOnly(LicenseUsingSmartOnly* license)
        {
            Refuse(&license->Base, 2);
            return license;
        }

        private static void Refuse(License* license, int kind)
        {
            license->Kind = kind;
            license->State = LicenseState.Refused;
        }
    }
}
