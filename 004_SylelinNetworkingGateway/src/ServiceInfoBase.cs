/*
 * Holds a gateway service's identity (compatibility key, version, name and AE title) and converts
 * it to and from a single delimited string.
 */
namespace Sylelin.Networking.Gateway
{
    using System;

    public class ServiceInfoBase
    {
        protected ServiceInfoBase()
        {
        }

        public ServiceInfoBase(string version, string name)
        {
            // The compatibility key is fixed here. AETitle is left null until it is set.
            this.CompatibilityKey = "DICOM Gateway Service 3.6";
            this.Version = version;
            this.Name = name;
        }
        
        public ServiceInfoBase(ServiceInfoBase baseInfo)
        {
            this.Version = baseInfo.Version;
            this.Name = baseInfo.Name;
            this.CompatibilityKey = baseInfo.CompatibilityKey;
            this.AETitle = baseInfo.AETitle;
        }

        public ServiceInfoBase(string serializedAsString)
        {
            // GetAsString joins the fields with '|'. Fewer than four fields after the split blanks
            // all four values, and extra fields are ignored. For "K|1.0|Svc|AE1" the fields map in
            // order, provided the separators include '|'.
            string[] deserializedFields = serializedAsString.Split(CommonValues.GatewayStringFieldSeparators);
            
            if (deserializedFields.Length < 4)
            {
                this.CompatibilityKey = this.Version = this.Name = this.AETitle = string.Empty;
                return;
            }

            this.CompatibilityKey = deserializedFields[0];
            this.Version = deserializedFields[1];
            this.Name = deserializedFields[2];
            this.AETitle = deserializedFields[3];
        }

        public string CompatibilityKey
        {
            get;
            // Protected setter: outside code can only copy or deserialize the key, not assign it.
            protected set;
        }

        public string Version
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }

        public string AETitle
        {
            get;
            set;
        }

        public virtual string GetAsString()
        {
            return string.Format("{0}|{1}|{2}|{3}", this.CompatibilityKey, this.Version, this.Name, this.AETitle);
        }
        
    }
}
