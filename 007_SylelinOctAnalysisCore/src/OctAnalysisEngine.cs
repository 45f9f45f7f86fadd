namespace Sylelin.Oct.Analysis.Core
{
    using System;
    using System.Collections.Generic;
    using Sylelin.Oct.Analysis.Interface;

    /// <summary>
    ///     Runs an analysis workflow on a set of named inputs.
    /// </summary>
    public class OctAnalysisEngine
    {
        /// <summary>
        ///     Runs the workflow and returns the inputs together with every output it added; the
        ///     caller's dictionary is left as it was.
        /// </summary>
        public Dictionary<string, object> Execute(IOctWorkflow workflow, Dictionary<string, object> inputs)
        {
            if (workflow == null) throw new ArgumentNullException("workflow");
            var data = new Dictionary<string, object>(inputs ?? new Dictionary<string, object>());
            workflow.Run(data);
            return data;
        }
    }
}
