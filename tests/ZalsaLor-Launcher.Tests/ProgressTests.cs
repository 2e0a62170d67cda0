/*
 * Tests the progress arithmetic and the order in which ProgressReporter forwards its two parts.
 */
using System.Collections.Generic;
using Xunit;

namespace VelriRel.Tests
{
    public class ProgressTests
    {
        [Fact]
        public void CalculateExtractionProgress_MapsFilesIntoExtractionStage()
        {
            // 30 of 60 files, halfway through extraction, must yield 57.5 overall.
            Assert.Equal(57.5, ProgressStages.CalculateExtractionProgress(30, 60));
        }

        [Fact]
        public void ProgressReporter_DeliversProgressBeforeStatus()
        {
            var calls = new List<string>();
            var reporter = new ProgressReporter(p => calls.Add($"progress {p}"), s => calls.Add($"status {s}"));

            reporter.Report((42.0, "Copying"));

            // Progress is forwarded before status, and 42.0 formats as "42".
            Assert.Equal(new[] { "progress 42", "status Copying" }, calls);
        }
    }
}
