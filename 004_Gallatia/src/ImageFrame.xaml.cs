/*
 * Shows an image at a chosen or window-fitted zoom and overlays a movable selection adorner that
 * acts as either a crop rectangle or a point marker. SetImage subscribes to the image's change
 * events and binds its preview and commit bitmaps. Size and zoom changes flow through
 * UpdateImageLayout, which computes the effective zoom and resizes the stacked image elements. It
 * then rescales the adorner, cursor plane, frosting and selection clip. Mouse input on the root
 * goes to the current tool, and adorner coordinates are zoomed display pixels that are converted
 * to image pixels by dividing by the actual zoom.
 */
namespace Gallatia
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Ink;
    using System.Windows.Media.Imaging;
    using Gallatia.Tools;
    using ImageTools;
    using Adorners;
    using Adorners.Frames;

    public partial class ImageFrame : UserControl
    {
        /// <summary>
        /// A Zoom of zero means the zoom is recomputed from the control's size instead of being
        /// used directly.
        /// </summary>
        public const double ZOOM_FIT_TO_WINDOW = 0.0;

        public delegate void PointFramePositionChangedHandler(double newXNormalized, double newYNormalized);
        public delegate void ToolChangedHandler(Tool oldTool, Tool newTool);

        private ToolChangedHandler _toolChanged;
        public event ToolChangedHandler ToolChanged
        {
            add { _toolChanged += value; }
            remove { _toolChanged -= value; }
        }

        private PointFramePositionChangedHandler _pointFramePosChanged;
        public event PointFramePositionChangedHandler PointFramePositionChanged
        {
            add { _pointFramePosChanged += value; }
            remove { _pointFramePosChanged -= value; }
        }

        /// <summary>
        /// Requested zoom; ActualZoom holds the factor really applied, which differs from this only
        /// in fit-to-window mode.
        /// </summary>
        private double _zoom = 1.0;
        public double Zoom
        {
            get
            {
                return _zoom;
            }
            set
            {
                // Skipping equal values avoids a relayout, and with it a rescale of the adorner,
                // when nothing changed.
                if (_zoom == value)
                    return;
                _zoom = value;
                UpdateImageLayout();
            }
        }

        private double _actualZoom = 1.0;
        public double ActualZoom
        {
            get
            {
                return _actualZoom;
            }
        }

        private Tool _currentTool;
        private ImageData _currentImage;
        /// <summary>
        /// Last laid-out image size; -1 makes the first image always count as resized, so it
        /// triggers a layout.
        /// </summary>
        private int _oldWidth = -1;
        private int _oldHeight = -1;
        private Rect _adornerAtZoom1 = new Rect(0, 0, 0, 0);
        public readonly CropFrame CropFrame = new CropFrame();
        public readonly PointFrame PointFrame = new PointFrame();
        /// <summary>
        /// Set when a new image or a new image size arrives and cleared once an adorner is shown;
        /// the crop frame reuses its old rectangle only while this is false.
        /// </summary>
        private bool _imageChangedSinceLastAdornerShown = true;
        static private Point _zeroPoint = new Point(0, 0);
        private bool _showOpacityMaskSelection;
        private bool _frostingActive = false;
        private IAdornerFrame _lastFrameShown;

        public string ControlledFilterPropertyName = string.Empty;
        /// <summary>
        /// Tells the next LayoutUpdated pass that the image element may have moved, so the cursor
        /// offset is recomputed once.
        /// </summary>
        private bool _zoomChangedSinceLastLayoutUpdate = false;

        public ImageFrame()
        {
            InitializeComponent();

            // The cursor plane and the adorner share one cursor surface, and the adorner reports
            // moves back through Updated.
            ctlCursorPlane.SetSystemCursorElement(frameRoot);
            selectionAdorner.SetCursor(ctlCursorPlane);
            selectionAdorner.Updated += selectionAdorner_Updated;

            SizeChanged += new SizeChangedEventHandler(ImageFrame_SizeChanged);
        }

        private void selectionAdorner_Updated()
        {
            // For the point marker, reports its center as a fraction of the displayed image size:
            // X 90 and width 20 on a 200-wide image give (90 + 10) / 200 = 0.5. Any other frame
            // instead moves the frosting hole.
            if (selectionAdorner.GetAdornerFrame() == PointFrame)
            {
                double normalizedX = (selectionAdorner.X + selectionAdorner.Width*0.5)/imgMain.Width;
                double normalizedY = (selectionAdorner.Y + selectionAdorner.Height*0.5)/imgMain.Height;
                if (_pointFramePosChanged != null)
                    _pointFramePosChanged(normalizedX, normalizedY);
            }
            else
            {
                UpdateFrosting();
            }
        }

        public Tool CurrentTool
        {
            get
            {
                return _currentTool;
            }
            set
            {
                if (_currentTool == value)
                    return;
                var oldTool = _currentTool;
                _currentTool = value;
                // The new tool gets the current image and the cursor plane before listeners hear
                // of the change, and the zoom is pushed after Selected has run.
                _currentTool.SetImage(_currentImage);
                _currentTool.Selected(ctlCursorPlane);
                ctlCursorPlane.Zoom = _actualZoom;
                if (_toolChanged != null)
                    _toolChanged(oldTool, _currentTool);
            }
        }

        public bool ShowOpacityMaskSelection
        {
            get
            {
                return this._showOpacityMaskSelection;
            }
            set
            {
                if (this._showOpacityMaskSelection == value)
                    return;
                this._showOpacityMaskSelection = value;
                // The flag is stored even for other selection types, so UpdateSelectionMask
                // applies it once an opacity-mask selection appears.
                if (this._currentImage.Selection.Type != SelectionType.OpacityMask)
                    return;
                if (this._showOpacityMaskSelection)
                {
                    this.imgSelection.Source = this._currentImage.Selection.OpacityMask;
                    this.imgSelection.Visibility = Visibility.Visible;
                }
                else
                {
                    this.imgSelection.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void ImageFrame_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only fit-to-window mode depends on the control's size, so resizes at a fixed zoom
            // are ignored.
            if (_zoom == ZOOM_FIT_TO_WINDOW)
                UpdateImageLayout();
        }

        private void UpdateImageLayout()
        {
            if (_currentImage == null)
                return;
            // Kept so the adorner can be rescaled by the ratio of the new zoom to the old one.
            double oldZoom = _actualZoom;
            double width = _currentImage.Width;
            double height = _currentImage.Height;
            if (_zoom == ZOOM_FIT_TO_WINDOW)
            {
                // Fits both sides inside the control less a 40-pixel margin and takes the smaller
                // ratio. A 2000x1000 image in a 1040x640 control gives 1000/2000 = 0.5 and
                // 600/1000 = 0.6, so 0.5. Images that already fit stay at 1.0 rather than being
                // enlarged.
                double fitZoomToWidth = (this.ActualWidth - 40)/width;
                double fitZoomToHeight = (this.ActualHeight - 40)/height;
                double fitZoom = fitZoomToWidth;
                if (fitZoom > fitZoomToHeight)
                    fitZoom = fitZoomToHeight;
                if (fitZoom > 1.0)
                    fitZoom = 1.0;
                _actualZoom = fitZoom;
                // A control no bigger than the margin yields a zero or negative ratio, which falls
                // back to 0.1.
                if (_actualZoom <= 0.0)
                    _actualZoom = 0.1;
            }
            else
            {
                _actualZoom = _zoom;
            }
            // The main, preview and selection images are stacked and share one size so that masks
            // and clips line up.
            this.imgMain.Width = (width*_actualZoom);
            this.imgMain.Height = (height*_actualZoom);
            this.imgPreview.Width = this.imgMain.Width;
            this.imgPreview.Height = this.imgMain.Height;
            this.imgSelection.Width = this.imgMain.Width;
            this.imgSelection.Height = this.imgMain.Height;
            // The adorner is rescaled before ZoomChanged passes the new zoom to it and to the
            // other overlays.
            UpdateAdornerOnZoomChangeIfNeeded(_actualZoom, oldZoom);
            ZoomChanged();
        }

        private void ZoomChanged()
        {
            _zoomChangedSinceLastLayoutUpdate = true;
            selectionAdorner.SetZoom(_actualZoom);
            ctlCursorPlane.Zoom = _actualZoom;
            UpdateFrosting();
            UpdateSelectionMask();
        }

        public void UpdateFrosting()
        {
            if (!_frostingActive)
            {
                return;
            }
            // Frosting covers the image except the adorner rectangle: GeometryGroup's default
            // even-odd fill rule turns the inner rectangle, drawn inside the image-sized one, into
            // a hole.
            double width = _currentImage.Width*_actualZoom;
            double height = _currentImage.Height*_actualZoom;
            var geom = new GeometryGroup();

            geom.Children.Add(new RectangleGeometry()
            {
                Rect = new Rect(selectionAdorner.X, selectionAdorner.Y, selectionAdorner.Width, selectionAdorner.Height)
            });

            geom.Children.Add(new RectangleGeometry()
            {
                Rect = new Rect(0, 0, width, height)
            });

            rectFrosting.Clip = geom;
        }

        public void EnableFrosting()
        {
            _frostingActive = true;
            rectFrosting.Visibility = Visibility.Visible;
            UpdateFrosting();
        }

        public void DisableFrosting()
        {
            _frostingActive = false;
            rectFrosting.Visibility = Visibility.Collapsed;
        }

        public void SetImage(ImageData image)
        {
            // Unhooking the old image first stops its events from updating this control after the
            // switch; a null image leaves the last bitmaps on screen.
            if (_currentImage == image)
                return;
            if (_currentImage != null)
            {
                _currentImage.ImageChanged -= _currentImage_ImageChanged;
                _currentImage.Selection.Changed -= Selection_Changed;
            }
            _currentImage = image;
            if (_currentImage == null)
                return;
            if (_currentTool != null)
                _currentTool.SetImage(_currentImage);
            _currentImage.ImageChanged += _currentImage_ImageChanged;
            _currentImage.Selection.Changed += Selection_Changed;
            // Hands the image the elements that display its preview and its committed result.
            _currentImage.PreviewElement = panelPreview;
            _currentImage.CommitElement = imgMain;
            imgPreview.Source = _currentImage.PreviewSurface.Bitmap;
            imgMain.Source = _currentImage.CommitSurface.Bitmap;
            // This relayouts only if the size differs from the last image, so the explicit
            // UpdateSelectionMask covers same-size images. The flags force a cursor-offset refresh
            // and a fresh crop rectangle.
            UpdateBackgroundLayoutAndSelectionMaskIfNeeded();
            UpdateSelectionMask();
            _zoomChangedSinceLastLayoutUpdate = true;
            _imageChangedSinceLastAdornerShown = true;
        }

        private void Selection_Changed()
        {
            UpdateSelectionMask();
        }

        /// <summary>
        /// The surfaces' bitmaps are rebound on every change, while layout is redone only when the
        /// size changed.
        /// </summary>
        private void _currentImage_ImageChanged(WriteableBitmap newImage)
        {
            this.imgPreview.Source = this._currentImage.PreviewSurface.Bitmap;
            this.imgMain.Source = this._currentImage.CommitSurface.Bitmap;
            this.UpdateBackgroundLayoutAndSelectionMaskIfNeeded();
        }

        private void UpdateBackgroundLayoutAndSelectionMaskIfNeeded()
        {
            int width = _currentImage.Width;
            int height = _currentImage.Height;
            if (_oldWidth == width && _oldHeight == height)
                return;
            _imageChangedSinceLastAdornerShown = true;
            _oldWidth = width;
            _oldHeight = height;
            UpdateImageLayout();
            UpdateSelectionMask();
        }

        public void UpdateSelectionMask()
        {
            // With no selection, masks are removed and both the preview panel and the main image
            // are clipped to the image's displayed extent.
            Selection selection = _currentImage.Selection;
            switch (selection.Type)
            {
                case SelectionType.None:
                    {
                        this.panelPreview.OpacityMask = null;
                        this.imgMain.OpacityMask = null;
                        this.imgSelection.Source = null;
                        this.imgSelection.Visibility = Visibility.Collapsed;
                        double width = this._currentImage.Width * _actualZoom;
                        double height = this._currentImage.Height * _actualZoom;
                        RectangleGeometry previewClip = new RectangleGeometry();
                        previewClip.Rect = new Rect(0.0, 0.0, width, height);
                        this.panelPreview.Clip = previewClip;
                        this.imgMain.Clip = null;
                        GeometryGroup group = new GeometryGroup { FillRule = FillRule.Nonzero }; // Always clip with the same extent as the image. Some layers bigger than the image are placed inclusively somewhere outside the visible area of the image, and not taken out by the application of the selection, thus clipping seems to be the best solution when yet no explicit selection has been made.
                        group.Children.Add(new RectangleGeometry()
                        {
                            Rect = new Rect(0.0, 0.0, width, height)
                        });
                        group.Children.Add(new RectangleGeometry()
                        {
                            Rect = new Rect(0.0, 0.0, width, height)
                        });
                        this.imgMain.Clip = group;
                        return;
                    }
                case SelectionType.OpacityMask:
                    {
                        // An opacity-mask selection masks only the preview panel, and clips are
                        // dropped so that the mask alone decides what shows.
                        this.imgMain.Clip = null;
                        this.panelPreview.Clip = null;
                        this.panelPreview.OpacityMask = selection.OpacityMaskBrush;

                        if (this._showOpacityMaskSelection)
                        {
                            this.imgSelection.Source = selection.OpacityMask;
                            this.imgSelection.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.imgSelection.Visibility = Visibility.Collapsed;
                        }
                        return;
                    }
                case SelectionType.Geometry:
                    {
                        return;
                    }
                default:
                    {
                        throw new ArgumentException("Unknown selection type: " + selection.Type.ToString());
                    }
            }
        }

        public Rect GetSelectionAdornerRect()
        {
            // Converts the adorner from zoomed display pixels to image pixels: X 40 at zoom 0.5 is
            // image column 80.
            return new Rect(selectionAdorner.X/_actualZoom, selectionAdorner.Y/_actualZoom, selectionAdorner.Width/_actualZoom, selectionAdorner.Height/_actualZoom);
        }

        private void UpdateAdornerOnZoomChangeIfNeeded(double newZoom, double oldZoom)
        {
            if (selectionAdorner.Visibility != Visibility.Visible)
                return;
            // Position scales by newZoom/oldZoom: X 50 at zoom 0.5 becomes 100 at zoom 1.0.
            double x = selectionAdorner.X*newZoom/oldZoom;
            double y = selectionAdorner.Y*newZoom/oldZoom;
            selectionAdorner.X = x;
            selectionAdorner.Y = y;
            if (selectionAdorner.GetAdornerFrame() is PointFrame)
            {
                // The point marker keeps its size, and its bounds extend half its size past each
                // edge so its center can reach every image border.
                selectionAdorner.SetBounds(-selectionAdorner.Width * 0.5, -selectionAdorner.Height * 0.5, imgMain.Width + selectionAdorner.Width, imgMain.Height + selectionAdorner.Height);
            }
            else
            {
                // A crop frame stays inside the image and scales its size with the zoom.
                selectionAdorner.SetBounds(0.0, 0.0, imgMain.Width, imgMain.Height);
                double width = selectionAdorner.Width*newZoom/oldZoom;
                double height = selectionAdorner.Height*newZoom/oldZoom;
                selectionAdorner.Width = width;
                selectionAdorner.Height = height;
            }
        }

        public void SetAdornerCenterNormalized(double x, double y)
        {
            // Inverse of the center reported in selectionAdorner_Updated: places the marker so
            // that its center sits at the given fraction of the displayed image.
            selectionAdorner.X = x*imgMain.Width - selectionAdorner.Width*0.5;
            selectionAdorner.Y = y*imgMain.Height - selectionAdorner.Height*0.5;
        }

        public void ShowAdornerPointFrame(string controlledFilterPropertyName)
        {
            this.ControlledFilterPropertyName = controlledFilterPropertyName;

            selectionAdorner.Width = PointFrame.Width;
            selectionAdorner.Height = PointFrame.Height;
            selectionAdorner.SetBounds(-selectionAdorner.Width*0.5, -selectionAdorner.Height*0.5, imgMain.Width + selectionAdorner.Width, imgMain.Height + selectionAdorner.Height);
            selectionAdorner.SetAdornerFrame(PointFrame);
            selectionAdorner.SetZoom(_actualZoom);
            // The marker keeps PointFrame's size and cannot be resized, so only its position
            // changes.
            selectionAdorner.CanResize = false;
            selectionAdorner.Visibility = Visibility.Visible;
            _lastFrameShown = PointFrame;
            _imageChangedSinceLastAdornerShown = false;
        }

        public void ShowAdornerCropFrame(bool preserveCoordinatesIfPossible)
        {
            selectionAdorner.SetAdornerFrame(CropFrame);
            selectionAdorner.SetZoom(_actualZoom);
            selectionAdorner.CanResize = true;
            // The previous rectangle is kept only when requested, when the last frame shown was
            // the crop frame, and when no new image or size has arrived since.
            if (preserveCoordinatesIfPossible && !_imageChangedSinceLastAdornerShown && (_lastFrameShown ==  CropFrame))
            {
                selectionAdorner.Visibility = Visibility.Visible;
                return;
            }
            double width = imgMain.Width;
            double height = imgMain.Height;
            selectionAdorner.SetBounds(0.0, 0.0, width, height);
            // The default crop insets each side by a tenth: a 500x300 display gives X 50, Y 30,
            // width 400 and height 240.
            selectionAdorner.X = width / 10.0;
            selectionAdorner.Y = height / 10.0;
            selectionAdorner.Width = width - width * 2.0 / 10.0;
            selectionAdorner.Height = height - height * 2.0 / 10.0;
            selectionAdorner.Visibility = Visibility.Visible;
            _lastFrameShown = CropFrame;
            _imageChangedSinceLastAdornerShown = false;
        }

        public void HideAdorner()
        {
            // Clears the property name set by ShowAdornerPointFrame along with hiding the adorner.
            this.ControlledFilterPropertyName = string.Empty;
            this.selectionAdorner.Visibility = Visibility.Collapsed;
        }

        private void frameRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_currentTool == null)
                return;
            // Tools receive each position twice, once relative to the frame root and once relative
            // to the image root.
            _currentTool.MouseEnter(e.GetPosition(frameRoot), e.GetPosition(imageRoot));
        }

        private void frameRoot_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_currentTool == null)
                return;
            _currentTool.MouseLeave(e.GetPosition(frameRoot), e.GetPosition(imageRoot));
        }

        private void frameRoot_MouseMove(object sender, MouseEventArgs e)
        {
            if (_currentTool == null)
                return;
            _currentTool.MouseMove(e.GetPosition(frameRoot), e.GetPosition(imageRoot));
        }

        private void frameRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing on press keeps move and release events coming while the button is held
            // outside the frame; capture is taken even when there is no tool.
            frameRoot.CaptureMouse();
            if (_currentTool == null)
                return;
            _currentTool.MouseLeftButtonDown(e.GetPosition(frameRoot), e.GetPosition(imageRoot));
        }

        private void frameRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            frameRoot.ReleaseMouseCapture();
            if (_currentTool == null)
                return;
            _currentTool.MouseLeftButtonUp(e.GetPosition(frameRoot), e.GetPosition(imageRoot));
        }

        private void imageRoot_LayoutUpdated(object sender, EventArgs e)
        {
            // Runs on every layout pass, so the flag limits the work to the first pass after a
            // zoom or image change.
            if (!_zoomChangedSinceLastLayoutUpdate)
                return;
            _zoomChangedSinceLastLayoutUpdate = false;
            // The image's top-left corner in frame coordinates is the offset the adorner uses to
            // map cursor positions.
            var transform = imgMain.TransformToVisual(frameRoot);
            selectionAdorner.SetCursorPosOffset(transform.Transform(_zeroPoint));
        }
    }
}
