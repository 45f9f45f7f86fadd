using System.Collections.Generic;
using SYLELIN.Utility.Logging;
using Sylelin.Networking.DicomConfiguration.Core;
using Sylelin.Networking.Gateway.Properties;

namespace Sylelin.Networking.Gateway
{
    /// <summary>
    /// Pairs UID with corresponding human-readable name
    /// </summary>
    public class UidNamePair : ITransferSyntax
    {
        #region Constants

        /// <summary>
        /// Placeholder for an unknown UID.
        /// </summary>
        public const string UNKNOWN_UID = "UNKNOWN_UID";

        /// <summary>
        /// Storage Commit UID.
        /// </summary>
        public const string UID_STORAGE_COMMIT = "1.2.840.10008.1.20.1";

        /// <summary>
        /// Raw Data UID.
        /// </summary>
        public const string UID_RAW_DATA_STORAGE = "1.2.840.10008.5.1.4.1.1.66";

        /// <summary>
        /// Encapsule PDF UID.
        /// </summary>
        public const string UID_ENCAPS_PDF_STORAGE = "1.2.840.10008.5.1.4.1.1.104.1";

        /// <summary>
        /// Study Root Query/Retrieve - Find UID.
        /// </summary>
        public const string UID_STUDY_QRY_RETR_FIND = "1.2.840.10008.5.1.4.1.2.2.1";

        /// <summary>
        /// Study Root Query/Retrieve - Move UID.
        /// </summary>
        public const string UID_STUDY_QRY_RETR_MOVE = "1.2.840.10008.5.1.4.1.2.2.2";

        /// <summary>
        /// Modality Worklist Information Model - FIND UID.
        /// </summary>
        public const string UID_MWL_FIND = "1.2.840.10008.5.1.4.31";

        /// <summary>
        /// Museum of 8-Bit Color Images UID.
        /// </summary>
        public const string UID_OPTH_PHOTO_8BIT_STORAGE = "1.2.840.10008.5.1.4.1.1.77.1.5.1";

        /// <summary>
        /// Museum w/Longitudinal Temporal Info UID.
        /// </summary>
        public const string UID_OPT_STORAGE = "1.2.840.10008.5.1.4.1.1.77.1.5.4";

        /// <summary>
        /// Multi-Frame Secondary Capture UID.
        /// </summary>
        public const string UID_MULTY_FRAME_SECONDARY_CAPTURE = "1.2.840.10008.5.1.4.1.1.7.4";

        /// <summary>
        /// Modality Performed Procedure Step UID.
        /// </summary>
        public const string UID_MPPS = "1.2.840.10008.3.1.2.3.3";

        /// <summary>
        /// Modality Performed Procedure Retrieve UID.
        /// </summary>
        public const string UID_MPPS_RETRIEVE = "1.2.840.10008.3.1.2.3.4";

        /// <summary>
        /// Modality Performed Procedure Notification UID.
        /// </summary>
        public const string UID_MPPS_NOTIFICATION = "1.2.840.10008.3.1.2.3.5";

        /// <summary>
        /// Implicit VR Little Endian UID.
        /// </summary>
        public const string UID_IMPLICIT_VR_LITTLE_ENDIAN = "1.2.840.10008.1.2";

        /// <summary>
        /// Explicit VR Little Endian UID.
        /// </summary>
        public const string UID_EXPLICIT_VR_LITTLE_ENDIAN = "1.2.840.10008.1.2.1";

        /// <summary>
        /// JPEG Baseline UID.
        /// </summary>
        public const string UID_JPEG_BASELINE = "1.2.840.10008.1.2.4.50";

        /// <summary>
        /// JPEG 2000 Image Compression UID.
        /// </summary>
        public const string UID_JPEG_2000_IMAGE_COMPRESSION = "1.2.840.10008.1.2.4.91";

        /// <summary>
        /// JPEG 2000 Image Compression Lossless UID.
        /// </summary>
        public const string UID_JPEG_2000_IMAGE_COMPRESSION_LOSSLESS = "1.2.840.10008.1.2.4.90";

        /// <summary>
        /// MPEG Main Profile Main Level UID.
        /// </summary>
        public const string UID_MPEG_MAIN_PROFILE_MAIN_LEVEL = "1.2.840.10008.1.2.4.100";

        /// <summary>
        /// RLE Lossless UID.
        /// </summary>
        public const string UID_RLE_LOSSLESS = "1.2.840.10008.1.2.5";

        #endregion


        #region Private variables

        /// <summary>
        /// Dictionary for conversion resource dictionary name the UIDs.
        /// </summary>
        private static Dictionary<string, string>
            _resourceDictionary = new Dictionary<string, string>
            {
                {UNKNOWN_UID, UNKNOWN_UID},
                {UID_STORAGE_COMMIT, "UID_STORAGE_COMMIT"},
                {UID_RAW_DATA_STORAGE, "UID_RAW_DATA_STORAGE"},
                {UID_ENCAPS_PDF_STORAGE, "UID_ENCAPS_PDF_STORAGE"},
                {UID_STUDY_QRY_RETR_FIND, "UID_STUDY_QRY_RETR_FIND"},
                {UID_STUDY_QRY_RETR_MOVE, "UID_STUDY_QRY_RETR_MOVE"},
                {UID_MWL_FIND, "UID_MWL_FIND"},
                {UID_OPTH_PHOTO_8BIT_STORAGE, "UID_OPTH_PHOTO_8BIT_STORAGE"},
                {UID_OPT_STORAGE, "UID_OPT_STORAGE"},
                {UID_MULTY_FRAME_SECONDARY_CAPTURE, "UID_MULTY_FRAME_SECONDARY_CAPTURE"},
                {UID_MPPS, "UID_MPPS"},
                {UID_MPPS_RETRIEVE, "UID_MPPS_RETRIEVE"},
                {UID_MPPS_NOTIFICATION, "UID_MPPS_NOTIFICATION"},
                {UID_IMPLICIT_VR_LITTLE_ENDIAN, "UID_IMPLICIT_VR_LITTLE_ENDIAN"},
                {UID_EXPLICIT_VR_LITTLE_ENDIAN, "UID_EXPLICIT_VR_LITTLE_ENDIAN"},
                {UID_JPEG_BASELINE, "UID_JPEG_BASELINE"},
                {UID_JPEG_2000_IMAGE_COMPRESSION, "UID_JPEG_2000_IMAGE_COMPRESSION"},
                {UID_JPEG_2000_IMAGE_COMPRESSION_LOSSLESS, "UID_JPEG_2000_IMAGE_COMPRESSION_LOSSLESS"},
                {UID_MPEG_MAIN_PROFILE_MAIN_LEVEL, "UID_MPEG_MAIN_PROFILE_MAIN_LEVEL"},
                {UID_RLE_LOSSLESS, "UID_RLE_LOSSLESS"}
            };

        /// <summary>
        /// Unique DICOM ID.
        /// </summary>
        private string _uid;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="UidNamePair"/> class.
        /// </summary>
        /// <param name="uid">The unique identifier.</param>
        public UidNamePair(string uid)
        {
            // No null check; a null UID makes Name, Equals and GetHashCode throw.
            _uid = uid;
        }

        #region Public properties

        /// <summary>
        /// Gets the UID.
        /// </summary>
        public string Uid => _uid;

        /// <summary>
        /// Returns human-readable name for the UID
        /// </summary>
        public string Name
        {
            get
            {
                string resultKey=null;
                try
                {
                    // The dictionary maps a UID to a resource key, not to display text; the text
                    // comes from the resource file.
                    resultKey = _resourceDictionary[_uid];
                }
                catch (KeyNotFoundException knfEx)
                {
                    // Unknown UIDs are logged on every read of Name, not once per instance.
                    Logger.Log.Error("Unknown UID:" + _uid, knfEx);
                    resultKey = UNKNOWN_UID;
                }
                // Returns null if the resource file lacks the key; the UNKNOWN_UID resource covers
                // unmapped UIDs.
                return Resources.ResourceManager.GetString(resultKey);
            }
        }

        #endregion
        #region Comparison operators

        /// <summary>
        /// Returns true if UIDs are equal
        /// </summary>
        public static bool operator ==(UidNamePair first, UidNamePair second)
        {
            // Check whether first is null //
            if (System.Object.ReferenceEquals(first, null))
            {
                // Return true if second is also null //
                return (object.ReferenceEquals(second, null));
            }
            // Delegates to Equals, so a pair equals another pair with the same UID regardless of
            // instance.
            return first.Equals(second);
        }

        /// <summary>
        /// Return true if UIDs are not equal
        /// </summary>
        public static bool operator !=(UidNamePair first, UidNamePair second)
        {
            return !(first == second);
        }


        #endregion
        #region Comparing and hashing overrides

        public override int GetHashCode()
        {
            // Hash depends only on the UID, matching Equals for pair-to-pair comparison.
            return _uid.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            UidNamePair other = obj as UidNamePair;
            if (!object.ReferenceEquals(other, null))
                return _uid == other._uid;
            // Compares the UID with a non-pair object, so a pair equals a plain string holding the
            // same UID, though the string's hash will not match in hash collections.
            return _uid.Equals(obj);
        }

        #endregion


    }
}
