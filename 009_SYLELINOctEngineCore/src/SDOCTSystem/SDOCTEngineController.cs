/*
 * Builds the engine controller with a new OctCamera and FundusCamera and hands them to the base
 * class.
 */
using SYLELIN.OctEngine.Core.Controllers;
using SYLELIN.OctEngine.Core.Devices;

namespace SYLELIN.OctEngine.Core.SDOCTSystem
{
    class SDOCTEngineController : OctEngineController
    {
        #region Constructor

        public SDOCTEngineController(OctEngineConfiguration octConfig)
            : base(octConfig, new OctCamera(), new FundusCamera())
        {
        }

        #endregion
    }
}
