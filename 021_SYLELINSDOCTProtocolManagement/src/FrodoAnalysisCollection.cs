/*
 * Keeps an ordered list of FrodoAnalysis objects on top of CollectionBase. Its List property sends
 * every typed add, insert, set and remove through the On* hooks below, so only FrodoAnalysis
 * instances, including subclasses, enter the list. A separate currentType slot holds one item
 * apart from the list.
 */
using System;
using System.Collections;

namespace SYLELIN.SDOCT.ProtocolManagement
{
    public class FrodoAnalysisCollection : CollectionBase
    {
        private FrodoAnalysis _frodoAnalysis;

        public FrodoAnalysisCollection()
        {
        }

        /// <summary>
        /// Stored only in its own field, so setting it neither adds the item to the list nor checks
        /// that the list holds it.
        /// </summary>
        public FrodoAnalysis currentType
        {
            get { return _frodoAnalysis; }
            set { _frodoAnalysis = value; }
        }

        public FrodoAnalysis this[int index]
        {
            // An index outside zero to Count minus one throws ArgumentOutOfRangeException.
            get { return ((FrodoAnalysis)(List[index])); }
            set { List[index] = value; }
        }

        public int Add(FrodoAnalysis val)
        {
            // Returns the zero-based position of the new item, for example 0 for the first Add.
            return List.Add(val);
        }

        public int IndexOf(FrodoAnalysis val)
        {
            return List.IndexOf(val);
        }

        public void Insert(int index, FrodoAnalysis val)
        {
            List.Insert(index, val);
        }

        public void Remove(FrodoAnalysis val)
        {
            List.Remove(val);
        }

        public bool Contains(FrodoAnalysis val)
        {
            return List.Contains(val);
        }

        protected override void OnInsert(int index, Object val)
        {
            // IsAssignableFrom also accepts types derived from FrodoAnalysis, and a null value
            // fails at GetType before the check runs.
            if (!typeof(FrodoAnalysis).IsAssignableFrom(val.GetType()))
            {
                throw new ArgumentException("value must be of type ScanType.", "val");
            }
        }

        protected override void OnRemove(int index, Object val)
        {
            if (!typeof(FrodoAnalysis).IsAssignableFrom(val.GetType()))
            {
                throw new ArgumentException("value must be of type ScanType.", "val");
            }
        }

        protected override void OnSet(int index, Object oldValue, Object newValue)
        {
            if (!typeof(FrodoAnalysis).IsAssignableFrom(newValue.GetType()))
            {
                throw new ArgumentException("newValue must be of type ScanType.", "newValue");
            }
        }

        /// <summary>
        /// CollectionBase calls this before the add, insert, remove and set hooks, so a wrong type
        /// is rejected before they run.
        /// </summary>
        protected override void OnValidate(Object val)
        {
            if (!typeof(FrodoAnalysis).IsAssignableFrom(val.GetType()))
            {
                throw new ArgumentException("value must be of type ScanType.", "val");
            }
        }
    }
}
