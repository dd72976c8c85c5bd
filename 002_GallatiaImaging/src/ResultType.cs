/*
 * Outcomes a filter dialog reports: OK and Cancel close it, while the preview values leave it
 * open.
 */
namespace Gallatia.Imaging
{
    public enum ResultType
    {
        OK,
        Cancel,
        StartPreview,
        StopPreview
    }
}
