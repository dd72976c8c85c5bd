/*
 * Declares an empty GaborSketch class that has only a parameterless constructor and no behaviour.
 */
using System.Windows;

namespace Gallatia.Imaging.Silverlight.Utilities
{
    public class GaborSketch
    {
        #region Class Variables

        /// <summary>
        /// GaborSketch Class Constructor
        /// </summary>
        public GaborSketch()
        {

        }

        #endregion Class Variables
    }
}
