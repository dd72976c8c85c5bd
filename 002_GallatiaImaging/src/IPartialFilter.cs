namespace Gallatia.Imaging
{
    // A filter told which area it works on (right and bottom exclusive).
    public interface IPartialFilter
    {
        void SetAffectedArea(int left, int top, int right, int bottom, int imageWidth, int imageHeight);
    }
}
