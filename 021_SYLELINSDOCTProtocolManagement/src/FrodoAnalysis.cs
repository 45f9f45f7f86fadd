/*
 * Wraps a database protocol record, exposes its code meaning as the analysis type, and tests the
 * record against a five-part key. Reads and writes go straight to the held record, so changes show
 * through every other reference to it.
 */
using System;
using System.Runtime.InteropServices;
using SYLELIN.SDOCT.DataManagement.Model;
using SYLELIN.Utility;

namespace SYLELIN.SDOCT.ProtocolManagement
{
    public class FrodoAnalysis
    {
        private SYLELIN.Core.Model.ZDB.Protocol _protocolDB;

        public FrodoAnalysis(SYLELIN.Core.Model.ZDB.Protocol p)
        {
            _protocolDB = p;
        }

        [ComVisible(false)]
        public SYLELIN.Core.Model.ZDB.Protocol DbProtocol
        {
            get
            {
                if (_protocolDB != null)
                    return _protocolDB;
                return null;
            }
            set { _protocolDB = value; }
        }

        public string AnalysisType
        {
            get { return _protocolDB.CodeMeaning; }
            set { _protocolDB.CodeMeaning = value; }
        }

        public bool MatchByUniqueKeys(ProtocolKey key)
        {
           // All five fields must be equal for a match, and evaluation stops at the first field
           // that differs.
           return _protocolDB.CodeValue == key.code &&
           _protocolDB.Version == key.version &&
           _protocolDB.CodingScheme.Designator == key.designator &&
           _protocolDB.CodingScheme.Version == key.schemeVersion &&
           _protocolDB.CodingScheme.ContextGroupExtensionCreatorUID == key.creatorUID;
        }
    }
}
