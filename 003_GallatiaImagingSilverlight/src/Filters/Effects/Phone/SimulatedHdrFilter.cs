/*
 * Runs a contrast-enhancement routine from the utilities over a copy of the image and turns the
 * two user settings into its integer parameters. The routine object is created on the first Apply
 * and kept in a field for later calls until ClearCache drops it. ApplyOnConstant returns a plain
 * copy of the input without filtering it.
 */
using System;
using Gallatia.Imaging.FilterProperties;

namespace Gallatia.Imaging.Silverlight.Filters.Effects.Phone
{
    public class SimulatedHdrFilter : SilverlightFilter
    {
        private Utilities.Clahe clahe;

        public SimulatedHdrFilter()
            : base(null)
        {
            TitlePaintEffect = "paint effect";
            TitleEraseEffect = "paint orig";
            TitleResetToEffect = "effect";
            TitleResetToOriginal = "original";

            SetPropertyStorageAndInitValues(this);
        }

        public override bool MustReportProgress
        {
            get
            {
                return true;
            }
        }

        public override string Name
        {
            get { return "Simulated HDR"; }
        }

        public override string Info
        {
            get { return "Brings out amazing, unseen details in the photo. Also makes image noise more obvious. Combine with Beauty Reveal to remove excessive noise, if needed"; }
        }



        [DoublePropertyAttribute(
            Name = "Quality",
            DisplayOrder = 0,
            Min = 3,
            Max = 100,
            DefaultValue = 100,
            Info = "",
            DisplayFormat="0")]
        public double Quality
        {
            get;
            set;
        }


        [DoublePropertyAttribute(
            Name = "HDR Details",
            DisplayOrder = 1,
            Min = 2,
            Max = 240,
            DefaultValue = 178,
            Info = "",
            DisplayFormat = "0")]
        public double BinSize
        {
            get;
            set;
        }



        public override void ClearCache()
        {
            base.ClearCache();
            // Runs after the base cleanup, so the next Apply builds a fresh routine object.
            clahe = null;
        }

        public override BitmapBase Apply(BitmapBase bitmap, BitmapBase result, ProgressHandler progressCallback)
        {
            Array.Copy(bitmap.Pixels, result.Pixels, bitmap.Pixels.Length);

            if (clahe == null)
            {
                clahe = new Utilities.Clahe();

            }
             
            // Both settings are reversed before use: BinSize 2..240 becomes 239..1 and Quality
            // 3..100 becomes 100..3, so the defaults of 178 and 100 pass 63 and 3. The routine
            // works in place on the result, which is why the input was copied there first.
            clahe.Filter(result.Pixels, result.Width, result.Height, 241-(int)BinSize, 103-(int)Quality, progressCallback);
            if (progressCallback != null)
            {
                progressCallback(UserInterface, 100f, null);
            }
            return result;
        
        }


        public override BitmapBase ApplyOnConstant(BitmapBase bitmap, BitmapBase result, uint color, ProgressHandler progressCallback)
        {
            Array.Copy(bitmap.Pixels, result.Pixels, bitmap.Pixels.Length);
            return result;
        }

        public override bool ChangesImageDimensions
        {
            get { return false; }
        }
    }
}
