/*
 * Keeps every saved record in one in-memory list and persists the whole list, with the last issued
 * record ID, as a single binary-serialized file in the database folder. The constructor reloads
 * that file, and Save rewrites it after each change. The RecordCollection views read through
 * Snapshot. One lock covers both the list and the ID counter, so Save and Snapshot never see each
 * other half done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using SYLELIN.Core.DataAccess;

namespace SYLELIN.SDOCT.DataManagement.Model.ZDB
{
    /// <summary>
    /// The scanner's database: the saved records, kept in memory and written to one file
    /// (zdb.dat) in the database folder on every save, so that the next run loads them again.
    /// </summary>
    public class Db
    {
        private const string FileName = "zdb.dat";
        private readonly object _sync = new object();
        private readonly List<Entity> _records = new List<Entity>();
        /// <summary>
        /// Highest record ID issued so far, saved with the records so that IDs keep counting up
        /// across runs instead of restarting.
        /// </summary>
        private long _lastId;

        public Db(string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(folder);
            if (File.Exists(FilePath))
            {
                using (var stream = File.OpenRead(FilePath))
                {
                    var content = (DbContent)new BinaryFormatter().Deserialize(stream);
                    _lastId = content.LastId;
                    _records.AddRange(content.Records);
                }
            }
            // Loaded patients of this type get their Db reference set again, as Save does for new
            // ones.
            foreach (var patient in _records.OfType<SYLELIN.Core.Model.ZDB.Patient>())
                patient.Db = this;
            Acquisitions = new RecordCollection<Acquisition>(this);
            Patients = new RecordCollection<Patient>(this);
        }

        public string Folder { get; private set; }

        public string FilePath
        {
            get { return Path.Combine(Folder, FileName); }
        }

        public RecordCollection<Acquisition> Acquisitions { get; private set; }

        public RecordCollection<Patient> Patients { get; private set; }

        /// <summary>Adds a new record (giving it the next record ID) or replaces a saved one, then writes the file.</summary>
        public void Save(Entity record)
        {
            if (record == null) throw new ArgumentNullException("record");
            lock (_sync)
            {
                if (record.RecordId.IsNull())
                {
                    // A record without an ID gets the next one: with _lastId 41 it becomes 42, and
                    // 42 is written to the file as the new last ID.
                    record.RecordId = new RecordId(++_lastId);
                    _records.Add(record);
                }
                else
                {
                    int index = _records.FindIndex(r => r.RecordId.Equals(record.RecordId));
                    // An ID not in the list, such as one issued by another database, is appended
                    // rather than rejected.
                    if (index < 0) _records.Add(record); else _records[index] = record;
                }
                var patient = record as SYLELIN.Core.Model.ZDB.Patient;
                if (patient != null) patient.Db = this;

                // Serializing into a separate temporary file means a failure while writing leaves
                // the previous zdb.dat in place.
                string temp = FilePath + ".tmp";
                using (var stream = File.Create(temp))
                {
                    new BinaryFormatter().Serialize(stream, new DbContent { LastId = _lastId, Records = _records.ToArray() });
                }
                if (File.Exists(FilePath)) File.Delete(FilePath);
                File.Move(temp, FilePath);
            }
        }

        internal List<T> Snapshot<T>() where T : Entity
        {
            // Copies the matching records into a new list under the lock, so callers can enumerate
            // the result while other threads save.
            lock (_sync) return _records.OfType<T>().ToList();
        }

        [Serializable]
        private class DbContent
        {
            public long LastId;
            public Entity[] Records;
        }
    }

    /// <summary>The saved records of one kind, found by their record ID.</summary>
    public class RecordCollection<T> : IEnumerable<T> where T : Entity
    {
        private readonly Db _db;

        internal RecordCollection(Db db)
        {
            _db = db;
        }

        public T this[RecordId id]
        {
            get
            {
                // Searches a fresh snapshot linearly, and throws KeyNotFoundException instead of
                // returning null when the ID is absent or belongs to another record type.
                T record = _db.Snapshot<T>().FirstOrDefault(r => r.RecordId.Equals(id));
                if (record == null) throw new KeyNotFoundException("No " + typeof(T).Name + " record " + id + " in the database.");
                return record;
            }
        }

        public IEnumerator<T> GetEnumerator() { return _db.Snapshot<T>().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
