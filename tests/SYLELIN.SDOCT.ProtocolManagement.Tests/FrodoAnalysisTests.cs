/*
 * Checks that FrodoAnalysis.MatchByUniqueKeys accepts a ProtocolKey only when its code, version,
 * designator, scheme version and creator UID all equal those of the analysed protocol.
 */
using SYLELIN.Core.Model.ZDB;
using Xunit;

namespace SYLELIN.SDOCT.ProtocolManagement.Tests
{
    public class FrodoAnalysisTests
    {
        [Theory]
        [InlineData(null, true)]
        [InlineData("code", false)]
        [InlineData("version", false)]
        [InlineData("designator", false)]
        [InlineData("schemeVersion", false)]
        [InlineData("creatorUID", false)]
        public void MatchByUniqueKeysMatchesOnlyWhenAllKeysAreEqual(string differing, bool expected)
        {
            var analysis = new FrodoAnalysis(new Protocol
            {
                CodeValue = "C", Version = "V",
                CodingScheme = new CodingScheme { Designator = "D", Version = "SV", ContextGroupExtensionCreatorUID = "U" },
            });
            var key = new ProtocolKey { code = "C", version = "V", designator = "D", schemeVersion = "SV", creatorUID = "U" };
            // The case name is the public field that gets overwritten with "x"; a null case
            // changes nothing and expects a match.
            if (differing != null) typeof(ProtocolKey).GetField(differing).SetValue(key, "x");
            Assert.Equal(expected, analysis.MatchByUniqueKeys(key));
        }
    }
}
