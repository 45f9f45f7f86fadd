using System.Collections.Generic;

namespace Sylelin.Networking.Gateway
{
    /// <summary>
    /// Filters the specified service providers.
    /// </summary>
    internal class ServiceFilter
    {
        /// <summary>
        /// Kept only for identification; matching uses the UID list alone.
        /// </summary>
        private string _serviceTag;
        private List<string> _acceptedUids;

        /// <summary>
        /// Initializes a new instance of ServiceFilter.
        /// </summary>
        /// <param name="tag">Represents the service provider for filtering.</param>
        /// <param name="acceptedUids">Represents the UIDs with matching service provider.</param>
        public ServiceFilter(string tag, List<string> acceptedUids)
        {
            _serviceTag = tag;
            _acceptedUids = acceptedUids;
        }

        /// <summary>
        /// Returns true if the given UID is among the accepted
        /// service list, false otherwise.
        /// </summary>
        /// <param name="uid">Represents the UID of the service provider.</param>
        /// <returns>Returns true if the given UID is among the accepted service list, false otherwise.</returns>
        public bool Accepted(string uid)
        {
            // Exact, case-sensitive string match, so a UID with stray whitespace never matches a
            // clean one.
            bool result = _acceptedUids.Contains(uid);

            return result;
        }


    }
}
