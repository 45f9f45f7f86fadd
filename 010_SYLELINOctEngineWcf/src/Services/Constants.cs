/*
 * Holds shared service constants; the private constructor prevents instances, so members are
 * reached only through the type, as in Constants.Namespace.
 */
namespace SYLELIN.OctEngine.Wcf.Services
{
    public sealed class Constants
    {
        private Constants() { }


        #region Service Dependent Constants
        /// <summary>
        /// The XML Namespace used for the remote services.
        /// </summary>
        public static readonly string Namespace = "urn:SYLELIN:OctEngine:Services:Remote";
        #endregion


    } // End of class Constants
} // End of namespace SYLELIN.OctEngine.Wcf.Services
