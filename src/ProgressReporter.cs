/*
 * Splits progress reports that carry a percentage and a status text into two separate callbacks,
 * and defines the percentage bands of the setup stages: prerequisites 0-20, file extraction 20-95,
 * registry setup 95-100.
 */
using System;

namespace VelriRel
{
    public class ProgressReporter : IProgress<(double progressPercent, string status)>
    {
        private readonly Action<double> _progressAction;
        private readonly Action<string> _statusAction;

        public ProgressReporter(Action<double> progressAction, Action<string> statusAction)
        {
            _progressAction = progressAction;
            _statusAction = statusAction;
        }

        /// <summary>
        /// Calls the percentage callback before the status one; there is no null check, so the
        /// constructor must receive both actions.
        /// </summary>
        public void Report((double progressPercent, string status) value)
        {
            _progressAction(value.progressPercent);
            _statusAction(value.status);
        }
    }

    public static class ProgressStages
    {
        public const double PREREQUISITES_START = 0;
        public const double PREREQUISITES_END = 20;
        public const double FILE_EXTRACTION_START = 20;
        public const double FILE_EXTRACTION_END = 95;
        public const double REGISTRY_SETUP_START = 95;
        public const double INSTALLATION_COMPLETE = 100;

        public static double CalculateExtractionProgress(int currentFile, int totalFiles)
        {
            // The cast to double avoids integer division; for example, 3 of 10 files gives 20 +
            // 0.3 * 75 = 42.5. A totalFiles of zero gives NaN or infinity instead of throwing.
            double fileProgress = (double)currentFile / totalFiles;
            return FILE_EXTRACTION_START + (fileProgress * (FILE_EXTRACTION_END - FILE_EXTRACTION_START));
        }
    }
}
