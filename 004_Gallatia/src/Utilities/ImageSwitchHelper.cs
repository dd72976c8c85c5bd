/*
 * Keeps two Image controls as a front and back buffer: Load sets the source of the hidden one, and
 * when that one raises ImageOpened the two swap roles, showing the new picture and collapsing the
 * old. Every ImageOpened, from either image, is then passed on to the public ImageOpened handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Gallatia.Utilities
{
    public class ImageSwitchHelper
    {
        private Image _loadedImage;
        private Image _nextImageToLoad;
        public System.EventHandler<RoutedEventArgs> ImageOpened;

        public ImageSwitchHelper(Image loadedImage, Image nextImageToLoad)
        {
            _loadedImage = loadedImage;
            _loadedImage.ImageOpened += Image_ImageOpened;

            _nextImageToLoad = nextImageToLoad;
            _nextImageToLoad.ImageOpened += Image_ImageOpened;
        }

        private void Image_ImageOpened(object sender, RoutedEventArgs e)
        {
            // An open event from the image already shown causes no swap.
            if (sender == _nextImageToLoad)
            {
                Image temp = _loadedImage;
                _loadedImage = _nextImageToLoad;
                _nextImageToLoad = temp;
                _loadedImage.Visibility = Visibility.Visible;
                _nextImageToLoad.Visibility = Visibility.Collapsed;

            }
            if (ImageOpened != null)
                ImageOpened(sender, e);
        }

        /// <summary>
        /// Affects only the image shown at this moment.
        /// </summary>
        public Visibility Visibility
        {
            set
            {
                _loadedImage.Visibility = value;
            }
        }

        public Image GetCurrentlyDisplayedImage()
        {
            return _loadedImage;
        }

        public void Load(ImageSource source)
        {
            _nextImageToLoad.Source = source;
        }
    }
}
