/*
 * Holds the state of a print preview window for data binding and builds the preview of one page at
 * a time on a simulated roll. Page navigation goes through PreviewChangeRequest. It works out a
 * rotation from the driver format and rotation settings, optionally recomputes the paper size from
 * the page bitmap, then calls LoadImageToPreview. That method loads, mirrors, rotates and recolors
 * the page file through LoadImage and places it on Roll. Roll.Children is shared state: index 0 is
 * the page item, and later entries are Margin and Clipping overlays that
 * CalculateClippingsAndMargins removes and adds again on every call. CurrentItem is a one-based
 * page number into Images, and after each change the buttons, cutting lines, cutters and page
 * label are refreshed in that order.
 */
using IXVEVO.PrintPreview.Services;
using IXVEVO.PrintPreview.Services.Log;
using HostPreviewApp.AppLibrary;
using HostPreviewApp.VM.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace HostPreviewApp.VM
{
    public class PreviewVM : INotifyPropertyChanged
    {
        #region Properties and member variables

        private double m_zoomPercentage;

        private Com.Hp.Ppsg.Lfp.HpWpf.Controls.PreviewTool m_tool;

        private bool m_hideRuler;

        /// <summary>
        /// Backing field for Roll; the constructor assigns it directly, so that first value raises
        /// no PropertyChanged.
        /// </summary>
        private IPreviewItemVM m_roll;

        private bool m_isPreviewPreviousButtonEnabled;

        private bool m_isPreviewNextButtonEnabled;

        /// <summary>
        /// Auto-properties such as this one raise no PropertyChanged, so a binding only sees the
        /// value present when it reads it; the properties with backing fields below notify on every
        /// set, even when the value is unchanged.
        /// </summary>
        public eOrientation OrientationType
        {
            get;
            set;
        }

        public FileFormat FormatFromDriver
        {
            get;
            set;
        }

        public eDriverType DriverType
        {
            get;
            set;
        }

        public int Resolution
        {
            get;
            set;
        }

        public Boolean RemoveBlankAreas
        {
            get;
            set;
        }

        public int TotalPages
        {
            get;
            set;
        }

        public Units Units
        {
            get;
            set;
        }

        public double PaperWidth
        {
            get;
            set;
        }

        public double PaperHeight
        {
            get;
            set;
        }

        /// <summary>
        /// Paths to one image file per page, indexed one-based through CurrentItem as
        /// Images[CurrentItem - 1]; it must be assigned before paging, since navigation and
        /// UpdatePageNumber read Images.Count.
        /// </summary>
        public List<string> Images
        {
            get;
            set;
        }

        public bool ShowCuttingLines
        {
            get;
            set;
        }

        public bool ShowVTrimmer
        {
            get;
            set;
        }

        /// <summary>
        /// One-based number of the page shown; the navigation code keeps it between 1 and
        /// Images.Count once it starts in that range.
        /// </summary>
        public int CurrentItem
        {
            get;
            set;
        }

        public bool ShowHorizontalCutter
        {
            get;
            set;
        }

        private string m_cutter;

        public string Cutter
        {
            get { return m_cutter; }
            set
            {
                m_cutter = value;
                OnPropertyChanged("Cutter");
            }
        }

        private string m_vTrimmer;

        public string VTrimmer
        {
            get { return m_vTrimmer; }
            set
            {
                m_vTrimmer = value;
                OnPropertyChanged("VTrimmer");
            }
        }

        private Boolean m_vTrimmerVisibility;
        public Boolean VTrimmerVisibility
        {
            get { return m_vTrimmerVisibility; }
            set
            {
                m_vTrimmerVisibility = value;
                OnPropertyChanged("VTrimmerVisibility");
            }
        }

        private string m_comboRollSizesLabel;

        public string ComboRollSizesLabel
        {
            get { return m_comboRollSizesLabel; }
            set
            {
                m_comboRollSizesLabel = value;
                OnPropertyChanged("ComboRollSizesLabel");
            }
        }

        private double m_printerMargin;

        public double PrinterMargin
        {
            get { return m_printerMargin; }
            set
            {
                m_printerMargin = value;
                OnPropertyChanged("PrinterMargin");
            }
        }

        public Boolean CollateBool
        {
            get;
            set;
        }

        private string m_collate;

        public string Collate
        {
            get { return m_collate; }
            set
            {
                m_collate = value;
                OnPropertyChanged("Collate");
            }
        }

        public Boolean FirstPageOnTopValue = false;

        private string m_firstPageOnTop;

        public string FirstPageOnTop
        {
            get { return m_firstPageOnTop; }
            set
            {
                m_firstPageOnTop = value;
                OnPropertyChanged("FirstPageOnTop");
            }
        }

        public eColorMode ColorModeType
        {
            get;
            set;
        }

        private string m_colorMode;

        public string ColorMode
        {
            get { return m_colorMode; }
            set
            {
                m_colorMode = value;
                OnPropertyChanged("ColorMode");
            }
        }

        private string m_alignmentOnRoll;

        public string AlignmentOnRoll
        {
            get { return m_alignmentOnRoll; }
            set
            {
                m_alignmentOnRoll = value;
                OnPropertyChanged("AlignmentOnRoll");
            }
        }

        private string m_colorManagement;

        public string ColorManagement
        {
            get { return m_colorManagement; }
            set
            {
                m_colorManagement = value;
                OnPropertyChanged("ColorManagement");
            }
        }

        private string m_pageSize;

        public string PageSize
        {
            get { return m_pageSize; }
            set
            {
                m_pageSize = value;
                OnPropertyChanged("PageSize");
            }
        }

        public Boolean ApplyMirror
        {
            get;
            set;
        }

        public Boolean ApplyVerticalMirror
        {
            get;
            set;
        }

        public Boolean RotateByAutorotate
        {
            get;
            set;
        }

        private string m_orientation;

        public string Orientation
        {
            get { return m_orientation; }
            set
            {
                m_orientation = value;
                OnPropertyChanged("Orientation");
            }
        }

        public eRotation Rotation
        {
            get;
            set;
        }

        private string m_scale;

        public string Scale
        {
            get { return m_scale; }
            set
            {
                m_scale = value;
                OnPropertyChanged("Scale");
            }
        }

        /// <summary>
        /// Derived from m_scale on every read and never notified, so a change to Scale does not
        /// refresh bindings to this property by itself.
        /// </summary>
        public double ScalePercentage
        {
            get
            {
                if (string.IsNullOrEmpty(m_scale))
                {
                    return 1.0;
                }

                try
                {
                    // Drops the last character, the percent sign in a value like "150%", and reads
                    // the rest as a whole number, so "150%" gives 1.5; "1.5%", "abc" or a lone "%"
                    // throw FormatException and fall back to 1.0.
                    return Convert.ToInt32(m_scale.Substring(0, (m_scale.Length - 1))) / 100.0;
                }
                catch (Exception)
                {
                    return 1.0;
                }
            }
        }

        private string m_pageCopies;

        public string PageCopies
        {
            get { return m_pageCopies; }
            set
            {
                m_pageCopies = value;
                OnPropertyChanged("PageCopies");
            }
        }

        private string m_printQuality;

        public string PrintQuality
        {
            get { return m_printQuality; }
            set
            {
                m_printQuality = value;
                OnPropertyChanged("PrintQuality");
            }
        }

        private string m_filename;

        public string Filename
        {
            get { return m_filename; }
            set
            {
                m_filename = value;
                OnPropertyChanged("Filename");
            }
        }

        private string m_pageNumber;

        public string PageNumber
        {
            get { return m_pageNumber; }
            set
            {
                m_pageNumber = value;
                OnPropertyChanged("PageNumber");
            }
        }

        private string m_marginsLayout;

        public string MarginsLayout
        {
            get { return m_marginsLayout; }
            set
            {
                m_marginsLayout = value;
                OnPropertyChanged("MarginsLayout");
            }
        }

        public eMarginsLayout MarginsLayoutType
        {
            get;
            set;
        }

        private string m_mediaType;

        public string MediaType
        {
            get { return m_mediaType; }
            set
            {
                m_mediaType = value;
                OnPropertyChanged("MediaType");
            }
        }

        private string m_mediaSource;

        public string MediaSource
        {
            get { return m_mediaSource; }
            set
            {
                m_mediaSource = value;
                OnPropertyChanged("MediaSource");
            }
        }

        private ObservableCollection<double> m_perceptualZoomSteps;

        public double ZoomPercentage
        {
            get
            {
                return m_zoomPercentage;
            }

            set
            {
                m_zoomPercentage = value;
                OnPropertyChanged("ZoomPercentage");
            }
        }

        /// <summary>
        /// Active mouse tool for the preview control; only the constructor and the tool command
        /// handlers set it.
        /// </summary>
        public Com.Hp.Ppsg.Lfp.HpWpf.Controls.PreviewTool Tool
        {
            get
            {
                return m_tool;
            }

            private set
            {
                m_tool = value;
                OnPropertyChanged("Tool");
            }
        }

        public bool HideRuler
        {
            get
            {
                return m_hideRuler;
            }
            set
            {
                m_hideRuler = value;
                OnPropertyChanged("HideRuler");
            }
        }

        /// <summary>
        /// Values parsed from the string parameter of PreviewChangeRequestCommand; None parses but
        /// moves nowhere, though it still refreshes the buttons and overlays.
        /// </summary>
        public enum PreviewChangeRequestedDirection
        {
            Previous,
            Next,
            None
        }

        private Boolean m_copiesDoneByPrinter;

        public IPreviewItemVM Roll
        {
            get
            {
                return m_roll;
            }
            set
            {
                m_roll = value;
                OnPropertyChanged("Roll");
            }
        }

        public ObservableCollection<double> PercentualZoomSteps
        {
            get
            {
                return m_perceptualZoomSteps;
            }

            set
            {
                m_perceptualZoomSteps = value;
                OnPropertyChanged("PercentualZoomSteps");
            }
        }

        public bool IsPreviewPreviousButtonEnabled
        {
            get
            {
                return m_isPreviewPreviousButtonEnabled;
            }

            set
            {
                m_isPreviewPreviousButtonEnabled = value;
                OnPropertyChanged("IsPreviewPreviousButtonEnabled");
            }
        }

        public bool IsPreviewNextButtonEnabled
        {
            get
            {
                return m_isPreviewNextButtonEnabled;
            }

            set
            {
                m_isPreviewNextButtonEnabled = value;
                OnPropertyChanged("IsPreviewNextButtonEnabled");
            }
        }

        public bool CopiesDoneByPrinter
        {
            get { return m_copiesDoneByPrinter; }
            set
            {
                m_copiesDoneByPrinter = value;
                OnPropertyChanged("CopiesDoneByPrinter");
            }
        }

        #endregion Properties and member variables

        #region Commands

        /// <summary>
        /// Each command is created on its first read and cached, so bindings always get the same
        /// instance; only this one uses its parameter.
        /// </summary>
        private RelayCommand m_previewChangeRequestCommand;
        public ICommand PreviewChangeRequestCommand
        {
            get
            {
                return m_previewChangeRequestCommand
                       ?? (m_previewChangeRequestCommand = new RelayCommand(
                                                               PreviewChangeRequest));
            }
        }

        private RelayCommand m_clearToolCommand;

        public ICommand ClearToolCommand
        {
            get
            {
                return m_clearToolCommand
                       ?? (m_clearToolCommand = new RelayCommand(ClearTool));
            }
        }

        private RelayCommand m_zoomInToolCommand;

        public ICommand ZoomInToolCommand
        {
            get
            {
                return m_zoomInToolCommand
                       ?? (m_zoomInToolCommand = new RelayCommand(SelectZoomInTool));
            }
        }

        private RelayCommand m_zoomOutToolCommand;

        public ICommand ZoomOutToolCommand
        {
            get
            {
                return m_zoomOutToolCommand
                       ?? (m_zoomOutToolCommand = new RelayCommand(SelectZoomOutTool));
            }
        }

        private RelayCommand m_panToolCommand;

        public ICommand PanToolCommand
        {
            get
            {
                return m_panToolCommand
                       ?? (m_panToolCommand = new RelayCommand(SelectPanTool));
            }
        }

        #endregion Commands

        #region Constructor and Destructor

        /// <summary>
        /// Lock object shared by the Next and Previous branches of PreviewChangeRequest, so the
        /// index update and reload of one request finish before another starts.
        /// </summary>
        object obj = new object();
        /// <summary>
        /// Starts with the pan tool, an empty roll item named "Roll" and both navigation buttons
        /// disabled; Images and the paper settings stay unset until the caller fills them before
        /// the first page is loaded.
        /// </summary>
        public PreviewVM()
        {
            this.Tool = Com.Hp.Ppsg.Lfp.HpWpf.Controls.PreviewTool.Pan;
            m_roll = new PreviewItemVM { Name = "Roll" };
            IsPreviewNextButtonEnabled = false;
            IsPreviewPreviousButtonEnabled = false;
        }

        #endregion Constructor and Destructor

        #region Methods

        /// <summary>
        /// Decodes one page file at no more than CONSTANTS.MAX_BITMAP_SIZE per side, then applies
        /// mirroring, rotation by the given degrees and the color mode, and returns a frozen
        /// BitmapSource. A missing file yields an uninitialized BitmapImage after a log entry and a
        /// message box; an exception during decoding or transforming yields null after the same
        /// reporting, so callers can receive either.
        /// </summary>
        public BitmapSource LoadImage(string fullName, double originalWidth, double originalHeight, int rotation)
        {
            BitmapImage bitmapImage = new BitmapImage();
            if (File.Exists(fullName))
            {
                try
                {
                    double newWidth;
                    double newHeight;

                    // Check if width and height are greater than the maximum supported for a BitmapSource
                    if ((originalWidth <= CONSTANTS.MAX_BITMAP_SIZE) && (originalHeight <= CONSTANTS.MAX_BITMAP_SIZE))
                    {
                        newWidth = originalWidth;
                        newHeight = originalHeight;
                    }
                    else  // At least one has reached its maximum, lets scale the image
                    {
                        // Scales by the longer side so it lands exactly on the maximum and the
                        // aspect ratio is kept: width 2 × MAX and height MAX give a factor of 0.5
                        // and MAX × MAX/2. Equal sides take the else branch with the same result.
                        if (originalWidth > originalHeight)
                        {
                            double scaleFactor = CONSTANTS.MAX_BITMAP_SIZE / originalWidth;
                            newWidth = originalWidth * scaleFactor;
                            newHeight = originalHeight * scaleFactor;
                        }
                        else
                        {
                            double scaleFactor = CONSTANTS.MAX_BITMAP_SIZE / originalHeight;
                            newWidth = originalWidth * scaleFactor;
                            newHeight = originalHeight * scaleFactor;
                        }
                    }

                    // File.Open with only a mode opens for read and write and shares nothing; if
                    // opening fails, the catch below logs and shows the message.
                    using (Stream fs = File.Open(fullName, System.IO.FileMode.Open))
                    {
                        bitmapImage.BeginInit();
                        bitmapImage.DecodePixelWidth = (int)newWidth;
                        bitmapImage.DecodePixelHeight = (int)newHeight;
                        // OnLoad reads all pixels during EndInit, which is why the stream can be
                        // disposed at the end of this using block while the bitmap stays usable.
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.StreamSource = fs;
                        bitmapImage.EndInit();
                        ServiceLocator.GetService<ILogger>().WriteInfo("Loading image for page " + CurrentItem);
                    }

                    var originalBitmapSource = bitmapImage;
                    var mirror = new Matrix();
                    int scaleX = 1, scaleY = 1;
                    // Mirroring is skipped for PCL3 output; the horizontal and vertical flips
                    // combine into one scale about the bitmap's center, -1 on each flipped axis.
                    if (ApplyMirror && FormatFromDriver != FileFormat.PCL3)
                    {
                        scaleX = -1;
                    }
                    if (ApplyVerticalMirror && FormatFromDriver != FileFormat.PCL3)
                    {
                        scaleY = -1;
                    }
                    if (scaleX != 1 || scaleY != 1)
                    {
                        mirror.ScaleAt(scaleX, scaleY, originalBitmapSource.Width / 2.0, originalBitmapSource.Height / 2.0);
                        // TransformedBitmap accepts only orthogonal transforms (scales and quarter
                        // turns), so the matrix is passed through PreviewHelper before use.
                        if (!PreviewHelper.IsOrthogonal(mirror))
                        {
                            mirror = PreviewHelper.MakeMatrixOrthogonal(mirror);
                        }
                    }

                    var mirroredBitmap = (scaleX != 1 || scaleY != 1)
                        ? new TransformedBitmap(originalBitmapSource, new MatrixTransform(mirror))
                        : (BitmapSource)originalBitmapSource;

                    // The rotation is built around the center of the unmirrored bitmap; when the
                    // matrix is the identity, for example with rotation 0, the mirrored bitmap
                    // goes on without another TransformedBitmap.
                    var rotate = new Matrix();
                    rotate.RotateAt(rotation, originalBitmapSource.Width / 2.0, originalBitmapSource.Height / 2.0);
                    if (!PreviewHelper.IsOrthogonal(rotate))
                    {
                        rotate = PreviewHelper.MakeMatrixOrthogonal(rotate);
                    }

                    var rotatedBitmap = rotate.IsIdentity
                        ? mirroredBitmap
                        : new TransformedBitmap(mirroredBitmap, new MatrixTransform(rotate));

                    // The color mode is applied last, to the already rotated image; freezing makes
                    // the result read-only and usable from other threads, and CanFreeze is checked
                    // first because Freeze throws on objects that cannot be frozen.
                    var colorModifiedBitmap = PreviewHelper.ApplyColorModeToBitmapSource(this.ColorModeType, rotatedBitmap);
                    if (colorModifiedBitmap.CanFreeze)
                    {
                        colorModifiedBitmap.Freeze();
                    }

                    return colorModifiedBitmap;
                }
                catch (Exception ex)
                {
                    ServiceLocator.GetService<ILogger>().WriteError("Exception of type " + ex.GetType().ToString() + " Message: " + ex.Message);
                    System.Windows.MessageBox.Show("Exception -> " + ex.Message);
                }
            }
            else
            {
                // A missing file is not treated as an exception: the path is inserted into the
                // localized text, which is logged and shown, and an empty BitmapImage is returned
                // instead of null.
                var warning = string.Format(ServiceLocator.GetService<IXVEVO.PrintPreview.Services.Localization.ILocalizationService>().LocalizeString("STR_FILE_NOT_EXISTS_MESSAGE"), fullName);
                ServiceLocator.GetService<ILogger>().WriteError(warning);
                System.Windows.MessageBox.Show(warning);
                return bitmapImage;
            }
            // Reached only after the catch above has reported an exception.
            return null;
        }

        /// <summary>
        /// Gives the X position of the page on the roll. With the V-trimmer shown the page sits at
        /// the fixed waste margin whatever AlignmentOnRoll says; otherwise "Right" puts it against
        /// the roll's right edge, "Center" centers it, and any other value, null included, leaves
        /// 0. Example: roll width 1000 and page 600 give 400 for Right and 200 for Center; a page
        /// wider than the roll gives a negative offset, which CalculateClippingsAndMargins then
        /// reports as clipping.
        /// </summary>
        public double CalculateAlignmentOnRoll(double bmpWidth)
        {
            double alignmentOffset = 0.0;
            if (ShowVTrimmer)
            {
                alignmentOffset = CONSTANTS.WASTE_MARGIN * CONSTANTS.SCALE_FACTOR;
            }
            else
            {
                if (this.AlignmentOnRoll == "Right")
                {
                    alignmentOffset = Roll.Width - bmpWidth;
                }
                else if (this.AlignmentOnRoll == "Center")
                {
                    alignmentOffset = (Roll.Width / 2.0) - (bmpWidth / 2.0);
                }
            }
            return alignmentOffset;
        }

        /// <summary>
        /// Turns the driver format and rotation settings into degrees for LoadImage, and the first
        /// matching branch wins. PS gets 180 only in landscape with autorotate; PDF and XPS get 90
        /// for an explicit 90 turn or for autorotate when RotateByAutorotate is set, and 180 or 270
        /// for those explicit turns. Other formats, PCL3 included, and other combinations return 0.
        /// </summary>
        public int CalculateRotationFromPDL()
        {
            int driverRotation = 0;
            //rotate PSs if orientation is landscape
            if (FormatFromDriver == FileFormat.PS &&
                OrientationType == eOrientation.Landscape &&
                Rotation == eRotation.eRollRotationAutorotate)
            {
                driverRotation = 180;
            }
            else if ((FormatFromDriver == FileFormat.PDF || FormatFromDriver == FileFormat.XPS) &&
                ((Rotation == eRotation.eRollRotationAutorotate && RotateByAutorotate == true) ||
                        Rotation == eRotation.eRollRotationby90))
            {
                driverRotation = 90;
            }
            else if ((FormatFromDriver == FileFormat.PDF || FormatFromDriver == FileFormat.XPS) &&
                Rotation == eRotation.eRollRotationby180)
            {
                driverRotation = 180;
            }
            else if ((FormatFromDriver == FileFormat.PDF || FormatFromDriver == FileFormat.XPS) &&
                Rotation == eRotation.eRollRotationby270)
            {
                driverRotation = 270;
            }
            return driverRotation;
        }

        /// <summary>
        /// Command handler for page navigation. The parameter is cast to string, so a non-string
        /// parameter throws InvalidCastException, while null or unknown text fails TryParse and
        /// does nothing; numeric text parses too, "1" meaning Next. The rotation is computed once
        /// and used both for the blank-area size and for loading.
        /// </summary>
        private void PreviewChangeRequest(object param)
        {
            PreviewChangeRequestedDirection direction;

            if (Enum.TryParse((string)param, out direction))
            {
                var rotation = this.CalculateRotationFromPDL();
                switch (direction)
                {
                    case PreviewChangeRequestedDirection.Next:
                        {
                            lock (obj)
                            {
                                // Next is allowed only while CurrentItem is below Images.Count, so
                                // with 3 images it moves 1 to 2 to 3 and stops at 3.
                                if (CurrentItem <= this.Images.Count - 1)
                                {
                                    ServiceLocator.GetService<ILogger>().WriteInfo("The user clicked on next page");
                                    CurrentItem++;
                                    // Expects the page item at Roll.Children[0] and releases its
                                    // stream, if it still has one, before Clear drops the page and
                                    // every overlay, which LoadImageToPreview rebuilds.
                                    if (this.Roll.Children[0].ImageSource is BitmapImage)
                                    {
                                        BitmapImage bitmapimage = this.Roll.Children[0].ImageSource as BitmapImage;
                                        if (bitmapimage != null && bitmapimage.StreamSource != null)
                                        {
                                            bitmapimage.StreamSource.Close();
                                        }
                                    }
                                    this.Roll.Children.Clear();
                                    // Must run before LoadImageToPreview, which reads the
                                    // PaperWidth and PaperHeight this rewrites; CurrentItem - 1
                                    // turns the new page number into an Images index.
                                    if (this.RemoveBlankAreas)
                                    {
                                        CalculatePageSizeInRemoveBlankAreas(CurrentItem - 1, rotation);
                                    }
                                    this.LoadImageToPreview(rotation);
                                }
                                 }
                        }
                        break;
                    case PreviewChangeRequestedDirection.Previous:
                        {
                            lock (obj)
                            {
                                // Previous stops at page 1.
                                if (CurrentItem > 1)
                                {
                                    ServiceLocator.GetService<ILogger>().WriteInfo("The user clicked on previous page");
                                    CurrentItem--;
                                    if (this.Roll.Children[0].ImageSource is BitmapImage)
                                    {
                                        BitmapImage bitmapimage = this.Roll.Children[0].ImageSource as BitmapImage;
                                        if (bitmapimage != null && bitmapimage.StreamSource != null)
                                        {
                                            bitmapimage.StreamSource.Close();
                                        }
                                    }
                                    this.Roll.Children.Clear();
                                    if (this.RemoveBlankAreas)
                                    {
                                        CalculatePageSizeInRemoveBlankAreas(CurrentItem - 1, rotation);
                                    }
                                    this.LoadImageToPreview(rotation);
                                }
                            }
                        }
                        break;
                }

                // Button state is recomputed after any parsed request, even None or a blocked
                // move: with 3 images and CurrentItem 3, Next is disabled and Previous enabled;
                // with a single image both are disabled.
                if (CurrentItem >= Images.Count)
                {
                    IsPreviewNextButtonEnabled = false;
                }
                else
                {
                    IsPreviewNextButtonEnabled = true;
                }

                if (CurrentItem <= 1)
                {
                    IsPreviewPreviousButtonEnabled = false;
                }
                else
                {
                    IsPreviewPreviousButtonEnabled = true;
                }
                // The cutting-line and cutter updates write to the page item at Roll.Children[0],
                // so they run after the reload; with no children they do nothing.
                UpdateCuttingLines();
                UpdateCutters();
                UpdatePageNumber();
            }
        }

        /// <summary>
        /// Builds the current page on the roll: it loads Images[CurrentItem - 1], sets the roll
        /// height, places the page item and then adds the margin and clipping overlays.
        /// Roll.Children should be empty on entry, as PreviewChangeRequest leaves it, because the
        /// new page must land at index 0 for CalculateClippingsAndMargins. Roll.Width is read but
        /// not set here.
        /// </summary>
        public void LoadImageToPreview(int rotation)
        {
            // Paper size goes into preview units by SCALE_FACTOR, and inches are then
            // converted with MM_TO_INCHES, so the page item's Width and Height are in the same
            // units as Roll.Width, PrinterMargin and WASTE_MARGIN * SCALE_FACTOR.
            double bmpWidth = this.PaperWidth * CONSTANTS.SCALE_FACTOR;
            double bmpHeight = this.PaperHeight * CONSTANTS.SCALE_FACTOR;
            if (this.Units == Units.Inches)
            {
                bmpWidth *= CONSTANTS.MM_TO_INCHES;
                bmpHeight *= CONSTANTS.MM_TO_INCHES;
            }

            // LoadImage receives the preview size multiplied by SCALE_FACTOR once more as its
            // decode size, while the page item below keeps bmpWidth × bmpHeight.
            BitmapSource bitmapImage = LoadImage(this.Images[CurrentItem - 1], bmpWidth * CONSTANTS.SCALE_FACTOR, bmpHeight * CONSTANTS.SCALE_FACTOR, rotation);

            // The roll is one page tall, plus a printer margin above and below for Oversize and
            // one waste margin for the horizontal cutter: page 500 and margin 10 with both options
            // give 520 + WASTE_MARGIN × SCALE_FACTOR.
            Roll.Height = bmpHeight;

            if (this.MarginsLayoutType == eMarginsLayout.Oversize)
            {
                Roll.Height += (2 * this.PrinterMargin);
            }

            if (this.ShowHorizontalCutter)
            {
                Roll.Height += CONSTANTS.WASTE_MARGIN * CONSTANTS.SCALE_FACTOR;
            }

            double alignmentOffset = this.CalculateAlignmentOnRoll(bmpWidth);
            double topOffset = 0;

            // In Oversize the page is shifted right and down by one printer margin, leaving room
            // for the margin bands to its left and above it.
            if (this.MarginsLayoutType == eMarginsLayout.Oversize)
            {
                alignmentOffset += this.PrinterMargin;
                topOffset += this.PrinterMargin;
            }

            Roll.Children.Add(new PreviewItemVM
            {
                ID = CurrentItem,
                ImageSource = bitmapImage,
                Height = bmpHeight,
                Width = bmpWidth,
                X = alignmentOffset,
                Y = topOffset,
                AbsoluteCoordinates = true,
                Name = "Page"
            });

            // Runs after the Add so that Roll.Children[0] is the new page when the overlays are
            // computed.
            CalculateClippingsAndMargins();
        }

        /// <summary>
        /// Rewrites PaperWidth and PaperHeight from a page bitmap's pixel size and sets the
        /// PageSize label. The resolution comes from the current PaperWidth and the bitmap side
        /// that lies along the width after rotation, so the width comes out unchanged and the
        /// height follows the bitmap's aspect ratio. Width 100 with a 2000 × 3000 bitmap gives
        /// height 150 at 0 or 180 degrees, and about 66.7 at 90 or 270, where the sides swap.
        /// Failures, such as an unreadable file, are only logged.
        /// </summary>
        public void CalculatePageSizeInRemoveBlankAreas(int itemIndex, int rotation)
        {
            try
            {
                using (Bitmap bm = new Bitmap(this.Images[itemIndex]))
                {
                    double paperResolution = (((double)bm.Width) * CONSTANTS.MM_TO_INCHES) / this.PaperWidth;
                    if (rotation == 90 || rotation == 270)
                    {
                        paperResolution = (((double)bm.Height) * CONSTANTS.MM_TO_INCHES) / this.PaperWidth;
                    }

                    if (rotation == 0 || rotation == 180)
                    {
                        this.PaperWidth = (((double)bm.Width) * CONSTANTS.MM_TO_INCHES) / paperResolution;
                        this.PaperHeight = (((double)bm.Height) * CONSTANTS.MM_TO_INCHES) / paperResolution;
                    }
                    else
                    {
                        this.PaperWidth = (((double)bm.Height) * CONSTANTS.MM_TO_INCHES) / paperResolution;
                        this.PaperHeight = (((double)bm.Width) * CONSTANTS.MM_TO_INCHES) / paperResolution;
                    }

                    // The label is "=~ " with both sizes to one decimal and the localized unit
                    // name, with the localized margins text appended for Oversize.
                    var unit = this.Units == Units.Millimeters ? "STR_MM_LITERAL" : "STR_INCHES";

                    this.PageSize = string.Format("=~ {0:0.0} x {1:0.0} {2}", this.PaperWidth, this.PaperHeight, ServiceLocator.GetService<IXVEVO.PrintPreview.Services.Localization.ILocalizationService>().LocalizeString(unit));

                    if (this.MarginsLayoutType == eMarginsLayout.Oversize)
                    {
                        this.PageSize = string.Format("{0} + {1}", this.PageSize, ServiceLocator.GetService<IXVEVO.PrintPreview.Services.Localization.ILocalizationService>().LocalizeString("STR_MARGINS"));
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format("Exception {0} with message {1}. While getting the image dimensions", ex.GetType().ToString(), ex.Message);
                ServiceLocator.GetService<ILogger>().WriteError(errorMessage);
            }
        }

        /// <summary>
        /// Sets the page item's four cutting lines together: they are shown only when
        /// ShowCuttingLines is on and the V-trimmer is off, and none is flagged as a warning. Only
        /// Roll.Children[0] is touched, so it must be the page item.
        /// </summary>
        public void UpdateCuttingLines()
        {
            if (this.Roll.Children.Count > 0)
            {
                ServiceLocator.GetService<ILogger>().WriteInfo("Updating cutting lines");
                this.Roll.Children[0].ShowLeftCuttingLine = this.ShowCuttingLines && !this.ShowVTrimmer;
                this.Roll.Children[0].LeftCuttingLineIsWarning = false;
                this.Roll.Children[0].ShowRightCuttingLine = this.ShowCuttingLines && !this.ShowVTrimmer;
                this.Roll.Children[0].RightCuttingLineIsWarning = false;
                this.Roll.Children[0].ShowTopCuttingLine = this.ShowCuttingLines && !this.ShowVTrimmer;
                this.Roll.Children[0].TopCuttingLineIsWarning = false;
                this.Roll.Children[0].ShowBottomCuttingLine = this.ShowCuttingLines && !this.ShowVTrimmer;
                this.Roll.Children[0].BottomCuttingLineIsWarning = false;
            }
        }

        /// <summary>
        /// Copies the cutter settings to the page item. The V-trimmer margin is the printer margin
        /// only for layouts other than Standard, None, Borderless and ClipContentByMargins, such as
        /// Oversize; the borderless flag and crop marks are reset to false on every call.
        /// </summary>
        public void UpdateCutters()
        {
            if (this.Roll.Children.Count > 0)
            {
                ServiceLocator.GetService<ILogger>().WriteInfo("Updating V-Trimmer");

                if (this.MarginsLayoutType == eMarginsLayout.Standard || this.MarginsLayoutType == eMarginsLayout.None || this.MarginsLayoutType == eMarginsLayout.Borderless || this.MarginsLayoutType == eMarginsLayout.ClipContentByMargins)
                {
                    this.Roll.Children[0].VTrimmerMargin = 0;
                }
                else
                {
                    this.Roll.Children[0].VTrimmerMargin = this.PrinterMargin;
                }

                this.Roll.Children[0].IsBorderless = false;
                this.Roll.Children[0].ShowLeftVTrimmer = this.ShowVTrimmer;
                this.Roll.Children[0].ShowRightVTrimmer = this.ShowVTrimmer;
                this.Roll.Children[0].ShowBottomHorizontalCutter = this.ShowHorizontalCutter;
                this.Roll.Children[0].ShowCropMarks = false;
            }
        }

        /// <summary>
        /// The four tool handlers ignore their parameter and only set Tool, whose private setter
        /// raises PropertyChanged.
        /// </summary>
        private void ClearTool(object param)
        {
            this.Tool = Com.Hp.Ppsg.Lfp.HpWpf.Controls.PreviewTool.None;
        }

        private void SelectZoomInTool(object param)
        {
            this.Tool = Com.Hp.Ppsg.Lfp.HpWpf.Controls.PreviewTool.ZoomIn;
        }

        private void SelectZoomOutTool(object param)
        {
            this.Tool = Com.Hp.Ppsg.Lfp.HpWpf.Controls.PreviewTool.ZoomOut;
        }

        private void SelectPanTool(object param)
        {
            this.Tool = Com.Hp.Ppsg.Lfp.HpWpf.Controls.PreviewTool.Pan;
        }

        /// <summary>
        /// Builds the label from the localized title, a space and current/total, so page 2 of 5
        /// images gives the title followed by " 2/5".
        /// </summary>
        public void UpdatePageNumber()
        {
            var PageNumberTitle = ServiceLocator.GetService<IXVEVO.PrintPreview.Services.Localization.ILocalizationService>().LocalizeString("STR_PAGENUM_TITLE");
            var PageErrorCountString = PageNumberTitle + " " + CurrentItem.ToString() + "/" + Images.Count;
            PageNumber = PageErrorCountString;
        }

        /// <summary>
        /// Rebuilds the overlay items that follow the page at Roll.Children[0]. It removes old
        /// Margin and Clipping entries, adds margin bands for Oversize or clipping bands for
        /// ClipContentByMargins, then adds four more Clipping items when the page box reaches past
        /// the roll. With unchanged sizes a second call produces the same set, because earlier
        /// overlays are removed first.
        /// </summary>
        public void CalculateClippingsAndMargins()
        {
            if (Roll.Children.Count > 0)
            {
                ServiceLocator.GetService<ILogger>().WriteInfo("Calculating clippings");
                var page = Roll.Children[0];

                // The index only advances when nothing was removed, because RemoveAt shifts the
                // next item into slot n; starting at 1 keeps the page itself.
                for (int n = 1; n < Roll.Children.Count; )
                {
                    PreviewItemVM item = Roll.Children[n] as PreviewItemVM;
                    if (item.Name == "Clipping" || item.Name == "Margin")
                    {
                        Roll.Children.RemoveAt(n);
                    }
                    else
                    {
                        n++;
                    }
                }

                // Get the x offset (v-trimmer)
                double xOffset = 0;
                // A shown V-trimmer moves each margin and clipping band right by the waste margin.
                if (this.ShowVTrimmer)
                {
                    xOffset = CONSTANTS.WASTE_MARGIN * CONSTANTS.SCALE_FACTOR;
                }

                // Draw oversize margins
                if (this.MarginsLayoutType == eMarginsLayout.Oversize)
                {
                    // Margin bands frame the page: page 600 × 400, margin 10 and no V-trimmer give
                    // left (0,0,10,410), top (10,0,600,10), right (610,0,10,410) and bottom
                    // (0,410,620,10).
                    Roll.Children.Add(new PreviewItemVM { Name = "Margin", X = xOffset, Y = 0, Width = PrinterMargin, Height = page.Height + PrinterMargin });
                    Roll.Children.Add(new PreviewItemVM { Name = "Margin", X = xOffset + PrinterMargin, Y = 0, Width = page.Width, Height = PrinterMargin });
                    Roll.Children.Add(new PreviewItemVM { Name = "Margin", X = xOffset + page.Width + PrinterMargin, Y = 0, Width = PrinterMargin, Height = page.Height + PrinterMargin });
                    Roll.Children.Add(new PreviewItemVM { Name = "Margin", X = xOffset, Y = page.Height + PrinterMargin, Width = page.Width + (2 * PrinterMargin), Height = PrinterMargin });
                }

                // Draw clip by margins rectangles
                if (this.MarginsLayoutType == eMarginsLayout.ClipContentByMargins)
                {
                    // Clipping bands lie inside the page edges instead: page 600 × 400 and margin
                    // 10 give left (0,0,10,390), top (10,0,590,10), right (590,0,10,390) and
                    // bottom (0,390,600,10).
                    Roll.Children.Add(new PreviewItemVM { Name = "Clipping", X = xOffset, Y = 0, Width = PrinterMargin, Height = page.Height - PrinterMargin });
                    Roll.Children.Add(new PreviewItemVM { Name = "Clipping", X = xOffset + PrinterMargin, Y = 0, Width = page.Width - PrinterMargin, Height = PrinterMargin });
                    Roll.Children.Add(new PreviewItemVM { Name = "Clipping", X = xOffset + page.Width - PrinterMargin, Y = 0, Width = PrinterMargin, Height = page.Height - PrinterMargin });
                    Roll.Children.Add(new PreviewItemVM { Name = "Clipping", X = xOffset, Y = page.Height - PrinterMargin, Width = page.Width, Height = PrinterMargin });
                }

                Rect PageBox = new Rect(page.X, page.Y, page.Width, page.Height);
                // With zero tolerance, any overhang past the roll counts, however small.
                const double clippingTolerance = 0.0;

                Rect LeftClippingBox, RightClippingBox, TopClippingBox, BottomClippingBox;

                // When any side overflows, all four boxes are added, so the sides without overflow
                // add zero-sized Clipping items at the origin.
                if (IsPageOutsideRoll(PageBox, Roll.Width, Roll.Height, clippingTolerance, out LeftClippingBox, out RightClippingBox, out TopClippingBox, out BottomClippingBox))
                {
                    Roll.Children.Add(new PreviewItemVM { Name = "Clipping", X = LeftClippingBox.X, Y = LeftClippingBox.Y, Width = LeftClippingBox.Width, Height = LeftClippingBox.Height });
                    Roll.Children.Add(new PreviewItemVM { Name = "Clipping", X = RightClippingBox.X, Y = RightClippingBox.Y, Width = RightClippingBox.Width, Height = RightClippingBox.Height });
                    Roll.Children.Add(new PreviewItemVM { Name = "Clipping", X = TopClippingBox.X, Y = TopClippingBox.Y, Width = TopClippingBox.Width, Height = TopClippingBox.Height });
                    Roll.Children.Add(new PreviewItemVM { Name = "Clipping", X = BottomClippingBox.X, Y = BottomClippingBox.Y, Width = BottomClippingBox.Width, Height = BottomClippingBox.Height });
                }
            }
        }

        /// <summary>
        /// Reports whether the page box extends past a roll of the given width and height, widened
        /// by the tolerance on every side, and returns the overhanging strip for each side; sides
        /// that don't overflow return Rect(0,0,0,0). The width and height parameters receive the
        /// roll size here. Example: roll width 1000, tolerance 0 and a page at X 500 with width 600
        /// give Right 1100 and a right box of (1000, top, 100, height); a page at X -50 gives a
        /// left box of (-50, top, 50, height).
        /// </summary>
        public bool IsPageOutsideRoll(Rect pageBox,
                                 double paperWidth,
                                 double paperHeight,
                                 double rollClippingTolerance,
                                 out Rect LeftClippingBox,
                                 out Rect RightClippingBox,
                                 out Rect TopClippingBox,
                                 out Rect BottomClippingBox)
        {
            bool isPageOutsideRoll = false;
            LeftClippingBox = new Rect(0.0D, 0.0D, 0.0D, 0.0D);
            RightClippingBox = new Rect(0.0D, 0.0D, 0.0D, 0.0D);
            BottomClippingBox = new Rect(0.0D, 0.0D, 0.0D, 0.0D);
            TopClippingBox = new Rect(0.0D, 0.0D, 0.0D, 0.0D);

            // Overflow is measured against -tolerance on the left and top and against the size
            // plus tolerance on the right and bottom.
            if (pageBox.Left < -rollClippingTolerance)
            {
                Rect LeftClippingBox_T = new Rect(pageBox.Left,
                                                  pageBox.Top,
                                                  -pageBox.Left - rollClippingTolerance,
                                                  pageBox.Height);

                if (Math.Abs(LeftClippingBox.Width) < Double.Epsilon)
                {
                    LeftClippingBox = LeftClippingBox_T;
                }
                isPageOutsideRoll = true;
            }
            if (pageBox.Right > paperWidth + rollClippingTolerance)
            {
                Rect RightClippingBox_T = new Rect(paperWidth + rollClippingTolerance,
                                                   pageBox.Top,
                                                   pageBox.Right - paperWidth - rollClippingTolerance,
                                                   pageBox.Height);

                if (Math.Abs(RightClippingBox.Width) < Double.Epsilon)
                {
                    RightClippingBox = RightClippingBox_T;
                }
                isPageOutsideRoll = true;
            }
            // The top and bottom strips span the full page width, so at the corners they overlap
            // the left and right strips.
            if (pageBox.Top < -rollClippingTolerance)
            {
                Rect TopClippingBox_T = new Rect(pageBox.Left,
                                                 pageBox.Top,
                                                 pageBox.Width,
                                                 -pageBox.Top - rollClippingTolerance);

                if (Math.Abs(TopClippingBox.Height) < Double.Epsilon)
                {
                    TopClippingBox = TopClippingBox_T;
                }
                isPageOutsideRoll = true;
            }
            if (pageBox.Bottom > paperHeight + rollClippingTolerance)
            {
                Rect BottomClippingBox_T = new Rect(pageBox.Left,
                                                    paperHeight + rollClippingTolerance,
                                                    pageBox.Width,
                                                    pageBox.Bottom - paperHeight - rollClippingTolerance);

                if (Math.Abs(BottomClippingBox.Height) < Double.Epsilon)
                {
                    BottomClippingBox = BottomClippingBox_T;
                }

                isPageOutsideRoll = true;
            }
            return isPageOutsideRoll;
        }

        #endregion Methods

        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe from another thread between
        /// the null check and the call cannot cause a NullReferenceException; a null name, the
        /// default, tells WPF bindings that all properties changed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion Implementation of INotifyPropertyChanged
    }
}
