/*
 * Keeps the current selection as nothing, a geometry clip or a bitmap opacity mask, and raises
 * Changed when it is cleared, inverted or switched to mask mode. In mask mode OpacityMaskBrush
 * shows OpacityMask, which is reused while the canvas size stays the same. Mask bounds are not
 * computed from pixels. They grow only from the rects that callers pass to
 * AddRectToOpacityMaskBounds.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Gallatia.Imaging;
using System.Windows.Media.Imaging;
using Gallatia.Utilities;
using Gallatia.Brushes;

namespace Gallatia
{
    public class Selection
    {
        public delegate void SelectionChangedHandler();
        public event SelectionChangedHandler Changed;

        public SelectionType Type;
        public Geometry Clip; // used if Type == SelectionType.Geometry
        public ImageBrush OpacityMaskBrush = new ImageBrush(); // used if Type == SelectionType.OpacityMask
        /// <summary>
        /// Null until a rect is added, and null again after a mask selection is cleared.
        /// </summary>
        private Rect? _opacityMaskBounds = null; // used if Type == SelectionType.OpacityMask
        public WriteableBitmap OpacityMask; // used if Type == SelectionType.OpacityMask
        private Rect _opacityMaskTotalRect; // Bounds of the OpacityMask

        public Rect? GetBoundingRect()
        {
            switch (this.Type)
            {
                case SelectionType.None:
                    return null;

                case SelectionType.Geometry:
                    return new Rect?(this.Clip.Bounds);

                case SelectionType.OpacityMask:
                    return _opacityMaskBounds;

                default:
                    throw new InvalidOperationException("Unknown selection type: " + this.Type.ToString());
            }
        }

        public bool IsEmpty
        {
            get
            {
                return this.Type == SelectionType.None;
            }
        }

        public void Clear()
        {
            // The mask is wiped to transparent so that a later switch back to mask mode at the
            // same size starts empty, since that path reuses the bitmap without refilling it.
            if (this.Type == SelectionType.OpacityMask)
            {
                GenericHelper.Fill(this.OpacityMask, BrushStore.SELECTION_COLOR_ZERO_ALPHA);
                _opacityMaskBounds = null;
            }

            this.Type = SelectionType.None;
            InvokeSelectionChanged();
        }

        public void AddRectToOpacityMaskBounds(Rect rect)
        {
            // The first rect is stored as given. Later ones are unioned in and the result is cut
            // to the mask's full area. So a 0,0,100,100 mask with bounds 10,10,20,20 plus rect
            // 90,90,30,30 ends at 10,10,90,90.
            if (_opacityMaskBounds == null)
            {
                _opacityMaskBounds = rect;
            }
            else
            {
                // Union the bound of the opacitymask
                Rect tmpBounds = _opacityMaskBounds.Value;
                tmpBounds.Union(rect);
                tmpBounds.Intersect(_opacityMaskTotalRect);
                _opacityMaskBounds = tmpBounds;
            }
        }

        public void InvertOpacityMask()
        {
            if (this.Type != SelectionType.OpacityMask)
            {
                return;
            }

            GenericHelper.InvertAlpha(this.OpacityMask);
            InvokeSelectionChanged();
        }

        public void SwitchToOpacityMaskSelection(int width, int height)
        {
            // A bitmap of the same size is kept along with its pixels and bounds. Any other size,
            // or no bitmap yet, allocates a fresh transparent mask with no bounds and rebinds the
            // brush to it.
            if ((this.OpacityMask != null) &&
                (this.OpacityMask.PixelWidth == width) &&
                (this.OpacityMask.PixelHeight == height))
            {
                if (this.Type != SelectionType.OpacityMask)
                {
                    this.Type = SelectionType.OpacityMask;
                    InvokeSelectionChanged();
                }
            }
            else
            {
                _opacityMaskTotalRect = new Rect(0, 0, width, height);
                _opacityMaskBounds = null;
                this.OpacityMask = new WriteableBitmap(width, height);
                GenericHelper.Fill(this.OpacityMask, BrushStore.SELECTION_COLOR_ZERO_ALPHA);
                this.OpacityMaskBrush.ImageSource = this.OpacityMask;
                this.Type = SelectionType.OpacityMask;
                InvokeSelectionChanged();
            }
        }

        private void InvokeSelectionChanged()
        {
            if (this.Changed != null)
            {
                this.Changed();
            }
        }
    }
}
