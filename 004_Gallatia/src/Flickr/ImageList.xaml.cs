/*
 * Fills a panel with one fixed-size thumbnail per photo, loading each from the photo's absolute
 * URL and keeping the photo object on its image.
 */
namespace Gallatia.Flickr
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Collections.Generic;
    using System.Windows.Media.Imaging;

    public partial class ImageList : UserControl
    {
        public ImageList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Adds to whatever the panel already holds, so calling this twice shows both lists.
        /// </summary>
        public void Populate(List<PhotoInfo> photos)
        {
            foreach (var photo in photos)
            {
                Image image = new Image();
                image.Width = 100;
                image.Height = 100;
                image.Margin = new Thickness(4);
                image.Stretch = Stretch.Uniform;
                image.Source = new BitmapImage(new Uri(photo.ImageUrl, UriKind.Absolute));
                // Tag carries the source photo so code holding the image can get back the record
                // it shows.
                image.Tag = photo;
                panelPhotos.Children.Add(image);
            }
        }
    }
}
