using System.Collections.Generic;

namespace Sylelin.Networking.Gateway
{
    /// <summary>
    /// The TagServiceFilter class
    /// </summary>
    public static class TagServiceFilter
    {
        #region Private Variables

        /// <summary>
        /// A list of services with the corresponding UIDs.
        /// </summary>
        private static List<string> temp;

        /// <summary>
        /// The filter for the modality worklist service.
        /// </summary>
        private static ServiceFilter MwlFilter;

        /// <summary>
        /// The filter for the Storage service.
        /// </summary>
        private static ServiceFilter StorageFilter;

        /// <summary>
        /// The filter for the Storage commitment service.
        /// </summary>
        private static ServiceFilter StorageCommitmentFilter;

        /// <summary>
        /// The filter for the study query service.
        /// </summary>
        private static ServiceFilter QueryFilter;

        /// <summary>
        /// The filter for the study retreieve service.
        /// </summary>
        private static ServiceFilter RetrieveFilter;

        /// <summary>
        /// The filter for the PPS-Manager service.
        /// </summary>
        private static ServiceFilter PpsManagerFilter;

        #endregion

        /// <summary>
        /// Initializes the static  members of the TagServiceFilter class.
        /// </summary>
        static TagServiceFilter()
        {
            // A fresh list is created for every filter because each ServiceFilter holds the list
            // reference it was given; reusing one list would make all filters share the last set
            // of UIDs.
            temp = new List<string>();
            temp.Add(UidNamePair.UID_MWL_FIND);
            MwlFilter = new ServiceFilter(XmlServiceNameTags.TagMWL, temp);

            temp = new List<string>();
            // Only these storage classes count as a storage offer; a partner advertising any other
            // storage UID is reported as offering nothing for this service.
            temp.Add(UidNamePair.UID_RAW_DATA_STORAGE);
            temp.Add(UidNamePair.UID_OPTH_PHOTO_8BIT_STORAGE);
            temp.Add(UidNamePair.UID_OPT_STORAGE);
            temp.Add(UidNamePair.UID_ENCAPS_PDF_STORAGE);
            temp.Add(UidNamePair.UID_MULTY_FRAME_SECONDARY_CAPTURE);
            StorageFilter = new ServiceFilter(XmlServiceNameTags.TagStorage, temp);

            temp = new List<string>();
            temp.Add(UidNamePair.UID_STORAGE_COMMIT);
            StorageCommitmentFilter = new ServiceFilter(XmlServiceNameTags.TagStorageCommit, temp);

            temp = new List<string>();
            temp.Add(UidNamePair.UID_STUDY_QRY_RETR_FIND);
            QueryFilter = new ServiceFilter(XmlServiceNameTags.TagQuery, temp);

            temp = new List<string>();
            temp.Add(UidNamePair.UID_STUDY_QRY_RETR_MOVE);
            RetrieveFilter = new ServiceFilter(XmlServiceNameTags.TagRetrieve, temp);

            temp = new List<string>();
            temp.Add(UidNamePair.UID_MPPS);
            temp.Add(UidNamePair.UID_MPPS_RETRIEVE);
            temp.Add(UidNamePair.UID_MPPS_NOTIFICATION);
            PpsManagerFilter = new ServiceFilter(XmlServiceNameTags.TagPpsManager, temp);
        }

        /// <summary>
        /// Filters the service provider with the corresponding UID.
        /// </summary>
        /// <param name="serviceTag">The service provider used for filters.</param>
        /// <param name="uid">The UID of the service provider.</param>
        /// <returns>The true if UID is accepted, otherwise false.</returns>
        public static bool Accepted(string serviceTag, string uid)
        {
            // Tags are compared as exact strings, e.g. "PPS-Manager" with its hyphen, as sent in
            // the service element.
            switch (serviceTag)
            {
                case XmlServiceNameTags.TagMWL:
                    return TagServiceFilter.MwlFilter.Accepted(uid);

                case XmlServiceNameTags.TagStorage:
                    return TagServiceFilter.StorageFilter.Accepted(uid);

                case XmlServiceNameTags.TagStorageCommit:
                    return TagServiceFilter.StorageCommitmentFilter.Accepted(uid);

                case XmlServiceNameTags.TagQuery:
                    return TagServiceFilter.QueryFilter.Accepted(uid);

                case XmlServiceNameTags.TagRetrieve:
                    return TagServiceFilter.RetrieveFilter.Accepted(uid);

                case XmlServiceNameTags.TagPpsManager:
                    return TagServiceFilter.PpsManagerFilter.Accepted(uid);

                // An unrecognised service tag accepts no UID, so its partner item ends up with an
                // empty service list.
                default:
                    return false;
            }
        }
    }
}
