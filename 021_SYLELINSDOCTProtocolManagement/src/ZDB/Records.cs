using System;
using System.Collections.Generic;
using SYLELIN.SDOCT.DataManagement.Model.ZDB;

namespace SYLELIN.Core.DataAccess
{
    /// <summary>A database record; its RecordId is null (IsNull) until the record is first saved.</summary>
    [Serializable]
    public abstract class Entity
    {
        protected Entity()
        {
            RecordId = RecordId.Null;
        }

        public RecordId RecordId { get; internal set; }
    }
}

namespace SYLELIN.Core.Model.ZDB
{
    using SYLELIN.Core.DataAccess;

    [Serializable]
    public class Identifier
    {
        public Identifier(string value) { Value = value; }
        public string Value { get; private set; }
    }

    [Serializable]
    public class Issuer
    {
        public Issuer(string name) { Name = name; }
        public string Name { get; private set; }
    }

    /// <summary>A patient record, identified by its ID and the issuer of that ID.</summary>
    [Serializable]
    public class Patient : Entity
    {
        [NonSerialized]
        private Db _db;

        public Identifier Id { get; set; }
        public Issuer IdIssuer { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public DateTime? BirthDate { get; set; }
        public string Sex { get; set; }

        internal Db Db
        {
            get { return _db; }
            set { _db = value; }
        }

        /// <summary>Attaches a new patient to the database that Update saves it in.</summary>
        public void AttachTo(Db db)
        {
            _db = db;
        }

        /// <summary>Saves the patient to its database (adding it when it is new).</summary>
        public void Update()
        {
            if (_db == null) throw new InvalidOperationException("The patient is attached to no database.");
            _db.Save(this);
        }
    }

    /// <summary>A protocol (analysis) record, keyed by code value, version and coding scheme.</summary>
    public class Protocol
    {
        public string CodeMeaning { get; set; }
        public string CodeValue { get; set; }
        public string Version { get; set; }
        public CodingScheme CodingScheme { get; set; }
    }

    public class CodingScheme
    {
        public string Designator { get; set; }
        public string Version { get; set; }
        public string ContextGroupExtensionCreatorUID { get; set; }
    }
}

namespace SYLELIN.SDOCT.DataManagement.Model.ZDB
{
    using SYLELIN.Core.DataAccess;

    /// <summary>The number of a saved record; 0 is the null ID of a record not yet saved.</summary>
    [Serializable]
    public sealed class RecordId : IEquatable<RecordId>
    {
        public static readonly RecordId Null = new RecordId(0);

        public RecordId(long value)
        {
            Value = value;
        }

        public long Value { get; private set; }

        public bool IsNull()
        {
            return Value == 0;
        }

        public bool Equals(RecordId other) { return other != null && other.Value == Value; }
        public override bool Equals(object obj) { return Equals(obj as RecordId); }
        public override int GetHashCode() { return Value.GetHashCode(); }
        public override string ToString() { return Value.ToString(); }
    }

    /// <summary>A patient of the scanner: the core patient record with each eye's data.</summary>
    [Serializable]
    public class Patient : SYLELIN.Core.Model.ZDB.Patient
    {
        public Patient()
        {
            EyeDataCollection = new List<Entity>();
        }

        public List<Entity> EyeDataCollection { get; private set; }
    }

    /// <summary>The refraction of one eye ("OD" or "OS"); Sphere is null when not measured.</summary>
    [Serializable]
    public class EyeData : Entity
    {
        public string Site { get; set; }
        public double? Sphere { get; set; }
    }

    /// <summary>A saved acquisition: the serialized acquisition model and its segmentations.</summary>
    [Serializable]
    public class Acquisition : Entity
    {
        public Acquisition()
        {
            AngioSegmentations = new List<AngioSegmentation>();
        }

        public byte[] ModelData { get; set; }
        public List<AngioSegmentation> AngioSegmentations { get; private set; }
    }

    /// <summary>The layer outlines of an angio scan, one entry per A-scan; Original is false for edited ones.</summary>
    [Serializable]
    public class AngioSegmentation
    {
        public bool Original { get; set; }
        public short[] Ilm { get; set; }
        public short[] Rpe { get; set; }
        public short[] RpeFit { get; set; }
        public short[] Ipl { get; set; }
        public short[] Opl { get; set; }
        public uint AlgorithmMajorVersion { get; set; }
    }
}
