/*
 * Calls the private static CreateLicenseProvider through reflection and unboxes the pointer it
 * returns. Kinds 0 to 2 each yield a refused, unlicensed license of that kind, which is freed with
 * Module1.delete, and kind 3 yields a null pointer.
 */
using System.Reflection;
using Xunit;

namespace SYLELIN.Common.Licensing.Tests
{
    public class LicenseWorkerTests
    {
        [Fact]
        public unsafe void EveryLicenceKindIsConstructedAndRefusedAndAnUnknownKindGivesNone()
        {
            MethodInfo create = typeof(LicenseWorker).GetMethod("CreateLicenseProvider", BindingFlags.NonPublic | BindingFlags.Static);
            for (int kind = 0; kind < 3; kind++)
            {
                var license = (License*)Pointer.Unbox(create.Invoke(null, new object[] { kind }));
                Assert.Equal(kind, license->Kind);
                Assert.Equal(LicenseState.Refused, license->State);
                Assert.False(license->IsLicensed);
                Module1.delete(license);
            }
            Assert.True(Pointer.Unbox(create.Invoke(null, new object[] { 3 })) == null);
        }
    }
}
