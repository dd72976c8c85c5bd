namespace Gallatia.Imaging
{
    public enum ResultType
    {
        OK,
        Cancel,
        StartPreview,
        StopPreview,
        Ok = OK,
        CancelButton = Cancel
    }
}
