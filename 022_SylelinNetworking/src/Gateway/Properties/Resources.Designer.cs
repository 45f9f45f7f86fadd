namespace Sylelin.Networking.Gateway.Properties {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Sylelin.Networking.Gateway.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AVAILABLE_SYNTAX_FORMATS {
            get {
                return ResourceManager.GetString("AVAILABLE_SYNTAX_FORMATS", resourceCulture);
            }
        }
        
        internal static string AvailableServices {
            get {
                return ResourceManager.GetString("AvailableServices", resourceCulture);
            }
        }
        
        internal static string ErrorParsingVerificationResponse {
            get {
                return ResourceManager.GetString("ErrorParsingVerificationResponse", resourceCulture);
            }
        }
        
        internal static string MWL {
            get {
                return ResourceManager.GetString("MWL", resourceCulture);
            }
        }
        
        internal static string NoResponse {
            get {
                return ResourceManager.GetString("NoResponse", resourceCulture);
            }
        }
        
        internal static string OffersFollowingOptions {
            get {
                return ResourceManager.GetString("OffersFollowingOptions", resourceCulture);
            }
        }
        
        internal static string PPS_Manager {
            get {
                return ResourceManager.GetString("PPS_Manager", resourceCulture);
            }
        }
        
        internal static string Query {
            get {
                return ResourceManager.GetString("Query", resourceCulture);
            }
        }
        
        internal static string Retrieve {
            get {
                return ResourceManager.GetString("Retrieve", resourceCulture);
            }
        }
        
        internal static string Storage {
            get {
                return ResourceManager.GetString("Storage", resourceCulture);
            }
        }
        
        internal static string StorageCommitment {
            get {
                return ResourceManager.GetString("StorageCommitment", resourceCulture);
            }
        }
        
        internal static string UID_ENCAPS_PDF_STORAGE {
            get {
                return ResourceManager.GetString("UID_ENCAPS_PDF_STORAGE", resourceCulture);
            }
        }
        
        internal static string UID_EXPLICIT_VR_LITTLE_ENDIAN {
            get {
                return ResourceManager.GetString("UID_EXPLICIT_VR_LITTLE_ENDIAN", resourceCulture);
            }
        }
        
        internal static string UID_IMPLICIT_VR_LITTLE_ENDIAN {
            get {
                return ResourceManager.GetString("UID_IMPLICIT_VR_LITTLE_ENDIAN", resourceCulture);
            }
        }
        
        internal static string UID_JPEG_2000_IMAGE_COMPRESSION {
            get {
                return ResourceManager.GetString("UID_JPEG_2000_IMAGE_COMPRESSION", resourceCulture);
            }
        }
        
        internal static string UID_JPEG_2000_IMAGE_COMPRESSION_LOSSLESS {
            get {
                return ResourceManager.GetString("UID_JPEG_2000_IMAGE_COMPRESSION_LOSSLESS", resourceCulture);
            }
        }
        
        internal static string UID_JPEG_BASELINE {
            get {
                return ResourceManager.GetString("UID_JPEG_BASELINE", resourceCulture);
            }
        }
        
        internal static string UID_MPEG_MAIN_PROFILE_MAIN_LEVEL {
            get {
                return ResourceManager.GetString("UID_MPEG_MAIN_PROFILE_MAIN_LEVEL", resourceCulture);
            }
        }
        
        internal static string UID_MPPS {
            get {
                return ResourceManager.GetString("UID_MPPS", resourceCulture);
            }
        }
        
        internal static string UID_MPPS_NOTIFICATION {
            get {
                return ResourceManager.GetString("UID_MPPS_NOTIFICATION", resourceCulture);
            }
        }
        
        internal static string UID_MPPS_RETRIEVE {
            get {
                return ResourceManager.GetString("UID_MPPS_RETRIEVE", resourceCulture);
            }
        }
        
        internal static string UID_MULTY_FRAME_SECONDARY_CAPTURE {
            get {
                return ResourceManager.GetString("UID_MULTY_FRAME_SECONDARY_CAPTURE", resourceCulture);
            }
        }
        
        internal static string UID_MWL_FIND {
            get {
                return ResourceManager.GetString("UID_MWL_FIND", resourceCulture);
            }
        }
        
        internal static string UID_OPT_STORAGE {
            get {
                return ResourceManager.GetString("UID_OPT_STORAGE", resourceCulture);
            }
        }
        
        internal static string UID_OPTH_PHOTO_8BIT_STORAGE {
            get {
                return ResourceManager.GetString("UID_OPTH_PHOTO_8BIT_STORAGE", resourceCulture);
            }
        }
        
        internal static string UID_RAW_DATA_STORAGE {
            get {
                return ResourceManager.GetString("UID_RAW_DATA_STORAGE", resourceCulture);
            }
        }
        
        internal static string UID_RLE_LOSSLESS {
            get {
                return ResourceManager.GetString("UID_RLE_LOSSLESS", resourceCulture);
            }
        }
        
        internal static string UID_STORAGE_COMMIT {
            get {
                return ResourceManager.GetString("UID_STORAGE_COMMIT", resourceCulture);
            }
        }
        
        internal static string UID_STUDY_QRY_RETR_FIND {
            get {
                return ResourceManager.GetString("UID_STUDY_QRY_RETR_FIND", resourceCulture);
            }
        }
        
        internal static string UID_STUDY_QRY_RETR_MOVE {
            get {
                return ResourceManager.GetString("UID_STUDY_QRY_RETR_MOVE", resourceCulture);
            }
        }
        
        internal static string UNKNOWN_UID {
            get {
                return ResourceManager.GetString("UNKNOWN_UID", resourceCulture);
            }
        }
    }
}
