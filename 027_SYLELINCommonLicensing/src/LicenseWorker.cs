/*
 * Builds native license objects of three kinds, chosen by an integer code, and returns each
 * through a base License pointer. Each branch allocates a block, runs the matching constructor on
 * it, and frees the block only if that constructor throws. Codes outside 0 to 2 yield null.
 */
using System;
using System.Runtime.InteropServices;

namespace SYLELIN.Common.Licensing
{
	public class LicenseWorker : IDisposable
	{
		private static int LIC_BASE;

		private static int LIC_OCT;

		private static int LIC_SMART;

		private LicenseWorker()
		{
		}

		private void Reserve()
		{
		}

		private unsafe static License* CreateLicenseProvider(int licenseType)
		{
			switch (licenseType)
			{
			case 0:
			{
				License* baseLicense = (License*)Module1.@new(180u);
				bool baseConstructed = false;
				License* baseResult;
				try
				{
					// A null allocation skips the constructor and returns null. The flag is set
					// only after the constructor returns, so the finally block deletes the block
					// only when construction threw.
					baseResult = baseLicense != null ? Module1.ConstructLicense(baseLicense) : null;
					baseConstructed = true;
				}
				finally
				{
					if (!baseConstructed)
					{
						Module1.delete((void*)baseLicense);
					}
				}
				return baseResult;
			}
			case 1:
			{
				LicenseForOCT* octLicense = (LicenseForOCT*)Module1.@new(180u);
				bool octConstructed = false;
				LicenseForOCT* octResult;
				try
				{
					octResult = octLicense != null ? Module1.ConstructLicenseForOCT(octLicense) : null;
					octConstructed = true;
				}
				finally
				{
					if (!octConstructed)
					{
						Module1.delete((void*)octLicense);
					}
				}
				// The derived pointer is cast to License, so callers see only the base type.
				return (License*)octResult;
			}
			case 2:
			{
				LicenseUsingSmartOnly* smartLicense = (LicenseUsingSmartOnly*)Module1.@new(180u);
				bool smartConstructed = false;
				LicenseUsingSmartOnly* smartResult;
				try
				{
					smartResult = smartLicense != null ? Module1.ConstructLicenseUsingSmartOnly(smartLicense) : null;
					smartConstructed = true;
				}
				finally
				{
					if (!smartConstructed)
					{
						Module1.delete((void*)smartLicense);
					}
				}
				return (License*)smartResult;
			}
			default:
				// For example, licenseType 3 returns null without allocating anything.
				return null;
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			// Runs the overridable cleanup with disposing true, then tells the runtime not to
			// finalize this instance.
			GC.SuppressFinalize(this);
		}

		static LicenseWorker()
		{
			// These values match the switch cases in CreateLicenseProvider: base is 0, OCT is 1,
			// smart is 2.
			LIC_SMART = 2;
			LIC_OCT = 1;
			LIC_BASE = 0;
		}
	}
}
