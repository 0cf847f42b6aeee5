using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using System.Windows.Media;

using SCD = System.Collections.Generic;
using System.Windows;

namespace HostPreviewApp.VM.Interfaces {
    public interface IPreviewItemVM {
        /// <summary>
        /// Width, Height, X and Y are in the same units as VTrimmerMargin.
        /// </summary>
        int ID { get; }
        /// <summary>
        /// Children are themselves preview items, so the items form a tree.
        /// </summary>
        ObservableCollection<IPreviewItemVM> Children { get; }

        double Width { get; set; }
        double Height { get; set; }
        double X { get; set; }
        double Y { get; set; }

        /// <summary>
        /// A Left Trimmer should be shown if this item is cut on the left.
        /// </summary>
        bool ShowLeftCuttingLine { get; set; }
        /// <summary>
        /// Each IsWarning flag goes with its own Show flag on the same edge.
        /// </summary>
        bool LeftCuttingLineIsWarning { get; set; }
        bool ShowRightCuttingLine { get; set; }
        bool RightCuttingLineIsWarning { get; set; }
        bool ShowTopCuttingLine { get; set; }
        bool TopCuttingLineIsWarning { get; set; }
        bool ShowBottomCuttingLine { get; set; }
        bool BottomCuttingLineIsWarning { get; set; }

        /// <summary>
        /// If the item is borderless then the cutting lines extend by this value
        /// </summary>
        double VTrimmerMargin { get; set; }

        /// <summary>
        /// Defines if this item is part of a Borderless cut. 
        /// Borderless Cut are different from Standard cut in that the latter displays trimmers at the outside cut edge and the Borderless do not.
        /// </summary>
        bool IsBorderless { get; set; }

        /// <summary>
        /// True -> shows horizontal Trimmer facing left on the left of the preview Item
        /// </summary>
        bool ShowLeftVTrimmer { get; set; }

        /// <summary>
        /// Right counterpart of ShowLeftVTrimmer.
        /// </summary>
        bool ShowRightVTrimmer { get; set; }

        bool ShowBottomHorizontalCutter { get; set; }

        bool ShowCropMarks { get; set; }

        BitmapSource ImageSource { get; set; }
    }

}
