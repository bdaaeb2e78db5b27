/*
 * Operations a progress view exposes: step or finish its bar, switch its ProgressMode with a
 * caption, and count uploaded clients and files.
 */
using MigrationMain.Controls;

namespace MigrationMain.Interfaces
{
    public interface IProgressControl
    {
        void SetImportingInfo();
        void ProgressBarPerformStep(int step = 1);
        void SetProgressBarMode(ProgressMode mode, string text);
        void ProgressBarFinish();
        void IncrementClientsUploaded();
        void IncrementFilesUploaded();
        void ClearFilesUploaded();
    }
}
