/*
 * Holds the state of one preview item as a WPF-bindable view model: its size, position, image,
 * name and a set of flags for cutting lines, warnings, trimmers, a bottom cutter and crop marks.
 * Each public setter except the one for ID stores the value in its backing field and then raises
 * PropertyChanged through OnPropertyChanged, so that bound views refresh. Items form a tree
 * through Children, a collection created in the constructor that can only be replaced from inside
 * the class. No setter checks a value or relates it to another property, so every flag and number
 * stands on its own.
 */
using HostPreviewApp.VM.Interfaces;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace HostPreviewApp.VM
{
    /// <summary>
    /// Children are typed by the interface, so the tree can mix this class with other
    /// IPreviewItemVM implementations.
    /// </summary>
    public class PreviewItemVM : IPreviewItemVM, INotifyPropertyChanged
    {
        /// <summary>
        /// This collection is created once in the constructor. Callers add and remove items in it
        /// rather than replace it, and such edits are reported by the collection's own
        /// CollectionChanged event, not by this object's PropertyChanged.
        /// </summary>
        private ObservableCollection<IPreviewItemVM> m_children;
        private bool m_absoluteCoordinates;
        private double m_width;
        private double m_height;
        private double m_x;
        private double m_y;
        private BitmapSource m_imageSource;
        private bool m_showLeftCuttingLine;
        private bool m_leftCuttingLineIsWarning;
        private bool m_showRightCuttingLine;
        private bool m_rightCuttingLineIsWarning;
        private bool m_showTopCuttingLine;
        private bool m_topCuttingLineIsWarning;
        private bool m_showBottomCuttingLine;
        private bool m_bottomCuttingLineIsWarning;
        private double m_vTrimmerMargin;
        private bool m_isBorderless;
        private bool m_showLeftVTrimmer;
        private bool m_showRightVTrimmer;
        private bool m_showBottomHorizontalCutter;
        private bool m_showCropMarks;
        private string m_name;

        /// <summary>
        /// As an auto-property, ID raises no PropertyChanged, so a binding to ID does not see
        /// changes made after it first reads the value.
        /// </summary>
        public int ID { get; set; }

        public ObservableCollection<IPreviewItemVM> Children
        {
            get
            {
                return m_children;
            }
            private set
            {
                m_children = value;
                // No argument is passed, so propertyName is null. WPF treats a null name as a
                // change to every property of the object.
                OnPropertyChanged();
            }
        }

        public bool AbsoluteCoordinates
		{
            get
            {
                return m_absoluteCoordinates;
            }
            set
            {
                // The old and new values are not compared, so each assignment raises the event,
                // even when the value is unchanged.
                m_absoluteCoordinates = value;
                // The name is a string literal and must match the property name exactly. If the
                // property is renamed and the string is not, bindings stop getting updates. Every
                // setter below follows the same pattern.
                OnPropertyChanged("AbsoluteCoordinates");
            }
        }

        /// <summary>
        /// Width and Height accept any double, including zero, negative values and NaN, without a
        /// check.
        /// </summary>
        public double Width
        {
            get
            {
                return m_width;
            }
            set
            {
                m_width = value;
                OnPropertyChanged("Width");
            }
        }

        public double Height
        {
            get
            {
                return m_height;
            }
            set
            {
                m_height = value;
                OnPropertyChanged("Height");
            }
        }

        public double X
        {
            get
            {
                return m_x;
            }
            set
            {
                m_x = value;
                OnPropertyChanged("X");
            }
        }

        public double Y
        {
            get
            {
                return m_y;
            }
            set
            {
                m_y = value;
                OnPropertyChanged("Y");
            }
        }

        /// <summary>
        /// A null image is stored and announced like any other value.
        /// </summary>
        public BitmapSource ImageSource
        {
            get
            {
                return m_imageSource;
            }
            set
            {
                m_imageSource = value;
                OnPropertyChanged("ImageSource");
            }
        }

        /// <summary>
        /// Each Show flag and its matching IsWarning flag are set separately. A warning flag set
        /// while its line is hidden is still stored and announced.
        /// </summary>
        public bool ShowLeftCuttingLine
        {
            get
            {
                return m_showLeftCuttingLine;
            }
            set
            {
                m_showLeftCuttingLine = value;
                OnPropertyChanged("ShowLeftCuttingLine");
            }
        }

        public bool LeftCuttingLineIsWarning
        {
            get
            {
                return m_leftCuttingLineIsWarning;
            }
            set
            {
                m_leftCuttingLineIsWarning = value;
                OnPropertyChanged("LeftCuttingLineIsWarning");
            }
        }

        public bool ShowRightCuttingLine
        {
            get
            {
                return m_showRightCuttingLine;
            }
            set
            {
                m_showRightCuttingLine = value;
                OnPropertyChanged("ShowRightCuttingLine");
            }
        }

        public bool RightCuttingLineIsWarning
        {
            get
            {
                return m_rightCuttingLineIsWarning;
            }
            set
            {
                m_rightCuttingLineIsWarning = value;
                OnPropertyChanged("RightCuttingLineIsWarning");
            }
        }

        public bool ShowTopCuttingLine
        {
            get
            {
                return m_showTopCuttingLine;
            }
            set
            {
                m_showTopCuttingLine = value;
                OnPropertyChanged("ShowTopCuttingLine");
            }
        }

        public bool TopCuttingLineIsWarning
        {
            get
            {
                return m_topCuttingLineIsWarning;
            }
            set
            {
                m_topCuttingLineIsWarning = value;
                OnPropertyChanged("TopCuttingLineIsWarning");
            }
        }

        public bool ShowBottomCuttingLine
        {
            get
            {
                return m_showBottomCuttingLine;
            }
            set
            {
                m_showBottomCuttingLine = value;
                OnPropertyChanged("ShowBottomCuttingLine");
            }
        }

        public bool BottomCuttingLineIsWarning
        {
            get
            {
                return m_bottomCuttingLineIsWarning;
            }
            set
            {
                m_bottomCuttingLineIsWarning = value;
                OnPropertyChanged("BottomCuttingLineIsWarning");
            }
        }

        /// <summary>
        /// The margin has no range check, so any double is stored as given.
        /// </summary>
        public double VTrimmerMargin
        {
            get
            {
                return m_vTrimmerMargin;
            }
            set
            {
                m_vTrimmerMargin = value;
                OnPropertyChanged("VTrimmerMargin");
            }
        }

        public bool IsBorderless
        {
            get
            {
                return m_isBorderless;
            }
            set
            {
                m_isBorderless = value;
                OnPropertyChanged("IsBorderless");
            }
        }

        public bool ShowLeftVTrimmer
        {
            get
            {
                return m_showLeftVTrimmer;
            }
            set
            {
                m_showLeftVTrimmer = value;
                OnPropertyChanged("ShowLeftVTrimmer");
            }
        }

        public bool ShowRightVTrimmer
        {
            get
            {
                return m_showRightVTrimmer;
            }
            set
            {
                m_showRightVTrimmer = value;
                OnPropertyChanged("ShowRightVTrimmer");
            }
        }

        public bool ShowBottomHorizontalCutter
        {
            get
            {
                return m_showBottomHorizontalCutter;
            }
            set
            {
                m_showBottomHorizontalCutter = value;
                OnPropertyChanged("ShowBottomHorizontalCutter");
            }
        }

        public bool ShowCropMarks
        {
            get
            {
                return m_showCropMarks;
            }
            set
            {
                m_showCropMarks = value;
                OnPropertyChanged("ShowCropMarks");
            }
        }

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// The constructor writes the field directly, so no event is raised here, and Children is
        /// never null unless the private setter is later given null.
        /// </summary>
        public PreviewItemVM()
        {
            m_children = new ObservableCollection<IPreviewItemVM>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Because the method is protected and virtual, a subclass can override it to react to
        /// every property change.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            // The handler is copied to a local first. If the last subscriber detaches on another
            // thread between the null check and the call, the local copy still holds a non-null
            // delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
