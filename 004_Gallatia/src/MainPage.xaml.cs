/*
 * Runs the editor page. It owns the current ImageData and wires up the toolbar, tool, brush, zoom,
 * selection and dialog events. Every filter button goes through FilterClicked, which either opens
 * the filter's dialog in panelDialogs or applies the filter at once. Dialog edits and color picks
 * are queued in Globals.DeferredWork and flushed by a 33 ms timer, so only the newest value of
 * each setting is applied. A one-second timer commits pending edits to history. Filters that
 * report progress run on a worker thread, which hands its result back through the Dispatcher and
 * stops when a shared flag is raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Gallatia.Dialogs;
using Gallatia.Imaging;
using Gallatia.Tools;
using System.Windows.Media.Imaging;
using Gallatia.Utilities;
using ImageTools.IO.Jpeg;
using ImageTools.IO.Png;
using System.Threading;
using System.Globalization;
using System.Windows.Threading;
using Gallatia.Brushes;
using Gallatia.Imaging.Silverlight;
using Gallatia.Imaging.Silverlight.Filters.Effects;
using Gallatia.Imaging.Silverlight.Filters.Effects.Phone;
using Gallatia.Imaging.Silverlight.Filters.Transform;
using Gallatia.Imaging.Silverlight.Filters.Creations;
using Gallatia.Imaging.Silverlight.FilterUIs;
using IBitmap = Gallatia.Imaging.IBitmap;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Set only after InitializeComponent returns. Handlers that XAML can raise while the page
        /// is being built (checked states, zoom selection) test it and return early, because the
        /// image and tools do not exist yet at that point.
        /// </summary>
        bool _isInitialized = false;
        /// <summary>
        /// Fires every 33 ms, about 30 times a second, to flush the queued property, color and
        /// frosting changes in Globals.DeferredWork.
        /// </summary>
        DispatcherTimer _deferredUpdateTimer;
        /// <summary>
        /// Fires once a second and asks the current image to commit any pending edit into its
        /// history.
        /// </summary>
        DispatcherTimer _undoRedoTimer;

        #region Properties

        /// <summary>
        /// The document being edited. It is replaced wholesale when an image is opened or created,
        /// and its two event handlers are moved to the new instance each time.
        /// </summary>
        private ImageData _mainImage = null;
        /// <summary>
        /// The bitmap the current ImageData was built from.
        /// </summary>
        private WriteableBitmap _screen;

        /// <summary>
        /// Page on the hosting site through which remote photo URLs are fetched. The remote URL
        /// travels escaped in the query string.
        /// </summary>
        private string _baseRedirUri;
        /// <summary>
        /// Scheme, host and port of the hosting page, with no path and no trailing slash.
        /// </summary>
        private string _baseUri;
        
        /// <summary>
        /// The filter dialog currently shown, or null. Drags of the on-image point adorner are
        /// written into this dialog's filter.
        /// </summary>
        IUserInterface _currentFilterUi = null;

        /// <summary>
        /// The worker thread running a progress-reporting filter. The worker sets this back to null
        /// as it finishes, and CancelFilterThreadIfAny waits for exactly that.
        /// </summary>
        Thread _currentFilterThread = null;
        /// <summary>
        /// Returned to the running filter by ProgressHandler; true tells the filter to stop. It is
        /// written on the UI thread and read on the worker.
        /// </summary>
        bool _cancelCurrentFilter = false;

        /// <summary>
        /// The pending URL download. Its event handlers compare the sender against this field, so
        /// events from an abandoned download are ignored.
        /// </summary>
        private BitmapImage _bitmapDownloader;
        /// <summary>
        /// A hidden 1×1, fully transparent Image that holds the download in the visual tree until
        /// it opens, fails or is cancelled.
        /// </summary>
        private Image _imageDownloader;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the page in a fixed order: XAML first, then the globals, the blank 800×600 canvas
        /// and its ImageData, the event wiring and the two timers. The sample download and the
        /// brush tool check come last, because checking btnToolBrush raises btnToolBrush_Checked,
        /// which needs _mainImage to exist already.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            // From here on the guarded handlers respond normally.
            _isInitialized = true;
            Globals.ToolbarRadioButtonStyle = (Style)Application.Current.Resources["ToolbarRadioButton"];

            Globals.SetImageFrame(imageFrame);
            Globals.SetMainPage(this);
            Uri uri = HtmlPage.Document.DocumentUri;
            _baseUri = String.Format("{0}://{1}:{2}", uri.Scheme, uri.Host, uri.Port);
            _baseRedirUri = _baseUri + "/gallatia/redir.aspx";

            // A placeholder canvas, so the frame has an image while the sample loads. Fill(-1)
            // passes a value with every bit of the pixel set.
            _screen = new WriteableBitmap(800, 600);
            _screen.Fill(-1);
            
            // Hardness changes go straight to the current history brush; they are not queued.
            sliderHardness.ValueChanged += new EditableSlider.ValueChangedHandler(sliderHardness_ValueChanged);
            
            _mainImage = new ImageData(_screen);
            _mainImage.ImageChanged += new ImageData.ImageChangedHandler(_mainImage_ImageChanged);
            _mainImage.Selection.Changed += new Selection.SelectionChangedHandler(Selection_Changed);
            imageFrame.Zoom = ImageFrame.ZOOM_FIT_TO_WINDOW;
            imageFrame.SetImage(_mainImage);
            imageFrame.ToolChanged += new ImageFrame.ToolChangedHandler(imageFrame_ToolChanged);
            imageFrame.PointFramePositionChanged += new ImageFrame.PointFramePositionChangedHandler(imageFrame_PointFramePositionChanged);
            colorPicker.ColorSelected += new ColorPicker.ColorSelectedHandler(colorPicker_ColorSelected);

            // These timers run for the life of the page and are never stopped here.
            _deferredUpdateTimer = new DispatcherTimer();
            _deferredUpdateTimer.Interval = TimeSpan.FromMilliseconds(33);
            _deferredUpdateTimer.Tick += new EventHandler(_deferredUpdateTimer_Tick);
            _deferredUpdateTimer.Start();

            _undoRedoTimer = new DispatcherTimer();
            _undoRedoTimer.Interval = TimeSpan.FromSeconds(1.0);
            _undoRedoTimer.Tick += new EventHandler(_undoRedoTimer_Tick);
            _undoRedoTimer.Start();
            // Cancelling in the status control abandons the current URL download.
            ctlStatus.CancellRequested += new CancellRequestedHandler(ctlStatus_CancellRequested);

            // The sample is loaded straight from the hosting site (localSite true), not through
            // the redirect page. On success it replaces the placeholder canvas.
            OpenImageFromUrl(_baseUri + "/gallatia/sample.jpg", true);

            // This raises btnToolBrush_Checked, which commits, turns on the selection mask overlay
            // and makes the brush the current tool.
            btnToolBrush.IsChecked = true;
        }

        #endregion
        
        #region Update image methods

        /// <summary>
        /// Hands a bitmap delivered from elsewhere to CreateNewImage. That replaces the document
        /// and resets zoom, toolbar state and selection.
        /// </summary>
        void Instance_ImageReceived(WriteableBitmap bitmap)
        {
            CreateNewImage(bitmap);
        }
        void Selection_Changed()
        {
            UpdateToolbarOnSelectionChange();
        }

        /// <summary>
        /// Clear Selection can only be used while something is selected.
        /// </summary>
        void UpdateToolbarOnSelectionChange()
        {
            btnClearSelection.IsEnabled = !_mainImage.Selection.IsEmpty;
        }

        #endregion

        #region Filter Property Events

        /// <summary>
        /// Color picks are queued, not applied. The deferred timer keeps only the last pick per
        /// tick, so dragging through many colors sets Globals.CurrentColor at most once every 33
        /// ms.
        /// </summary>
        void colorPicker_ColorSelected(Color c)
        {
            DeferredUpdateWork update = new ColorChangeWork() { NewColor = c };
            Globals.DeferredWork.Add(update);
        }

        /// <summary>
        /// Raised by a filter dialog for every property edit. The edit is queued so that the timer
        /// can collapse a burst of slider moves into one SetProperty call.
        /// </summary>
        void ui_PropertyChanged(IUserInterface sender, string dotNetPropertyName, object newValue)
        {
            DeferredUpdateWork update = new FilterPropertyUpdateWork() { Filter = sender.Filter, PropertyName = dotNetPropertyName, PropertyValue = newValue };
            Globals.DeferredWork.Add(update);
        }

        #endregion

        #region Deferred Updates

        /// <summary>
        /// Gives pending edits at most about a second before they are committed. Undo, filters,
        /// tool switches and saving also commit right away through CommitIfNeeded.
        /// </summary>
        void _undoRedoTimer_Tick(object sender, EventArgs e)
        {
            _mainImage.CommitIfNeeded();
        }

        /// <summary>
        /// Drains the queue in arrival order. Consecutive updates to the same filter and property
        /// collapse to the newest; when the key changes, the held update is applied first. For a
        /// queue of [A.x=1, A.x=2, A.y=5, A.x=3] it applies A.x=2, then A.y=5, then A.x=3 after the
        /// loop. Only the latest color change and a single frosting refresh survive, and both run
        /// after all property updates wherever they sat in the queue.
        /// </summary>
        void _deferredUpdateTimer_Tick(object sender, EventArgs e)
        {
            FilterPropertyUpdateWork curWork = null;
            ColorChangeWork colorChange = null;
            FrostingUpdateWork frostingUpdate = null;

            foreach (DeferredUpdateWork work in Globals.DeferredWork)
            {
                FilterPropertyUpdateWork filterPropWork = work as FilterPropertyUpdateWork;
                if (filterPropWork != null)
                {
                    if (curWork == null)
                    {
                        curWork = filterPropWork;
                        continue;
                    }

                    // The same setting means the same filter instance (reference equality) and an
                    // equal property name.
                    if (curWork.Filter == filterPropWork.Filter && curWork.PropertyName == filterPropWork.PropertyName)
                    {
                        curWork = filterPropWork;
                        continue;
                    }
                    else
                    {
                        // The held update is applied before switching to the new key, which keeps
                        // edits to different properties in their queued order.
                        curWork.Filter.SetProperty(curWork.PropertyName, curWork.PropertyValue);
                        // If the changed property is the one bound to the on-image point adorner,
                        // the adorner is moved to the value the filter now holds, which is a
                        // normalized Point.
                        if (curWork.PropertyName == imageFrame.ControlledFilterPropertyName)
                        {
                            System.Windows.Point centrerPosition = (System.Windows.Point)curWork.Filter.GetProperty(curWork.PropertyName);
                            imageFrame.SetAdornerCenterNormalized( centrerPosition.X, centrerPosition.Y );
                        }
                        curWork = filterPropWork;
                    }
                }
                else
                {
                    ColorChangeWork colorWork = work as ColorChangeWork;
                    if (colorWork != null)
                    {
                        colorChange = colorWork;
                    }
                    else
                    {
                        FrostingUpdateWork frostingWork = work as FrostingUpdateWork;
                        if (frostingWork != null)
                        {
                            frostingUpdate = frostingWork;
                        }
                    }
                }
            }

            // Inside the loop an update is applied only when a different one follows it, so the
            // last held update is applied here.
            if (curWork != null)
            {
                curWork.Filter.SetProperty(curWork.PropertyName, curWork.PropertyValue);
                if (curWork.PropertyName == imageFrame.ControlledFilterPropertyName)
                {
                    System.Windows.Point centrerPosition = (System.Windows.Point)curWork.Filter.GetProperty(curWork.PropertyName);
                    imageFrame.SetAdornerCenterNormalized(centrerPosition.X, centrerPosition.Y);
                }
            }
            if (colorChange != null)
            {
                Globals.CurrentColor = colorChange.NewColor;
            }
            if (frostingUpdate != null)
            {
                imageFrame.UpdateFrosting();
            }
            // Everything queued has now been applied or superseded. Work items of any other
            // DeferredUpdateWork type are dropped without being processed.
            Globals.DeferredWork.Clear();
        }

        /// <summary>
        /// Handles the opposite direction: dragging the adorner on the image writes the new
        /// normalized position straight into the open dialog's filter, with no queueing, and then
        /// reports the property name to the dialog through PropertyUpdated. With no dialog open the
        /// move is ignored.
        /// </summary>
        void imageFrame_PointFramePositionChanged(double newXNormalized, double newYNormalized)
        {
            if (_currentFilterUi == null)
                return;
            _currentFilterUi.Filter.SetProperty(imageFrame.ControlledFilterPropertyName, new System.Windows.Point(newXNormalized, newYNormalized));
            _currentFilterUi.PropertyUpdated(imageFrame.ControlledFilterPropertyName);
        }

        #endregion
        
        #region Undo / Redo

        void _mainImage_ImageChanged(WriteableBitmap newImage)
        {
            UpdateToolbarOnImageChange();
        }
        /// <summary>
        /// Refreshes the Undo and Redo buttons from the history. Each tooltip reads "Undo " or
        /// "Redo " followed by the title of the step.
        /// </summary>
        void UpdateToolbarOnImageChange()
        {
            btnUndo.IsEnabled = _mainImage.CanUndo();
            // The cast assumes each button's tooltip was set as a ToolTip object; any other kind
            // makes it fail.
            ToolTip toolTip = (ToolTip)ToolTipService.GetToolTip(btnUndo);
            toolTip.Content = "Undo " + _mainImage.GetUndoTitle();
            btnRedo.IsEnabled = _mainImage.CanRedo();
            toolTip = (ToolTip)ToolTipService.GetToolTip(btnRedo);
            toolTip.Content = "Redo " + _mainImage.GetRedoTitle();
        }

        #endregion

        #region Filters

        /// <summary>
        /// Commits pending edits first, so the filter starts from committed history. Every open
        /// dialog is then cancelled. If one of them belonged to this same filter, the click only
        /// closes it, which makes the button act as a toggle. Otherwise a partial filter gets its
        /// area to process, a filter with a UI gets its dialog placed beside the clicked button
        /// with preview and adorner set up, and a filter without a UI is applied at once.
        /// </summary>
        void FilterClicked(IFilter filter, UIElement elementClicked)
        {
            _mainImage.CommitIfNeeded();

            if (DismissDialogsAndSearchForOpened(filter.GetType().FullName)) // The dialog was just closed by clicking it again
            {
                // On the toggle-close path this restores the selection mask overlay, which opening
                // the dialog had hidden for the selection brush.
                if (imageFrame.CurrentTool == AvailableTools.SelectionBrush)
                {
                    Globals.ShowOpacityMaskSelection = true;
                }
                return;
            }

            // Is this a partial filter?
            IPartialFilter partialFilter = filter as IPartialFilter;
            if (partialFilter != null)
            {
                // With no selection the whole image is affected; a 640×480 image gives
                // SetAffectedArea(0, 0, 640, 480, 640, 480). The arguments are left, top, right,
                // bottom, then the image size. The casts truncate, so bounds of (10.7,
                // 20.2)-(100.9, 50.5) become (10, 20, 100, 50).
                Rect? selectionBox = _mainImage.Selection.GetBoundingRect();
                int width = _mainImage.Width;
                int height = _mainImage.Height;
                if (!selectionBox.HasValue)
                {
                    partialFilter.SetAffectedArea(0, 0, width, height, width, height);
                }
                else
                {
                    partialFilter.SetAffectedArea((int)selectionBox.Value.Left, (int)selectionBox.Value.Top, (int)selectionBox.Value.Right, (int)selectionBox.Value.Bottom, width, height);
                }
            }

            // Does this filter have user interface?
            IUserInterface ui = filter.UserInterface;
            if (ui != null)
            {
                // The selection mask overlay stays hidden while a filter dialog is up. ui_Result
                // shows it again once the last filter dialog has closed.
                if (imageFrame.CurrentTool == AvailableTools.SelectionBrush)
                {
                    Globals.ShowOpacityMaskSelection = false;
                }

                // The dialog's top is placed 27 px above the clicked element's top, measured in
                // panelDialogs coordinates, but never closer than 5 px to the panel's top. An
                // element at y=100 puts the dialog at 73; one at y=10 puts it at 5.
                GeneralTransform pos = elementClicked.TransformToVisual(panelDialogs);
                System.Windows.Point p = pos.Transform(new System.Windows.Point(0, 0));

                FrameworkElement element = ui.Element;
                double y = p.Y - 27;
                if (y < 5)
                    y = 5;
                element.Margin = new Thickness(5, y, 0, 0);
                panelDialogs.Children.Add(element);

                // ui_Result removes both subscriptions when the dialog is dismissed, so a filter
                // whose dialog is opened again is not subscribed twice.
                ui.Result += new ResultHandler(ui_Result);
                ui.UpdateProperty += new UpdatePropertyHandler(ui_PropertyChanged);

                // A preview filter starts drawing into imgPreview as soon as its dialog opens.
                IFilterPreview filterPreview = filter as IFilterPreview;
                if (filterPreview != null)
                {
                    filterPreview.StartPreview(imageFrame.imgPreview);
                }

                // Only the first PositionFilterProperty gets the on-image point adorner, and the
                // filter's current normalized value places it.
                if (filter.Properties != null)
                {
                    foreach (var prop in filter.Properties)
                    {
                        var positionProp = prop as PositionFilterProperty;
                        if (positionProp != null)
                        {
                            System.Windows.Point centrerPosition = (System.Windows.Point)filter.GetProperty(positionProp.PropertyName);
                            imageFrame.ShowAdornerPointFrame(positionProp.PropertyName);
                            imageFrame.SetAdornerCenterNormalized(centrerPosition.X, centrerPosition.Y);
                            break;
                        }
                    }
                }
                
                // From here on, adorner drags reach this dialog's filter through
                // imageFrame_PointFramePositionChanged.
                _currentFilterUi = ui;
                ui.Displayed();
            }
            else
            {
                // With no dialog, the filter runs immediately with its current property values.
                ApplyFilter(filter);
            }

        }

        /// <summary>
        /// Handles every result a filter dialog reports. When uiDismissed is true the dialog is
        /// torn down first: any worker filter is cancelled and waited for, the subscriptions are
        /// removed, the preview is stopped, and crop frosting and the adorner are hidden. Then the
        /// result is acted on: OK commits and applies the filter, StartPreview and StopPreview
        /// toggle the preview without closing anything, and Cancel does nothing more. Any other
        /// ResultType throws.
        /// </summary>
        void ui_Result(IUserInterface sender, ResultType result, bool uiDismissed)
        {
            if (uiDismissed) // It's completely closed
            {
                // Blocks until a filter thread started earlier has stopped, so closing a dialog
                // never leaves a worker filter running.
                CancelFilterThreadIfAny();
                // A new delegate can remove the handler because delegate equality compares target
                // and method, so this detaches the one added in FilterClicked.
                sender.Result -= new ResultHandler(ui_Result);
                sender.UpdateProperty -= new UpdatePropertyHandler(ui_PropertyChanged);
                _currentFilterUi = null;
                // The cast assumes the dialog object is the same UIElement that FilterClicked
                // added to panelDialogs.
                panelDialogs.Children.Remove((UIElement)sender);
                if (imageFrame.CurrentTool == AvailableTools.SelectionBrush)
                {
                    // This is checked after the removal, so the overlay comes back only if no
                    // other filter dialog remains.
                    Globals.ShowOpacityMaskSelection = !IsFilterDialogOpen();
                }
                IFilterPreview filterPreview = sender.Filter as IFilterPreview;
                if (filterPreview != null)
                {
                    filterPreview.StopPreview(imageFrame.imgPreview);
                }
                if (sender.Filter is CropToSelectionFilter)
                    imageFrame.DisableFrosting();
                imageFrame.HideAdorner();
            }
            switch (result)
            {
                case ResultType.OK:
                    // Crop reads the on-screen crop frame, not the selection, and rounds it half
                    // up: a Left of 12.5 becomes 13 and a Width of 99.4 becomes 99.
                    if (sender.Filter is CropToSelectionFilter)
                    {
                        Rect area = imageFrame.GetSelectionAdornerRect();
                        CropToSelectionFilter crop = (CropToSelectionFilter)sender.Filter;
                        crop.Left = RobustRound(area.Left);
                        crop.Top = RobustRound(area.Top);
                        crop.Width = RobustRound(area.Width);
                        crop.Height = RobustRound(area.Height);
                    }
                    // Commits brush work done while the dialog was open, so it is in history
                    // before the filter result is added.
                    _mainImage.CommitIfNeeded();
                    ApplyFilter(sender.Filter);
                    break;
                case ResultType.Cancel:
                    break;
                case ResultType.StartPreview:
                    if (sender.Filter is IFilterPreview)
                        ((IFilterPreview)sender.Filter).StartPreview(imageFrame.imgPreview);
                    break;
                case ResultType.StopPreview:
                    if (sender.Filter is IFilterPreview)
                        ((IFilterPreview)sender.Filter).StopPreview(imageFrame.imgPreview);
                    break;
                default:
                    throw new ArgumentException("Unknown result type: " + result.ToString());
            }
        }

        /// <summary>
        /// Rounds half up for non-negative input. The cast truncates and the leftover fraction
        /// decides: 7.5 gives 7 with 0.5 left, so 8; 7.49 gives 7.
        /// </summary>
        private int RobustRound(double value)
        {
            int answer = (int)value;
            double left = value - answer;
            if (left >= 0.5)
                return answer + 1;
            return answer;
        }

        /// <summary>
        /// Runs on the worker thread. The filter reads _mainImage.CommitSurface and polls
        /// ProgressHandler, and a null result is simply not applied. A real result is applied on
        /// the UI thread through the Dispatcher, and there a filter that changes dimensions also
        /// clears the selection. Exceptions are shown in a message box, also via the Dispatcher.
        /// Every path ends with the thread field set to null, which ends the wait in
        /// CancelFilterThreadIfAny.
        /// </summary>
        void ApplyFilterThread(object filterObj)
        {
            try
            {
                IFilter filter = (IFilter)filterObj;
                SilverlightBitmap result = (SilverlightBitmap)filter.Apply(_mainImage.CommitSurface, ProgressHandler);
                if (result == null)
                {
                    _currentFilterThread = null;
                    return;
                }
                // BeginInvoke only queues the delegate, so the worker reaches the final assignment
                // without waiting for the UI thread, which may itself be sleeping in
                // CancelFilterThreadIfAny.
                Dispatcher.BeginInvoke(
                    delegate
                    {
                        _mainImage.ApplyFilter(filter, result);
                        // Selection coordinates refer to the old image size, so a dimension change
                        // clears the selection.
                        if (filter.ChangesImageDimensions)
                            _mainImage.Selection.Clear();
                    }
                    );
            }
            catch (Exception ex)
            {
                _currentFilterThread = null;
                Dispatcher.BeginInvoke(
                    delegate
                    {
                        System.Windows.MessageBox.Show(ex.ToString());
                    }
                    );
            }
            _currentFilterThread = null;
        }

        /// <summary>
        /// Called from the worker thread by the running filter. The return value is the cancel flag
        /// and tells the filter whether to stop. Progress is passed to the dialog on the UI thread,
        /// and once cancellation is requested the dialog is sent 100 instead of the real
        /// percentage.
        /// </summary>
        public bool ProgressHandler(IUserInterface sender, float percentCompleted, ProgressData data)
        {
            if (sender == null) // A filter without a dialog has nothing to show the progress on
                return _cancelCurrentFilter;
            if (_cancelCurrentFilter)
            {
                Dispatcher.BeginInvoke(delegate
                {
                    sender.ProgressChanged(100);
                });
            }
            else
            {
                Dispatcher.BeginInvoke(delegate
                {
                    sender.ProgressChanged(percentCompleted);
                });
            }
            return _cancelCurrentFilter;
        }

        /// <summary>
        /// Runs on the UI thread. It raises the cancel flag, sleeps in 10 ms steps until
        /// ApplyFilterThread sets _currentFilterThread to null, and then lowers the flag for the
        /// next filter. The UI does not respond during the wait, and work the worker queued on the
        /// Dispatcher runs only afterwards.
        /// </summary>
        void CancelFilterThreadIfAny()
        {
            if (_currentFilterThread != null)
            {
                _cancelCurrentFilter = true;
                while (_currentFilterThread != null)
                {
                    Thread.Sleep(10);
                }
                _cancelCurrentFilter = false;
            }
        }
        /// <summary>
        /// A filter that reports progress runs on a fresh worker thread, and any previous one is
        /// cancelled first, so this method never leaves two worker filters running. Other filters
        /// run synchronously on the UI thread, and ImageData.ApplyFilter receives null instead of a
        /// precomputed result.
        /// </summary>
        void ApplyFilter(IFilter filter)
        {
            if (filter.MustReportProgress)
            {
                CancelFilterThreadIfAny();
                _currentFilterThread = new Thread(new ParameterizedThreadStart(ApplyFilterThread));
                _currentFilterThread.Start(filter);
            }
            else
            {
                _mainImage.ApplyFilter(filter, null);
                if (filter.ChangesImageDimensions)
                    _mainImage.Selection.Clear();
            }
        }

        /// <summary>
        /// Only filter dialogs count. Generic dialogs such as NewDialog or HelpDialog do not, so
        /// the selection overlay can show beneath them.
        /// </summary>
        private bool IsFilterDialogOpen()
        {
            foreach (UIElement dialg in panelDialogs.Children)
            {
                if (dialg is IUserInterface)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Cancels every dialog in panelDialogs and reports whether any of them matched typeName. A
        /// filter dialog matches on its filter's full type name; a generic dialog matches on its
        /// own. Walking from the last child to the first keeps the remaining indices valid if
        /// cancelling removes a child. Passing null matches nothing and simply closes them all.
        /// Dialogs in panelFullscreenDialogs are not visited.
        /// </summary>
        private bool DismissDialogsAndSearchForOpened(string typeName)
        {
            bool result = false;
            for (int i = panelDialogs.Children.Count - 1; i >= 0; i--)
            {
                IUserInterface filterDialog = panelDialogs.Children[i] as IUserInterface;
                if (filterDialog != null)
                {
                    if (filterDialog.Filter.GetType().FullName == typeName)
                    {
                        result = true;
                    }
                    // A matching dialog is cancelled too; that is what makes a second click on the
                    // same button close the dialog.
                    filterDialog.ClickCancel();
                    continue;
                }
                IGenericUserInterface dialog = panelDialogs.Children[i] as IGenericUserInterface;
                if (dialog != null)
                {
                    if (dialog.GetType().FullName == typeName)
                    {
                        result = true;
                    }
                    dialog.ClickCancel();
                    continue;
                }
            }
            return result;
        }

        #endregion

        #region Toolbar Events

        /// <summary>
        /// Committing first puts any pending edit into history before Undo runs.
        /// </summary>
        private void btnUndo_Click(object sender, RoutedEventArgs e)
        {
            _mainImage.CommitIfNeeded();
            _mainImage.Undo();
        }

        private void btnRedo_Click(object sender, RoutedEventArgs e)
        {
            _mainImage.Redo();
        }

        /// <summary>
        /// Each zoom item's Tag holds a zoom factor written with '.' as the decimal mark. It is
        /// parsed with the invariant culture so it reads the same under every locale. The guard
        /// skips the selection event XAML raises during InitializeComponent.
        /// </summary>
        private void cmbZoom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isInitialized)
                return;

            imageFrame.Zoom = Double.Parse((cmbZoom.SelectedItem as ComboBoxItem).Tag.ToString(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The items run from the largest zoom at index 0 down to smaller ones, and the last item
        /// is fit-to-window, so zooming in moves to a lower index. From a middle item it steps up
        /// one. From fit (or index 0) it searches upward from the smallest preset for the first one
        /// larger than the actual zoom: with presets 4, 2, 1, 0.5 and a fitted zoom of 0.7, it
        /// checks 0.5, then picks 1.
        /// </summary>
        private void btnZoomIn_Click(object sender, RoutedEventArgs e)
        {
            int count = cmbZoom.Items.Count;
            if (cmbZoom.SelectedIndex > 0 && cmbZoom.SelectedIndex < count - 1)
            {
                cmbZoom.SelectedIndex--;
            }
            else
            {
                double currentValue = imageFrame.ActualZoom;
                for (int i = count - 2; i >= 0; i--)
                {
                    double val = Double.Parse(((FrameworkElement)(cmbZoom.Items[i])).Tag.ToString(), CultureInfo.InvariantCulture);
                    if (val > currentValue)
                    {
                        cmbZoom.SelectedIndex = i;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Steps to the next smaller preset while one exists below the current item. From fit it
        /// searches from the largest preset down for the first one smaller than the actual zoom:
        /// with presets 4, 2, 1, 0.5 and a fitted zoom of 0.7, it picks 0.5. When the smallest
        /// preset (index count-2) is selected, nothing changes.
        /// </summary>
        private void btnZoomOut_Click(object sender, RoutedEventArgs e)
        {
            int count = cmbZoom.Items.Count;
            if (cmbZoom.SelectedIndex < count - 2)
            {
                cmbZoom.SelectedIndex++;
            }
            else if (cmbZoom.SelectedIndex == count - 1)
            {
                double currentValue = imageFrame.ActualZoom;
                for (int i = 0; i < count - 1; i++)
                {
                    double val = Double.Parse(((FrameworkElement)(cmbZoom.Items[i])).Tag.ToString(), CultureInfo.InvariantCulture);
                    if (val < currentValue)
                    {
                        cmbZoom.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The last combo item is the fit-to-window entry. Selecting it raises
        /// cmbZoom_SelectionChanged, which applies that item's Tag value.
        /// </summary>
        private void ZoomToFit()
        {
            cmbZoom.SelectedIndex = cmbZoom.Items.Count - 1;
        }
        /// <summary>
        /// Acts as a toggle. Any zoom other than fit goes to fit, and fit goes to the item whose
        /// Tag parses to exactly 1.0.
        /// </summary>
        private void btnZoomFit_Click(object sender, RoutedEventArgs e)
        {
            int count = cmbZoom.Items.Count;
            if (cmbZoom.SelectedIndex != count - 1)
            {
                ZoomToFit();
                return;
            }
            for (int i = 0; i < count; i++)
            {
                double val = Double.Parse(((FrameworkElement)(cmbZoom.Items[i])).Tag.ToString(), CultureInfo.InvariantCulture);
                if (val == 1.0)
                {
                    cmbZoom.SelectedIndex = i;
                    break;
                }
            }
        }

        #endregion

        #region Dialogs

        /// <summary>
        /// Handles results from the generic dialogs. On dismissal the dialog is removed from both
        /// panels, since ShowDialog puts OpenDialog in the fullscreen panel and the others in
        /// panelDialogs; removing from a collection that lacks the element does nothing. On OK a
        /// NewDialog creates a blank image and an OpenDialog loads its URL.
        /// </summary>
        void dialog_Result(IGenericUserInterface sender, ResultType result, bool uiDismissed)
        {
            if (uiDismissed) // It's completely closed
            {
                sender.Result -= new GenericResultHandler(dialog_Result);
                panelDialogs.Children.Remove((UIElement)sender);
                panelFullscreenDialogs.Children.Remove((UIElement)sender);
            }
            switch (result)
            {
                case ResultType.OK:
                    NewDialog newDialog = sender as NewDialog;
                    if (newDialog != null)
                    {
                        CreateNewImage(newDialog.ctlSelectSize.SelectedWidth, newDialog.ctlSelectSize.SelectedHeight);
                    }
                    else
                    {
                        OpenDialog openDialog = sender as OpenDialog;
                        if (openDialog != null)
                        {
                            // URLs from the open dialog are fetched through the redirect page,
                            // because the one-argument overload passes localSite as false.
                            OpenImageFromUrl(openDialog.PhotoUrl);
                        }
                    }
                    break;
                case ResultType.Cancel:
                    break;
                default:
                    throw new ArgumentException("Unknown result type: " + result.ToString());
            }
        }

        #endregion

        #region Opening Images

        void OpenImageFromUrl(string url)
        {
            OpenImageFromUrl(url, false);
        }

        /// <summary>
        /// Rejects a null or empty URL with an error status. Otherwise it starts a fresh
        /// BitmapImage download whose three events drive the status control. Starting a new
        /// download replaces both downloader fields, and the sender checks in the handlers then
        /// ignore the old one.
        /// </summary>
        void OpenImageFromUrl(string url, bool localSite)
        {
            if (String.IsNullOrEmpty(url))
            {
                ctlStatus.SetState(ReportState.Error);
                ctlStatus.SetMessage("Invalid image link. Please try again.");
                return;
            }
            ctlStatus.SetState(ReportState.Loading);
            ctlStatus.SetMessage("Loading image...");
            _bitmapDownloader = new BitmapImage();
            _bitmapDownloader.DownloadProgress += new EventHandler<DownloadProgressEventArgs>(bi_DownloadProgress);
            _bitmapDownloader.ImageOpened += new EventHandler<RoutedEventArgs>(bi_ImageOpened);
            _bitmapDownloader.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(bi_ImageFailed);
            if (localSite)
            {
                _bitmapDownloader.UriSource = new Uri(url);
            }
            else
            {
                _bitmapDownloader.UriSource = new Uri(_baseRedirUri + "?s=23&i=" + Uri.EscapeDataString(url));
            }
            // The hidden Image holds the BitmapImage in the tree while it loads. It is removed
            // again when the download opens, fails or is cancelled.
            _imageDownloader = new Image() { Width = 1, Height = 1, Opacity = 0 };
            _imageDownloader.Source = _bitmapDownloader;
            LayoutRoot.Children.Add(_imageDownloader);
        }

        /// <summary>
        /// Unhooks and drops the current download, so any event it raises later finds nothing to
        /// act on.
        /// </summary>
        void ctlStatus_CancellRequested()
        {
            ctlStatus.SetState(ReportState.Completed);
            _bitmapDownloader.ImageOpened -= new EventHandler<RoutedEventArgs>(bi_ImageOpened);
            _bitmapDownloader.ImageFailed -= new EventHandler<ExceptionRoutedEventArgs>(bi_ImageFailed);
            _bitmapDownloader.DownloadProgress -= new EventHandler<DownloadProgressEventArgs>(bi_DownloadProgress);
            _bitmapDownloader = null;
            LayoutRoot.Children.Remove(_imageDownloader);
        }

        /// <summary>
        /// Ignores failures from any download other than the current one. For the current one it
        /// shows the message and tears the download down, as cancelling does.
        /// </summary>
        void bi_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            if (_bitmapDownloader != sender)
                return;
            ctlStatus.SetState(ReportState.Error);
            ctlStatus.SetMessage("Error: " + e.ErrorException.Message);
            _bitmapDownloader.ImageOpened -= new EventHandler<RoutedEventArgs>(bi_ImageOpened);
            _bitmapDownloader.ImageFailed -= new EventHandler<ExceptionRoutedEventArgs>(bi_ImageFailed);
            _bitmapDownloader.DownloadProgress -= new EventHandler<DownloadProgressEventArgs>(bi_DownloadProgress);
            _bitmapDownloader = null;
            LayoutRoot.Children.Remove(_imageDownloader);
        }

        /// <summary>
        /// Acts only on the current download. The handlers are removed first so the download cannot
        /// report again. The WriteableBitmap is built from the opened image before the helper Image
        /// is removed, and CreateNewImage then makes it the document. Any exception on this path
        /// sets an error status instead of Completed.
        /// </summary>
        void bi_ImageOpened(object sender, RoutedEventArgs e)
        {
            if (_bitmapDownloader == null)
                return;
            if (_bitmapDownloader != sender)
                return;
            bool hasFailed = false;
            try
            {
                _bitmapDownloader.ImageOpened -= new EventHandler<RoutedEventArgs>(bi_ImageOpened);
                _bitmapDownloader.ImageFailed -= new EventHandler<ExceptionRoutedEventArgs>(bi_ImageFailed);
                _bitmapDownloader.DownloadProgress -= new EventHandler<DownloadProgressEventArgs>(bi_DownloadProgress);
                WriteableBitmap newBitmap = new WriteableBitmap(_bitmapDownloader);
                LayoutRoot.Children.Remove(_imageDownloader);
                _imageDownloader.Source = null;
                _imageDownloader = null;
                _bitmapDownloader = null;
                CreateNewImage(newBitmap);
            }
            catch (Exception ex)
            {
                hasFailed = true;
                ctlStatus.SetState(ReportState.Error);
                ctlStatus.SetMessage("Error: " + ex.Message);
            }
            if (!hasFailed)
            {
                ctlStatus.SetState(ReportState.Completed);
            }
        }

        void bi_DownloadProgress(object sender, DownloadProgressEventArgs e)
        {
            ctlStatus.SetProgress(e.Progress);
        }

        /// <summary>
        /// Makes the bitmap the new document. Both handlers are moved from the old ImageData to the
        /// new one, so only the current document updates the toolbar. The frame is then reset to
        /// fit, the undo, redo and selection buttons are refreshed, and the new selection is
        /// cleared last.
        /// </summary>
        void CreateNewImage(WriteableBitmap bitmap)
        {
            _screen = bitmap;
            _mainImage.ImageChanged -= new ImageData.ImageChangedHandler(_mainImage_ImageChanged);
            _mainImage.Selection.Changed -= new Selection.SelectionChangedHandler(Selection_Changed);
            _mainImage = new ImageData(_screen);
            _mainImage.ImageChanged += new ImageData.ImageChangedHandler(_mainImage_ImageChanged);
            _mainImage.Selection.Changed += new Selection.SelectionChangedHandler(Selection_Changed);
            imageFrame.Zoom = ImageFrame.ZOOM_FIT_TO_WINDOW;
            imageFrame.SetImage(_mainImage);
            ZoomToFit();
            UpdateToolbarOnImageChange();
            UpdateToolbarOnSelectionChange();
            _mainImage.Selection.Clear();
        }

        void CreateNewImage(int width, int height)
        {
            WriteableBitmap bitmap = new WriteableBitmap(width, height);
            // The new canvas is filled with -1 like the placeholder, then handled like any loaded
            // bitmap.
            bitmap.Fill(-1);
            CreateNewImage(bitmap);
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            ShowDialog(new NewDialog(), (UIElement)sender);
        }
        
        /// <summary>
        /// Closes all dialogs, passing null so nothing matches, then asks for a PNG or JPEG file;
        /// FilterIndex is 1-based, so the combined entry is preselected. SetSource decodes the
        /// stream into the 1×1 bitmap at the picture's own size. The ImageData replacement below
        /// repeats CreateNewImage. If reading or decoding fails, a message box reports it and
        /// _mainImage is left as it was.
        /// </summary>
        void OpenImageFromLocalComputer()
        {
            DismissDialogsAndSearchForOpened(null);
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Filter = "Supported Images (*.png, *.jpg)|*.png;*.jpg|PNG Image (*.png)|*.png|JPEG Image (*.jpg)|*.jpg";
            openFile.FilterIndex = 1;
            openFile.Multiselect = false;

            if (openFile.ShowDialog() == true)
            {
                try
                {
                    using (Stream s = openFile.File.OpenRead())
                    {
                        _screen = new WriteableBitmap(1, 1);
                        _screen.SetSource(s);

                        _mainImage.ImageChanged -= new ImageData.ImageChangedHandler(_mainImage_ImageChanged);
                        _mainImage.Selection.Changed -= new Selection.SelectionChangedHandler(Selection_Changed);
                        _mainImage = new ImageData(_screen);
                        _mainImage.ImageChanged += new ImageData.ImageChangedHandler(_mainImage_ImageChanged);
                        _mainImage.Selection.Changed += new Selection.SelectionChangedHandler(Selection_Changed);
                        imageFrame.Zoom = ImageFrame.ZOOM_FIT_TO_WINDOW;
                        imageFrame.SetImage(_mainImage);
                        ZoomToFit();
                        UpdateToolbarOnImageChange();
                        UpdateToolbarOnSelectionChange();
                    }
                    _mainImage.Selection.Clear();
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Error ocurred while opening file: " + ex.Message, "Information", MessageBoxButton.OK);
                }
            }

        }
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenImageFromLocalComputer();
        }

        private void btnOpenFromFlickr_Click(object sender, RoutedEventArgs e)
        {
            ShowDialog(DialogStore.Get<OpenDialog>(), (UIElement)sender);
        }
        #endregion

        #region Saving Images

        /// <summary>
        /// Commits pending edits and closes dialogs, then encodes a copy of the image. The format
        /// follows the chosen file name: a name ending in "png" gets PNG, one ending in "jpg" gets
        /// JPEG at quality 85, and anything else, ".tga" included, is written by TgaWriter.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            _mainImage.CommitIfNeeded();
            DismissDialogsAndSearchForOpened(null);
            SaveFileDialog saveFile = new SaveFileDialog();
            saveFile.DefaultExt = ".jpg";
            saveFile.Filter = "JPEG Image (*.jpg)|*.jpg|PNG Image (*.png)|*.png|TGA Image (*.tga)|*.tga";
            saveFile.FilterIndex = 1;

            // The copy is taken so that CompensateForRender and the encoders work on separate
            // pixel data and leave the open image unchanged.
            IBitmap bitmap = _mainImage.GetData().Clone();
            GenericHelper.CompensateForRender(bitmap.Pixels);

            if (saveFile.ShowDialog() == true)
            {
                using (Stream s = saveFile.OpenFile())
                {
                    if (saveFile.SafeFileName.EndsWith("png", StringComparison.OrdinalIgnoreCase))
                    {
                        PngEncoder encoder = new PngEncoder();
                        encoder.IsWritingUncompressed = false;
                        GenericHelper.EncodeToStream(encoder, bitmap, s);
                    }
                    else if (saveFile.SafeFileName.EndsWith("jpg", StringComparison.OrdinalIgnoreCase))
                    {
                        JpegEncoder encoder = new JpegEncoder();
                        encoder.Quality = 85;
                        GenericHelper.EncodeToStream(encoder, bitmap, s);
                    }
                    else
                    {
                        TgaWriter.Write(bitmap, s);
                    }
                    s.Close();
                }
            }
        
        }
        #endregion

        #region Help Dialog

        private void btnHelpAndInfo_Click(object sender, RoutedEventArgs e)
        {
            ShowDialog(new HelpDialog(), (UIElement)sender);
        }

        #endregion

        #region Show Dialog

        /// <summary>
        /// Shows a generic dialog. As in FilterClicked, a second click on an open dialog's button
        /// just closes it. OpenDialog goes into the fullscreen panel. Other dialogs are placed 30
        /// px left of the clicked element's x in toolbar coordinates, never closer than 5 px to the
        /// edge: an element at x=200 gives a left margin of 170, one at x=20 gives 5.
        /// </summary>
        private void ShowDialog(IGenericUserInterface dialog, UIElement elementClicked)
        {
            if (DismissDialogsAndSearchForOpened(dialog.GetType().FullName)) // The dialog was just closed by clicking it again
            {
                return;
            }
            dialog.Result += new GenericResultHandler(dialog_Result);
            FrameworkElement element = dialog.Element;
            if ((dialog as OpenDialog) != null)
            {
                panelFullscreenDialogs.Children.Add(element);
            }
            else
            {
                GeneralTransform pos = elementClicked.TransformToVisual(panelToolBar);
                System.Windows.Point p = pos.Transform(new System.Windows.Point(0, 0));
                double x = p.X - 30;
                if (x < 5)
                    x = 5;
                element.Margin = new Thickness(x, 5, 0, 0);
                panelDialogs.Children.Add(element);
            }
        }

        #endregion

        #region Change Tool

        /// <summary>
        /// Each tool switch commits pending edits first, so work done with the old tool is in
        /// history before the new tool starts.
        /// </summary>
        private void btnToolBrush_Checked(object sender, RoutedEventArgs e)
        {
            _mainImage.CommitIfNeeded();
            Globals.ShowOpacityMaskSelection = true;
            imageFrame.CurrentTool = AvailableTools.Brush;
        }

        private void btnToolSelectionBrush_Checked(object sender, RoutedEventArgs e)
        {
            _mainImage.CommitIfNeeded();
            // For the selection brush the overlay shows only while no filter dialog is open.
            Globals.ShowOpacityMaskSelection = !IsFilterDialogOpen();
            imageFrame.CurrentTool = AvailableTools.SelectionBrush;
        }

        private void btnToolRectangleSelect_Checked(object sender, RoutedEventArgs e)
        {
            _mainImage.CommitIfNeeded();
        }

        /// <summary>
        /// Hides the panel of the old tool, then shows the panel of the new one. Tools without a
        /// panel change neither.
        /// </summary>
        void imageFrame_ToolChanged(Tool oldTool, Tool newTool)
        {
            if (oldTool == AvailableTools.SelectionBrush)
            {
                panelSelectionControls.Visibility = Visibility.Collapsed;
            }
            if (oldTool == AvailableTools.Brush)
            {
                panelBrushControls.Visibility = Visibility.Collapsed;
            }
            if (newTool == AvailableTools.SelectionBrush)
            {
                panelSelectionControls.Visibility = Visibility.Visible;
            }
            if (newTool == AvailableTools.Brush)
            {
                panelBrushControls.Visibility = Visibility.Visible;
            }
        }
        #endregion

        #region Brush
        /// <summary>
        /// Applies only to a history brush under the Brush tool. The cast to byte truncates, so
        /// 63.9 becomes 63.
        /// </summary>
        void sliderHardness_ValueChanged(double newValue)
        {
            if (imageFrame.CurrentTool != AvailableTools.Brush)
                return;
            HistoryBrush hb = AvailableTools.Brush.GetCurrentBrush() as HistoryBrush;
            if (hb == null)
                return;
            hb.Hardness = (byte)newValue;
        }

        /// <summary>
        /// After smearing is turned on, the image's alpha is flattened once by LoseImageAlpha, as a
        /// normal BeginDraw/EndDraw edit.
        /// </summary>
        private void chkSmear_Checked(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized)
                return;
            if (imageFrame.CurrentTool != AvailableTools.Brush)
                return;
            HistoryBrush hb = AvailableTools.Brush.GetCurrentBrush() as HistoryBrush;
            if (hb == null)
                return;
            hb.Smear = true;
            LoseImageAlpha();
        }

        /// <summary>
        /// The smeared color invariably has 0 alpha thus making the brush transparent
        /// this calculates the color with regards to alpha and it keeps alpha 255
        /// </summary>
        private void LoseImageAlpha()
        {
            SilverlightBitmap bitmap = this._mainImage.BeginDraw();
            int[] pixels = bitmap.Pixels;
            int length = pixels.Length;

            // unchecked keeps the uint-to-int casts from throwing when the top bit is set, which
            // every pixel has after the OR, even in a build with overflow checks on.
            unchecked
            {
                // Each pixel gets alpha 255, and 255 minus its old alpha is added to each color
                // channel. A fully transparent 0x00000000 becomes 0xFFFFFFFF. A 0x80800000 pixel
                // (alpha 128) gets 127 added per channel and becomes 0xFFFF7F7F. While each
                // channel is no larger than alpha, as in premultiplied pixels, the sums stay
                // within a byte and never carry into the next channel.
                for (int index = 0; index < length; index++)
                {
                    uint pixel = (uint)pixels[index];
                    uint opacity = 255U - (pixel >> 24);
                    pixels[index] = (int)(pixel | 0xFF000000) + (int)(opacity << 16) + (int)(opacity << 8) + (int)opacity;
                }
            }
            // Ends the edit opened by BeginDraw.
            this._mainImage.EndDraw();
        }

        private void chkSmear_Unchecked(object sender, RoutedEventArgs e)
        {
            if (imageFrame.CurrentTool != AvailableTools.Brush)
                return;
            HistoryBrush hb = AvailableTools.Brush.GetCurrentBrush() as HistoryBrush;
            if (hb == null)
                return;
            hb.Smear = false;
        }

        private void btnResetBrush_Click(object sender, RoutedEventArgs e)
        {
            if (imageFrame.CurrentTool != AvailableTools.Brush)
                return;
            HistoryBrush hb = AvailableTools.Brush.GetCurrentBrush() as HistoryBrush;
            if (hb == null)
                return;
            hb.Reset();
        }

        /// <summary>
        /// Shows the extra controls only for a history brush and copies its settings into them.
        /// Setting IsChecked raises chkSmear_Checked or chkSmear_Unchecked when the value actually
        /// changes, so picking a brush whose Smear is true while the box is clear also runs
        /// LoseImageAlpha.
        /// </summary>
        private void UpdateBrushControls()
        {
            if (imageFrame.CurrentTool != AvailableTools.Brush)
                return;
            ProceduralBrush brush = AvailableTools.Brush.GetCurrentBrush();
            HistoryBrush hb = brush as HistoryBrush;
            if (hb != null)
            {
                panelHistoryBrushControls.Visibility = Visibility.Visible;
                chkSmear.IsChecked = hb.Smear;
                sliderHardness.Value = hb.Hardness;
            }
            else
            {
                panelHistoryBrushControls.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Guarded because this Checked event can arrive during InitializeComponent.
        /// </summary>
        private void btnBrushSketch_Checked(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized)
                return;
            AvailableTools.Brush.BrushType = Gallatia.Brushes.BrushType.Sketch;
            UpdateBrushControls();
        }

        private void btnBrushAdvancedFur_Checked(object sender, RoutedEventArgs e)
        {
            AvailableTools.Brush.BrushType = Gallatia.Brushes.BrushType.AdvancedFur;
            UpdateBrushControls();
        }

        private void btnBrushBasicFurball_Checked(object sender, RoutedEventArgs e)
        {
            AvailableTools.Brush.BrushType = Gallatia.Brushes.BrushType.BasicFurball;
            UpdateBrushControls();
        }

        private void btnBrushRainbow_Checked(object sender, RoutedEventArgs e)
        {
            AvailableTools.Brush.BrushType = Gallatia.Brushes.BrushType.Rainbow;
            UpdateBrushControls();

        }

        private void btnBrushOldPen_Checked(object sender, RoutedEventArgs e)
        {
            AvailableTools.Brush.BrushType = Gallatia.Brushes.BrushType.OldPen;
            UpdateBrushControls();
        }

        private void btnBrushSquares_Checked(object sender, RoutedEventArgs e)
        {
            AvailableTools.Brush.BrushType = Gallatia.Brushes.BrushType.Squares;
            UpdateBrushControls();
        }

        private void btnBrushTwistedSquares_Checked(object sender, RoutedEventArgs e)
        {
            AvailableTools.Brush.BrushType = Gallatia.Brushes.BrushType.TwistedSquares;
            UpdateBrushControls();
        }

        private void btnBrushPaint_Checked(object sender, RoutedEventArgs e)
        {
            AvailableTools.Brush.BrushType = Gallatia.Brushes.BrushType.Paint;
            UpdateBrushControls();
        }

        /// <summary>
        /// The preview panel's visibility follows the checkbox.
        /// </summary>
        private void checkShowPreview_Unchecked(object sender, RoutedEventArgs e)
        {
            imageFrame.panelPreview.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The null check covers a Checked event raised while InitializeComponent is still
        /// assigning fields.
        /// </summary>
        private void checkShowPreview_Checked(object sender, RoutedEventArgs e)
        {
            if (imageFrame == null)
                return;
            imageFrame.panelPreview.Visibility = Visibility.Visible;
        }
        #endregion

        #region Area Measuring Utils

        private void chkHighlightSelection_Checked(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized)
                return;
            Globals.ShowOpacityMaskSelection = true;
        }

        private void chkHighlightSelection_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized)
                return;
            Globals.ShowOpacityMaskSelection = false;
        }

        private void btnClearSelection_Click(object sender, RoutedEventArgs e)
        {
            _mainImage.Selection.Clear();
        }

        /// <summary>
        /// Inversion works on an opacity mask, so any other selection type is first converted to a
        /// mask the size of the image.
        /// </summary>
        private void btnInvertSelection_Click(object sender, RoutedEventArgs e)
        {
            if (_mainImage.Selection.Type != SelectionType.OpacityMask)
            {
                _mainImage.Selection.SwitchToOpacityMaskSelection(_mainImage.Width, _mainImage.Height);
            }
            _mainImage.Selection.InvertOpacityMask();
        }

        /// <summary>
        /// Sets whether the selection brush adds to the selection or erases from it.
        /// </summary>
        private void radioAddToSelection_Checked(object sender, RoutedEventArgs e)
        {
            AvailableTools.SelectionBrush.IsAddingToSelection = true;
        }

        private void radioRemoveFromSelection_Checked(object sender, RoutedEventArgs e)
        {
            AvailableTools.SelectionBrush.IsAddingToSelection = false;
        }
        #endregion

        #region Filters Ugly Glue

        /// <summary>
        /// Each button below passes FilterClicked the filter named in its call and itself as the
        /// element the dialog is placed next to. Some button names differ from their filter, for
        /// example Painting runs OilPortraitFilter and Watercolor runs MedianFilter.
        /// </summary>
        private void btnInvertColors_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<NegativeFilter>(), (UIElement)sender);
        }

        private void btnEdgeDetect_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<EdgeFilter>(), (UIElement)sender);
        }

        private void btnPainting_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<OilPortraitFilter>(), (UIElement)sender);
        }

        private void btnLifelikeColors_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<LifeLikeColorsFilter>(), (UIElement)sender);
        }
        private void btnWave_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<WaveFilter>(), (UIElement)sender);
        }

        private void btnHue_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<HueRotateFilter>(), (UIElement)sender);
        }

        private void btnBlur_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<BlurFilter>(), (UIElement)sender);
        }

        private void btnDirectionalBlur_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<DirectionalBlurFilter>(), (UIElement)sender);
        }

        private void btnZoomBlur_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<ZoomBlurFilter>(), (UIElement)sender);
        }

        private void btnBloom_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<GlowFilter>(), (UIElement)sender);
        }
        private void btnEmboss_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<EmbossFilter>(), (UIElement)sender);
        }

        private void btnGrayscale_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<MonochromeFilter>(), (UIElement)sender);
        }

        private void btnFlipHorizontal_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<FlipHorizontalFilter>(), (UIElement)sender);
        }

        private void btnFlipVertical_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<FlipVerticalFilter>(), (UIElement)sender);
        }
        private void btnRotateLeft_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<RotateLeft90Filter>(), (UIElement)sender);
        }

        private void btnRotateRight_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<RotateRight90Filter>(), (UIElement)sender);
        }

        private void btnRotate180_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<Rotate180Filter>(), (UIElement)sender);
        }
        private void btnBrightnessContrast_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<BcsegFilter>(), (UIElement)sender);
        }

        /// <summary>
        /// Fits the image, shows the crop frame with frosting, then opens the crop filter.
        /// ui_Result turns frosting off when the dialog closes, and on OK it reads the crop
        /// rectangle from this frame.
        /// </summary>
        private void btnCrop_Click(object sender, RoutedEventArgs e)
        {
            ZoomToFit();
            imageFrame.ShowAdornerCropFrame(true);
            imageFrame.EnableFrosting();
            FilterClicked(FilterStore.Get<CropToSelectionFilter>(), (UIElement)sender);
        }

        /// <summary>
        /// The dialog starts from the current image size.
        /// </summary>
        private void btnResize_Click(object sender, RoutedEventArgs e)
        {
            ResizeFilter filter = FilterStore.Get<ResizeFilter>();
            filter.Width = this._mainImage.Width;
            filter.Height = this._mainImage.Height;
            FilterClicked(filter, (UIElement)sender);
        }
        /// <summary>
        /// Pre-filled with the current size, as Resize is.
        /// </summary>
        private void btnCanvasSize_Click(object sender, RoutedEventArgs e)
        {
            CanvasSizeFilter filter = FilterStore.Get<CanvasSizeFilter>();
            filter.Width = this._mainImage.Width;
            filter.Height = this._mainImage.Height;
            FilterClicked(filter, (UIElement)sender);
         }

        /// <summary>
        /// The filter is given the current image size before its dialog opens. Sketch and Blood
        /// Skin do the same.
        /// </summary>
        private void btnPastel_Click(object sender, RoutedEventArgs e)
        {
            PastelSketchFilter filter = FilterStore.Get<PastelSketchFilter>();
            filter.Init(_mainImage.Width, _mainImage.Height);
            FilterClicked(filter, (UIElement)sender);
        }

        private void btnSketch_Click(object sender, RoutedEventArgs e)
        {
            PencilSketchFilter filter = FilterStore.Get<PencilSketchFilter>();
            filter.Init(_mainImage.Width, _mainImage.Height);
            FilterClicked(filter, (UIElement)sender);
        }

        private void btnOldPhoto_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<OldPhotoFilter>(), (UIElement)sender);
        }

        private void btnWatercolor_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<MedianFilter>(), (UIElement)sender);
        }

        private void btnBloodSkin_Click(object sender, RoutedEventArgs e)
        {
            SkinBloodFilter filter = FilterStore.Get<SkinBloodFilter>();
            filter.Init(_mainImage.Width, _mainImage.Height);
            FilterClicked(filter, (UIElement)sender);
        }
        private void btnGloom_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<DarkDreamFilter>(), (UIElement)sender);
        }

        private void btnBandedSwirl_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<BandedSwirlFilter>(), (UIElement)sender);
        }

        private void btnMagnify_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<MagnifyFilter>(), (UIElement)sender);
        }

        private void btnTint_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<ManagedTintFilter>(), (UIElement)sender);
        }

        private void btnPinch_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<PinchFilter>(), (UIElement)sender);
        }

        private void btnRipple_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<RippleFilter>(), (UIElement)sender);
        }

        private void btnSharpen_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<SharpenFilter>(), (UIElement)sender);
        }

        private void btnSmoothMagnify_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<SmoothMagnifyFilter>(), (UIElement)sender);
        }

        private void btnSwirl_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<SwirlFilter>(), (UIElement)sender);
        }

        private void btnBands_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<BandsFilter>(), (UIElement)sender);
        }

        private void btnWaveWarper_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<WaveWarperFilter>(), (UIElement)sender);
        }

        private void btnLiquidMetal_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<LiquidMetalFilter>(), (UIElement)sender);
        }

        /// <summary>
        /// BurstFilter is told the image size through its own setter before opening.
        /// </summary>
        private void btnFurry_Click(object sender, RoutedEventArgs e)
        {
            BurstFilter filter = FilterStore.Get<BurstFilter>();
            filter.SetImageSize(_mainImage.Width, _mainImage.Height);
            FilterClicked(filter, (UIElement)sender);
        }

        private void btnNebula_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<NebulaCreation>(), (UIElement)sender);
        }
        
        private void btnStars_Click(object sender, RoutedEventArgs e)
        {
            FilterClicked(FilterStore.Get<StarCreation>(), (UIElement)sender);
        }
        #endregion
    }
}
