/*
 * Records the outcome of one device check and carries the full list of checks in an event
 * argument. Every value is set once in the constructor and only read afterwards. Limits and
 * measurements are kept as preformatted strings, with an empty string where a check has no limit.
 */
using System;
using System.Collections.Generic;

namespace SYLELIN.OctEngine.Core.Diagnostics
{
    /// <summary>The checks Initialize runs on the devices.</summary>
    public enum TestItem
    {
        None = 0, FirmwareCommunication, FirmwareVersion, MotorHome, SldCurrent, SldTemperature, GalvoTemperature,
        OctCamera, FundusCamera, ZTracking, Configuration
    }

    /// <summary>One diagnostics check: the measured value, its limits and whether it passed.</summary>
    public class TestResult
    {
        public TestResult(TestItem test, bool passedTest, string description, string actualValue, string maxValue, string minValue)
        {
            Test = test; PassedTest = passedTest; Description = description; ActualValue = actualValue; MaxValue = maxValue; MinValue = minValue;
        }
        public TestItem Test { get; private set; }
        public bool PassedTest { get; private set; }
        public string Description { get; private set; }
        public string ActualValue { get; private set; }
        public string MaxValue { get; private set; }
        public string MinValue { get; private set; }

        public override string ToString()
        {
            // Prints the limits as [min, max]; for example, an SLD temperature of 24.5 gives
            // "SldTemperature passed: OCT SLD temperature = 24.5 [15, 35]".
            return Test + " " + (PassedTest ? "passed" : "FAILED") + ": " + Description + " = " + ActualValue + " [" + MinValue + ", " + MaxValue + "]";
        }
    }

    public class DiagnosticsEventArgs : EventArgs
    {
        public DiagnosticsEventArgs(List<TestResult> resultsList) { ResultsList = resultsList; }
        public List<TestResult> ResultsList { get; private set; }
    }
}
