/*
 * Two modes for a progress display, passed to SetProgressBarMode.
 */
namespace MigrationMain.Controls
{
    public enum ProgressMode
    {
        Incrementing,
        Processing
    }
}
