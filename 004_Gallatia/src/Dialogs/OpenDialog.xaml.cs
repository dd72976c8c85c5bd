/*
 * Drives a picture-search dialog against Flickr: it loads the license list at construction, builds
 * search requests from the search text, sort choice and checked licenses, and shows the results as
 * pages of thumbnail radio buttons. Paging is tracked at two levels. A page of results fetched
 * from Flickr can hold more photos than one screenful, so Back and Next either move within the
 * fetched list or request the neighbouring Flickr page. Checking a thumbnail loads its preview and
 * asks for its details and sizes. Open and Cancel report back through the Result event, with the
 * chosen address left in PhotoUrl.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Gallatia.Flickr;
using Gallatia.Imaging;
using Gallatia.Imaging.Silverlight;
using Gallatia.Utilities;
using Gallatia.Controls;
using System.Text;

namespace Gallatia.Dialogs
{
    public partial class OpenDialog : UserControl, IGenericUserInterface
    {
        #region Constants

        /// <summary>
        /// All Flickr replies arrive through events on this helper, which the constructor
        /// subscribes to before any request is made.
        /// </summary>
        private FlickrHelper _flickr = new FlickrHelper();
        /// <summary>
        /// Not read anywhere in the code here; the license filter actually sent to Flickr is held
        /// in _licenseSearchString.
        /// </summary>
        private string _currentLicenseString = string.Empty;

        /// <summary>
        /// Recomputed from the height of the thumbnail area in panelImagesParent_SizeChanged, so 20
        /// only holds until the first layout pass.
        /// </summary>
        private int _photosPerPage = 20;

        private const int PHOTOS_PER_LINE = 4;

        private Thickness _defaultMargin = new Thickness(5);

        #endregion

        /// <summary>
        /// Zero-based Flickr page number; SearchIfPossible sends it plus one, so page 0 here is
        /// requested as page 1.
        /// </summary>
        private int _currentFlickrPage;
        private ImageSwitchHelper _imageSwitchHelper;
        private bool _areLicensesSelected;
        /// <summary>
        /// Non-null while a search request is running. Search and Enter use it to cancel the
        /// request, and the list, error and cancel handlers clear it.
        /// </summary>
        private WebWorkItem _searchItem;
        private string _licenseSearchString;
        /// <summary>
        /// Index into _currentPhotos.Photos (the photos of the fetched Flickr page) of the first
        /// thumbnail shown.
        /// </summary>
        private int _startImageIndex;
        /// <summary>
        /// Zero-based position of the first shown thumbnail across all search results; it feeds the
        /// "from - to of total" text and the Back and Next limits.
        /// </summary>
        private int _firstVisibleImageAbsoluteIndex;
        private PhotosInfo _currentPhotos;
        private PhotoInfo _currentPhoto;

        #region Constructors

        public OpenDialog()
        {
            InitializeComponent();

            _flickr.Cancelled += new FlickrHelper.CancelledHandler(FlickrHelper_Cancelled);
            _flickr.Error += new FlickrHelper.ErrorHandler(FlickrHelper_Error);
            _flickr.LicensesAvailable += new FlickrHelper.LicensesAvailableHandler(FlickrHelper_LicensesAvailable);
            _flickr.ListAvailable += new FlickrHelper.ListAvailableHandler(FlickrHelper_ListAvailable);
            _flickr.PhotoDetailAvailable += new FlickrHelper.PhotoDetailAvailableHandler(_flickr_PhotoDetailAvailable);
            _flickr.SizeAvailable += new FlickrHelper.SizeAvailableHandler(_flickr_SizeAvailable);

            cmbLicenses.ItemsUpdated += new ComboCheckBox.ItemsUpdatedHandler(cmbLicenses_ItemsUpdated);

            cmbSort.SelectionChanged += new SelectionChangedEventHandler(cmbSort_SelectionChanged);
            textSearch.TextChanged += new TextChangedEventHandler(textSearch_TextChanged);
            textSearch.GotFocus += new RoutedEventHandler(textSearch_GotFocus);

            panelImagesParent.SizeChanged += new SizeChangedEventHandler(panelImagesParent_SizeChanged);

            // Must come after InitializeComponent, because it wraps the two preview images defined
            // in the markup.
            _imageSwitchHelper = new ImageSwitchHelper(imgPreview1, imgPreview2);
            _imageSwitchHelper.ImageOpened += new EventHandler<RoutedEventArgs>(imgPreview_ImageOpened);

            panePreview.SizeChanged += new SizeChangedEventHandler(panePreview_SizeChanged);

            // Issued last, so every handler above is already attached. The license reply fills the
            // combo box and may start the first search.
            _flickr.GetLicensesAsync();
        }

        #endregion

        private void textSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            textSearch.SelectAll();
        }

        void cmbSort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing the sort order invalidates every paging index, so the search restarts from
            // the first Flickr page.
            ResetPaging();
            SearchIfPossible();
        }

        void _flickr_SizeAvailable(PhotoSizesInfo info)
        {
            // On failure both size tags are cleared, so btnOpen_Click falls back to the preview
            // image address.
            if (info.ErrorMessage != null)
            {
                btnLarge.Tag = null;
                btnOriginal.Tag = null;
                SetDetails("Size Error: " + info.ErrorMessage, null, null);
                return;
            }

            btnLarge.Content = string.Format("Large ({0}x{1})", info.LargeSize.Width, info.LargeSize.Height);
            btnLarge.Tag = info.LargeSize.Url;

            btnOriginal.Content = string.Format("Original ({0}x{1})", info.OriginalSize.Width, info.OriginalSize.Height);
            btnOriginal.Tag = info.OriginalSize.Url;
        }

        void panePreview_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Sizes the visible preview again when the pane resizes, using the same 60-pixel rule
            // as imgPreview_ImageOpened.
            System.Windows.Controls.Image img = _imageSwitchHelper.GetCurrentlyDisplayedImage();

            if (img.Source == null)
            {
                return;
            }

            BitmapImage bi = (BitmapImage)img.Source;
            // A zero pixel width means the bitmap has no decoded size yet; imgPreview_ImageOpened
            // sets the stretch once it has loaded.
            if (bi.PixelWidth == 0)
            {
                return;
            }

            // An image is shown at native size only when it is more than 60 pixels smaller than
            // the pane in both directions. For a pane of 800x600, an image of 500x400 stays
            // unscaled (500 < 740, 400 < 540), while one of 800x400 is scaled uniformly.
            if ((bi.PixelWidth < panePreview.ActualWidth - 60) && (bi.PixelHeight < panePreview.ActualHeight - 60))
            {
                if (img.Stretch != Stretch.None)
                {
                    img.Stretch = Stretch.None;
                }
            }
            else
            {
                if (img.Stretch != Stretch.Uniform)
                {
                    img.Stretch = Stretch.Uniform;
                }
            }
        }

        void imgPreview_ImageOpened(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Image img = (System.Windows.Controls.Image)sender;
            BitmapImage bi = (BitmapImage)img.Source;

            if ((bi.PixelWidth < panePreview.ActualWidth - 60) && (bi.PixelHeight < panePreview.ActualHeight - 60))
            {
                img.Stretch = Stretch.None;
            }
            else
            {
                img.Stretch = Stretch.Uniform;
            }
        }

        private void panelImagesParent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The cast applies to ActualHeight before the integer division. A height of 500.7
            // gives 500 / 120 = 4 lines, so 4 * 4 = 16 photos per page.
            int lineCount = (int)panelImagesParent.ActualHeight / THUMBNAIL_HEIGHT;
            int photosPerPage = PHOTOS_PER_LINE * lineCount;

            // Thumbnails are rebuilt only when the per-page count actually changes, not on every
            // resize.
            if (photosPerPage != _photosPerPage)
            {
                _photosPerPage = photosPerPage;
                PopulateImages();
                UpdateBackAndNextButtonStates();
            }
        }

        private void scrollImages_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void textSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The same condition as at the end of UpdateLicenseStringAndSearchButton;
            // SearchIfPossible relies on this enabled state as its gate.
            btnSearch.IsEnabled = !string.IsNullOrEmpty(textSearch.Text) && _areLicensesSelected;
        }

        void cmbLicenses_ItemsUpdated(List<ComboCheckBoxItem> items)
        {
            // The string and the button state are updated first, because SearchIfPossible reads
            // both.
            UpdateLicenseStringAndSearchButton(items);

            ResetPaging();
            SearchIfPossible();
        }

        private void UpdateLicenseStringAndSearchButton(List<ComboCheckBoxItem> items)
        {
            bool isEveryItemSelected = true;
            bool isNothingSelected = true;

            StringBuilder licenseString = new StringBuilder();

            foreach (ComboCheckBoxItem item in items)
            {
                if (item.IsChecked)
                {
                    LicenseInfo li = (LicenseInfo)item.UserData;
                    // Builds a comma-separated list of the checked license ids. For checked ids 1,
                    // 2 and 4 it builds "1,2,4," and the trailing comma is trimmed below to
                    // "1,2,4".
                    licenseString.AppendFormat("{0},", li.Id);

                    isNothingSelected = false;
                }
                else
                {
                    isEveryItemSelected = false;
                }
            }

            // Only trimmed when something was appended; with nothing checked the string stays
            // empty.
            if (!isNothingSelected)
            {
                licenseString.Remove(licenseString.Length - 1, 1);
            }

            _licenseSearchString = licenseString.ToString();

            // The three branches reduce to "at least one license is checked": both the all-checked
            // and some-checked cases set true.
            if (isEveryItemSelected)
            {
                _areLicensesSelected = true;
            }
            else if (isNothingSelected)
            {
                // Without at least one checked license the search stays disabled.
                _areLicensesSelected = false;
            }
            else
            {
                _areLicensesSelected = true;
            }

            btnSearch.IsEnabled = !string.IsNullOrEmpty(textSearch.Text) && _areLicensesSelected;
        }

        /// <summary>
        /// Detail errors are shown straight away, before the photo check below, so a late error can
        /// overwrite details for a newer selection.
        /// </summary>
        void _flickr_PhotoDetailAvailable(PhotoDetails details)
        {
            if (details.ErrorMessage != null)
            {
                SetDetails("Error: " + details.ErrorMessage, null, null);
                return;
            }

            // Make sure details are still of interest. For example, if the user
            // clicked on a bunch of photos quickly only the last should get details
            //
            if ((_currentPhoto == null) || (_currentPhoto.Id != details.Id))
            {
                return;
            }

            SetDetails(details.Title, details.AuthorAlias, details.PhotoPageUrl);
        }

        private void FlickrHelper_ListAvailable(PhotosInfo info)
        {
            // A finished search frees the Search button from its Cancel role, so the next click
            // starts a new search.
            _searchItem = null;
            btnSearch.Content = "Search";

            panelImages.Children.Clear();

            if (info.ErrorMessage != null)
            {
                textSearching.Text = info.ErrorMessage;
                return;
            }

            // Always a valid list at this point.
            _currentPhotos = info;

            if (_currentPhotos.TotalFound == 0)
            {
                textSearching.Text = "No images found";
            }
            else
            {
                textSearching.Text = string.Empty;
            }

            PopulateImages();
            UpdateBackAndNextButtonStates();
        }

        /// <summary>
        /// Recomputes Back and Next and the range text from the two paging indices and the current
        /// result list.
        /// </summary>
        private void UpdateBackAndNextButtonStates()
        {
            btnBack.IsEnabled = _firstVisibleImageAbsoluteIndex > 0;
            if (_currentPhotos == null)
            {
                btnNext.IsEnabled = false;
            }
            else
            {
                btnNext.IsEnabled = _firstVisibleImageAbsoluteIndex + _photosPerPage < _currentPhotos.TotalFound;
            }

            if ((_currentPhotos == null) || (_currentPhotos.TotalFound == 0))
            {
                textFromTo.Text = null;
            }
            else
            {
                int lastVisibleIndex;
                // Positive when the page would run past the end of the fetched list. With
                // _startImageIndex 90, 20 per page and 100 photos fetched, the delta is 10, so for
                // an absolute start of 90 the text reads "91 - 100 of N".
                int negativeDelta = _startImageIndex + _photosPerPage - _currentPhotos.Photos.Count;
                if (negativeDelta > 0)
                {
                    lastVisibleIndex = _firstVisibleImageAbsoluteIndex + _photosPerPage - negativeDelta;
                }
                else
                {
                    lastVisibleIndex = _firstVisibleImageAbsoluteIndex + _photosPerPage;
                }

                textFromTo.Text = string.Format("{0:N0} - {1:N0} of {2:N0}",
                    _firstVisibleImageAbsoluteIndex + 1,
                    lastVisibleIndex,
                    _currentPhotos.TotalFound);
            }
        }

        /// <summary>
        /// Moves back one screenful, either within the fetched list or by requesting the previous
        /// Flickr page.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            if (_firstVisibleImageAbsoluteIndex <= 0)
            {
                return;
            }

            int oldFirstVisibleImageAbsoluteIndex = _firstVisibleImageAbsoluteIndex;

            _firstVisibleImageAbsoluteIndex -= _photosPerPage;
            if (_firstVisibleImageAbsoluteIndex < 0)
            {
                _firstVisibleImageAbsoluteIndex = 0;
            }

            // The delta is the actual step taken, which is less than a full page when clamped at
            // zero.
            int delta = oldFirstVisibleImageAbsoluteIndex - _firstVisibleImageAbsoluteIndex;
            // If the step stays inside the fetched list, the list is redrawn locally without any
            // request.
            if (_startImageIndex - delta >= 0)
            {
                _startImageIndex -= delta;
                    
                UpdateBackAndNextButtonStates();
                PopulateImages();
            }
            else
            {
                // Otherwise the start index wraps into the previous Flickr page. With
                // _startImageIndex 10, a step of 20 and PerPageCount 100, it becomes -10 + 100 =
                // 90, and FlickrHelper_ListAvailable then draws from 90.
                _startImageIndex = (_startImageIndex - delta) + _currentPhotos.PerPageCount;
                _currentFlickrPage--;
                SearchIfPossible();
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Ignores the click once the current screenful reaches the reported total.
            if (_firstVisibleImageAbsoluteIndex + _photosPerPage >= _currentPhotos.TotalFound)
            {
                return;
            }

            _firstVisibleImageAbsoluteIndex += _photosPerPage;

            // Stays inside the fetched list when another full screenful starts before its end.
            if (_startImageIndex + _photosPerPage < _currentPhotos.Photos.Count)
            {
                _startImageIndex += _photosPerPage;

                UpdateBackAndNextButtonStates();
                PopulateImages();
            }
            else
            {
                // Otherwise the overflow carries into the next Flickr page. With _startImageIndex
                // 80, 20 per page and 100 photos fetched, the start becomes 0 and page 1 is
                // requested as Flickr page 2.
                _startImageIndex = (_startImageIndex + _photosPerPage) - _currentPhotos.Photos.Count;
                _currentFlickrPage++;
                SearchIfPossible();
            }
        }

        /// <summary>
        /// Rebuilds at most _photosPerPage thumbnails, starting at _startImageIndex in the fetched
        /// list.
        /// </summary>
        private void PopulateImages()
        {
            panelImages.Children.Clear();
            if (_currentPhotos == null)
            {
                return;
            }

            int photoCount = 0;
            for (int index = _startImageIndex; index < _currentPhotos.Photos.Count; index++)
            {
                PhotoInfo photoInfo = _currentPhotos.Photos[index];

                RadioButton buttonImage = new RadioButton();
                // All thumbnails are RadioButtons, so checking one unchecks the others, and each
                // check runs button_Checked.
                buttonImage.Checked += new RoutedEventHandler(button_Checked);
                buttonImage.Style = Globals.ToolbarRadioButtonStyle;

                System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                image.Width = 100;
                image.Height = 100;
                image.Stretch = Stretch.None;
                image.Source = new BitmapImage(new Uri(photoInfo.ThumbnailUrl, UriKind.Absolute));

                // The PhotoInfo is kept in Tag so button_Checked can recover which photo was
                // picked.
                buttonImage.Tag = photoInfo;
                buttonImage.Content = image;
                buttonImage.Width = 110;
                buttonImage.Height = 110;

                buttonImage.Padding = _defaultMargin;
                buttonImage.Margin = _defaultMargin;

                panelImages.Children.Add(buttonImage);

                // Checking the first thumbnail after it has joined the panel raises Checked, so
                // each redraw also selects it and loads its preview and details.
                if (index == _startImageIndex)
                {
                    buttonImage.IsChecked = true;
                }

                photoCount++;
                if (photoCount >= _photosPerPage)
                {
                    break;
                }
            }
        }

        private void SetPreview(string url)
        {
            // A null or empty address hides the preview and clears the details panel.
            if (string.IsNullOrEmpty(url))
            {
                _imageSwitchHelper.Visibility = Visibility.Collapsed;
                SetDetails(null, null, null);
                return;
            }

            _imageSwitchHelper.Load(new BitmapImage(new Uri(url, UriKind.Absolute)));
        }

        private void SetDetails(string title, string author, string licenseUrl)
        {
            // All three arguments null means "clear": the details panel is hidden.
            if (title == null && author == null && licenseUrl == null)
            {
                textInfo.Visibility = Visibility.Collapsed;
                textAuthor.Text = " ";
                panelPhotoDetails.Visibility = Visibility.Collapsed;
                return;
            }

            panelPhotoDetails.Visibility = Visibility.Visible;

            if (string.IsNullOrEmpty(title))
            {
                textInfo.Visibility = Visibility.Collapsed;
            }
            else
            {
                textInfo.Text = title;
                textInfo.Visibility = Visibility.Visible;
            }

            if (string.IsNullOrEmpty(author))
            {
                textAuthor.Text = " ";
            }
            else
            {
                textAuthor.Text = "by " + author;
                textAuthor.Visibility = Visibility.Visible;
            }

            // An empty third argument leaves the link pointing wherever it pointed before.
            if (string.IsNullOrEmpty(licenseUrl))
            {
                return;
            }
            linkLicense.NavigateUri = new Uri(licenseUrl, UriKind.Absolute);
        }

        private void button_Checked(object sender, RoutedEventArgs e)
        {
            // The selected photo is recorded first; _flickr_PhotoDetailAvailable compares reply
            // ids against it to drop replies for earlier selections.
            _currentPhoto = (PhotoInfo)((RadioButton)sender).Tag;

            btnOpen.IsEnabled = true;

            SetPreview(_currentPhoto.ImageUrl);
            SetDetails("Loading...", null, null);

            // Both Remove calls name the same command types as the two requests issued just below,
            // for this helper's queue.
            WebClientQueue.Remove(_flickr, WebCommandType.PhotoDetails);
            WebClientQueue.Remove(_flickr, WebCommandType.PhotoSizeInfo);

            _flickr.GetPhotoDetailsAsync(_currentPhoto.Id, _currentPhoto.Secret);
            _flickr.GetPhotoSizesAsync(_currentPhoto.Id);
        }

        void FlickrHelper_LicensesAvailable(LicensesInfo info)
        {
            if (info.ErrorMessage != null)
            {
                // License fetch error, so the logic we use to keep
                // at least one license option checked fails. We'll
                // disable the entire thing if there's a problem,
                // and thus we won't search.
                //
                cmbLicenses.IsEnabled = false;
                cmbLicenses.Header = info.ErrorMessage;
                return;
            }

            List<ComboCheckBoxItem> items = new List<ComboCheckBoxItem>();

            foreach (LicenseInfo li in info.Licenses)
            {
                ComboCheckBoxItem newItem = new ComboCheckBoxItem();

                // Every license starts checked, so the first search covers all of them.
                newItem.IsChecked = true;
                newItem.Link = li.Url;
                newItem.Title = li.Name;

                if (li.Url.StartsWith("http://creativecommons.org/licenses/", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Takes the path segment after the Creative Commons prefix as the short title.
                    // For ".../licenses/by-nc/2.0/" it reads "by-nc/2.0/", cuts at the first slash
                    // and keeps "by-nc".
                    string p = li.Url.Substring("http://creativecommons.org/licenses/".Length);
                    int pos = p.IndexOf('/');
                    if (pos >= 0)
                    {
                        p = p.Substring(0, pos);
                    }
                    newItem.ShortTitle = p;

                    if (p.Equals("by", StringComparison.InvariantCultureIgnoreCase))
                    {
                        newItem.IsInGroup = true;
                    }
                }
                else if (li.Url.Equals("http://www.usa.gov/copyright.shtml", StringComparison.InvariantCultureIgnoreCase))
                {
                    newItem.ShortTitle = "US-Gov";
                }

                newItem.UserData = li;

                items.Add(newItem);
            }

            cmbLicenses.IsEnabled = true;
            cmbLicenses.DisplayItems(items);

            // The combo box is filled before the filter string and button state are derived, and
            // the search runs only if text is already entered.
            UpdateLicenseStringAndSearchButton(items);
            SearchIfPossible();
        }

        private void SearchIfPossible()
        {
            // The Search button's enabled state stands for both requirements: non-empty text and
            // at least one checked license.
            if (!btnSearch.IsEnabled)
            {
                return;
            }

            panelImages.Children.Clear();

            textSearching.Text = "Searching...";
            btnSearch.Content = "Cancel";
            textFromTo.Text = null;

            string searchText = textSearch.Text;
            // The sort key is read from the Tag of the selected combo item and must be one of the
            // three values GetUserFriendlySortText accepts, or that method throws.
            string tag = (string)((ComboBoxItem)cmbSort.SelectedItem).Tag;
            textImages.Text = string.Format("{0} results for '{1}':", GetUserFriendlySortText(tag), searchText);

            // The returned work item is kept so the Search button (now labelled Cancel) and the
            // Enter key can cancel it.
            _searchItem = _flickr.GetPhotosAsync(tag, searchText, _licenseSearchString, _currentFlickrPage + 1);
        }

        private string GetUserFriendlySortText(string sortTag)
        {
            switch (sortTag)
            {
                case "relevance":
                    return "Relevant";

                case "date-posted-desc":
                    return "Recent";

                case "interestingness-desc":
                    return "Interesting";
            }

            throw new ArgumentException("Uknown sort tag: " + sortTag);
        }

        /// <summary>
        /// Any failed request resets the dialog: paging, Open and the size choices are disabled or
        /// cleared, and the error text is shown in place of results.
        /// </summary>
        private void FlickrHelper_Error(WebWorkItem item)
        {
            _searchItem = null;
            btnSearch.Content = "Search";

            btnBack.IsEnabled = false;
            btnNext.IsEnabled = false;
            btnOpen.IsEnabled = false;

            btnLarge.Tag = null;
            btnOriginal.Tag = null;

            SetPreview(null);
            textSearching.Text = item.Result.Error.Message;
        }

        /// <summary>
        /// Unlike the error handler, this leaves Open and the size tags untouched.
        /// </summary>
        private void FlickrHelper_Cancelled(WebWorkItem item)
        {
            _searchItem = null;
            btnSearch.Content = "Search";

            btnBack.IsEnabled = false;
            btnNext.IsEnabled = false;

            SetPreview(null);
            textSearching.Text = "Operation cancelled";
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ClickCancel();
        }

        #region IGenericUserInterface

        public FrameworkElement Element
        {
            get { return this; }
        }

        public event GenericResultHandler Result;

        public void ClickCancel()
        {
            if (Result != null)
            {
                Result(this, ResultType.Cancel, true);
            }
        }

        #endregion

        /// <summary>
        /// The Large size takes priority, then Original, and each needs both its button checked and
        /// a size address received. Otherwise the preview image address is used.
        /// </summary>
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            if (_currentPhoto == null)
            {
                PhotoUrl = null;
            }
            else if (btnLarge.IsChecked == true && btnLarge.Tag != null)
            {
                PhotoUrl = (string)btnLarge.Tag;
            }
            else if (btnOriginal.IsChecked == true && btnOriginal.Tag != null)
            {
                PhotoUrl = (string)btnOriginal.Tag;
            }
            else
            {
                PhotoUrl = _currentPhoto.ImageUrl;
            }

            // PhotoUrl is assigned before Result is raised, so the listener can read it.
            if (Result != null)
            {
                Result(this, ResultType.OK, true);
            }
        }

        /// <summary>
        /// Returns to the first Flickr page and the first thumbnail; the caller must then search,
        /// since the old list no longer matches these indices.
        /// </summary>
        private void ResetPaging()
        {
            _currentFlickrPage = 0;
            _startImageIndex = 0;
            _firstVisibleImageAbsoluteIndex = 0;
        }
        
        /// <summary>
        /// Holds the chosen image address once Open is clicked, or null if no photo was selected.
        /// </summary>
        public string PhotoUrl;

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // While a search is running the button acts as Cancel and does not start a new search.
            if (_searchItem != null)
            {
                WebClientQueue.Cancel(_searchItem);
                _searchItem = null;
                return;
            }

            ResetPaging();
            SearchIfPossible();
        }

        private void textSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
            {
                return;
            }

            // Unlike the button, Enter cancels any running search and then always starts a new
            // one.
            if (_searchItem != null)
            {
                WebClientQueue.Cancel(_searchItem);
                _searchItem = null;
            }

            ResetPaging();
            SearchIfPossible();
        }

        /// <summary>
        /// Each thumbnail row is counted as 120 pixels tall: a 110-pixel button plus 5-pixel
        /// margins above and below.
        /// </summary>
        private const int THUMBNAIL_HEIGHT = 120;
    }
}
