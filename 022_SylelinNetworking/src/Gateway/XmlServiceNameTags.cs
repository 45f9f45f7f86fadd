namespace Sylelin.Networking.Gateway
{
    /// <summary>
    /// Contains the name tags of the available in Gateway services.
    /// </summary>
    public static class XmlServiceNameTags
    {
        /// <summary>
        /// Name tag of Modality Worklist Service.
        /// </summary>
        public const string TagMWL = "MWL";

        /// <summary>
        /// Name tag of Storage Commitment Service.
        /// </summary>
        public const string TagStorageCommit = "StorageCommitment";

        /// <summary>
        /// Name tag of Storage Service.
        /// </summary>
        public const string TagStorage = "Storage";

        /// <summary>
        /// Name tag of Query Service.
        /// </summary>
        public const string TagQuery = "Query";

        /// <summary>
        /// Name tag of Retrieve Service.
        /// </summary>
        public const string TagRetrieve = "Retrieve";

        /// <summary>
        /// Name tag of PPS-Manager Service.
        /// </summary>
        public const string TagPpsManager = "PPS-Manager";
    }
}
