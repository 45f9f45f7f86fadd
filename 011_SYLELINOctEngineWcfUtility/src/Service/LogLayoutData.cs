/*
 * Describes the column layout of one status log, holding for each field its heading, units and
 * numeric flag in three parallel collections. StatusService fills them in the log's field order,
 * so index i in each collection refers to the same field and to the i-th value of each row.
 */
using System.Collections.ObjectModel;

namespace SYLELIN.OctEngine.Wcf.Utility.Service
{
    public class LogLayoutData
    {
        /// <summary>
        /// The collections are created once and exposed read-only as properties, so callers add to
        /// them but cannot replace them.
        /// </summary>
        private readonly Collection<string> _fieldUnits = new Collection<string>();
        private readonly Collection<string> _fieldHeadings = new Collection<string>();
        private readonly Collection<bool> _fieldIsNumeric = new Collection<bool>(); 

        internal LogLayoutData()
        {            
        }

        public string Heading { get; set; }

        public string Name { get; set; }

        public Collection<string> FieldUnits { get { return _fieldUnits; } }

        public Collection<string> FieldHeadings { get { return _fieldHeadings; } }

        public Collection<bool> FieldIsNumeric { get { return _fieldIsNumeric; } }
    }
}
