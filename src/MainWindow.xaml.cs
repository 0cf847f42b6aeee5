/*
 * Hosts a print-preview window that learns a job's settings from a named pipe, turns the spooled
 * job file into page images and shows them on a roll preview until the user prints or cancels. A
 * pipe worker connects as client, then a reader worker sends GIVEME and routes each NUL-terminated
 * KEY:value message to a handler that updates fields or the bound PreviewVM on the UI thread. An
 * END message triggers LoadNewPage, which picks the job file, settles roll width and orientation
 * and starts one converter worker: the external converter for HPGL2/PCL3, Ghostscript for PS/PDF,
 * WPF rendering for XPS. Converted images land in CONSTANTS.DIRECTORY_COPIES and
 * DoPostProcessImage loads them into the preview. Print and Cancel end the process with exit code
 * 0 or 1, and until conversion finishes a close is deferred through
 * m_closeAfterInitializeApplication and the converter completion handlers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using Com.Hp.Ipg.Lfp.HostIO;
using HostPreviewApp.AppLibrary;
using HostPreviewApp.VM;
using Microsoft.Win32;
using GhostscriptSharp;
using GhostscriptSharp.Settings;
using Com.Hp.Ppsg.Lfp.HpWpf.Controls;
using System.ComponentModel;
using IXVEVO.PrintPreview.Services;
using System.Linq;
using System.Runtime.Remoting.Lifetime;
using System.Threading;
using System.Windows.Threading;
using Services = IXVEVO.PrintPreview.Services;

namespace HostPreviewApp
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : CustomWindow
  {
    private StreamReader reader;
    /// <summary>
    /// Sends GIVEME requests; it is created over client in Worker_pipe_DoWork, so GiveMe and
    /// worker_DoWork can only work after that point.
    /// </summary>
    private StreamWriter writer;
    /// <summary>
    /// Client end of the local pipe "PrintPreviewPipe"; connected in Worker_pipe_DoWork, read by
    /// worker_DoWork, and closed before each Environment.Exit that finds it connected.
    /// </summary>
    private NamedPipeClientStream client;

    private object obj = new object();
    /// <summary>
    /// Receive buffer for one pipe message; worker_DoWork clears it before every read so the bytes
    /// after a message stay zero and the double-NUL search finds the message end.
    /// </summary>
    private byte[] buffer = new byte[CONSTANTS.BUFFER_SIZE];

    /// <summary>
    /// Runs the pipe reader loop, worker_DoWork.
    /// </summary>
    private readonly BackgroundWorker worker = new BackgroundWorker();
    /// <summary>
    /// Runs the external converter for HPGL2 and PCL3 jobs.
    /// </summary>
    private readonly BackgroundWorker worker_goya = new BackgroundWorker();
    /// <summary>
    /// Runs Ghostscript for PS and PDF jobs.
    /// </summary>
    private readonly BackgroundWorker worker_ghostscript = new BackgroundWorker();
    /// <summary>
    /// Runs the XPS rendering path.
    /// </summary>
    private readonly BackgroundWorker worker_xps = new BackgroundWorker();
    /// <summary>
    /// Connects the pipe and wires the other workers, keeping the blocking Connect off the UI
    /// thread.
    /// </summary>
    private readonly BackgroundWorker worker_pipe = new BackgroundWorker();

    /// <summary>
    /// Copy count from the COPIES message; keeps its current value when the text does not parse.
    /// </summary>
    private int m_numberOfCopies = CONSTANTS.DEFAULT_NUMBER_OF_COPIES;
    /// <summary>
    /// Page count from TOTALPAGES; 0 until that message arrives.
    /// </summary>
    private int m_numberOfPages;
    /// <summary>
    /// Printer width in whole inches; LoadNewPage drops every roll size wider than this.
    /// </summary>
    private int m_printerWidth = CONSTANTS.DEFAULT_PRINTER_WIDTH_INCHES;
    /// <summary>
    /// Host name or address from HOSTNAME, used by LoadMedias to query the loaded media.
    /// </summary>
    private string m_HostNameAddress;

    /// <summary>
    /// Paper size in the unit shown, millimetres or inches per PreviewVM.Units; PAPERSIZE and SCALE
    /// update it and CalculateOrientationWithRotationAndPDL may swap width and height.
    /// </summary>
    private double m_paperWidth;
    private double m_paperHeight;

    /// <summary>
    /// Job file path; set by TEMPFILE or by the search in LoadNewPage, and deleted on close for V4
    /// drivers.
    /// </summary>
    private string m_filename = "";

    /// <summary>
    /// Orientation from ORIENTATION, later rewritten by CalculateOrientationWithRotationAndPDL from
    /// rotation, format and roll width.
    /// </summary>
    private eOrientation m_orientation = eOrientation.Portrait;
    /// <summary>
    /// Job format from PDL; it picks the converter worker, and LoadNewPage turns PDF into XPS for
    /// non-passthrough V4 jobs.
    /// </summary>
    private AppLibrary.FileFormat m_formatFromDriver;
    /// <summary>
    /// Driver type from DRIVERTYPE; Undefined until that message arrives.
    /// </summary>
    private AppLibrary.eDriverType m_driverType;

    private Log logger;

    /// <summary>
    /// True when the window may close at once; false from pipe connection until a converter
    /// finishes or LoadNewPage finds no file. Closing, Print and Cancel test it to choose between
    /// exiting now and deferring.
    /// </summary>
    private bool m_isAlreadyStarted;
    /// <summary>
    /// Stays true unless Print or Cancel ran; CustomWindow_Closing then forces exit code 1.
    /// </summary>
    private bool m_isAbnormalClosing = true;
    /// <summary>
    /// Set when a close is asked for while m_isAlreadyStarted is false; the converter completion
    /// handlers and the no-file branch of LoadNewPage then close and exit with m_exitCode.
    /// </summary>
    private bool m_closeAfterInitializeApplication;
    /// <summary>
    /// Exit code used by a deferred close: 0 after Print, 1 after Cancel or any other close.
    /// </summary>
    private int m_exitCode;
    /// <summary>
    /// From ISPASSTHROUGH; together with a V4 driver and PDF format it makes LoadNewPage search for
    /// PDF temp files.
    /// </summary>
    private bool m_isPassthrough;

    /// <summary>
    /// Image state of each toolbar control; pan starts pressed and both page arrows start disabled
    /// until DoPostProcessImage finds more than one image.
    /// </summary>
    private SelectedImage m_panSelected = SelectedImage.Pressed;
    private SelectedImage m_zoomInSelected;
    private SelectedImage m_zoomOutSelected;
    private SelectedImage m_nextSelected = SelectedImage.Disabled;
    private SelectedImage m_previousSelected = SelectedImage.Disabled;

	/// <summary>
	/// Toolbar image states: Pressed survives hover and leave, and Disabled makes the page-arrow
	/// hover handlers do nothing.
	/// </summary>
	private enum SelectedImage
    {
      Normal,
      Hover,
      Pressed,
      Disabled
    }

    #region Constructor

    /// <summary>
    /// Sets up logging, the spool directory, a default printer width and a PreviewVM with default
    /// values as DataContext; a failure at any step only shows a message box, and the remaining
    /// steps are skipped.
    /// </summary>
    public MainWindow()
    {
      try
      {
        InitializeComponent();
        // Brings the window to the front; LoadNewPage clears Topmost once the page is loaded.
        Activate();
        Topmost = true;
        logger = Log.Instance;
        logger.Logged += logger_Logged;

        // Copies the spooler's DefaultSpoolDirectory value into CONSTANTS.DIRECTORY_SPL; if the
        // key or value is missing, the constant keeps what it had.
        RegistryKey key = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control\Print\Printers");
        if (key != null)
        {
          Object o = key.GetValue("DefaultSpoolDirectory");
          if (o != null)
          {
            CONSTANTS.DIRECTORY_SPL = (String)o;
          }
        }

        // Default 60-inch width until MAXPRINTERWIDTH arrives; it also caps the roll sizes that
        // LoadNewPage offers.
        UpdatePrinterWidth(60.0D);
        m_driverType = AppLibrary.eDriverType.Undefined;
        PreviewVM prev = new PreviewVM();

        //Images
        prev.Images = new List<string>();

        // Mirror
        prev.ApplyMirror = false;
        prev.ApplyVerticalMirror = false;

        // Cutter
        prev.ShowVTrimmer = false;
        prev.VTrimmerVisibility = false;
        prev.ShowCuttingLines = false;
        prev.ShowHorizontalCutter = false;
        // Every handler below casts DataContext to PreviewVM, so it is set before the pipe worker
        // starts in CustomWindow_Loaded.
        DataContext = prev;

        //Init paperheight and paperwidth in metric
        m_paperHeight = CONSTANTS.DEFAULT_PAPER_LENGHT;
        // Defaults are in millimetres; for a non-metric region they are divided by MM_TO_INCHES,
        // and from then on m_paperWidth and m_paperHeight hold values in the displayed unit.
        m_paperWidth = CONSTANTS.DEFAULT_PAPER_WIDTH;

        if (RegionInfo.CurrentRegion.IsMetric)
        {
          prev.Units = Units.Millimeters;
          NewPreviewControl.RulersUnits = RulerUnit.Millimeters;
          ServiceLocator.GetService<Services.Log.ILogger>().WriteInfo("Millimeters is the current unit.");
        }
        else
        {
          prev.Units = Units.Inches;
          NewPreviewControl.RulersUnits = RulerUnit.Inches;

          m_paperHeight = m_paperHeight / CONSTANTS.MM_TO_INCHES;
          m_paperWidth = m_paperWidth / CONSTANTS.MM_TO_INCHES;
          ServiceLocator.GetService<Services.Log.ILogger>().WriteInfo("Inches is the current unit.");
        }

        prev.PaperHeight = m_paperHeight;
        prev.PaperWidth = m_paperWidth;

        // Same SCALE_FACTOR scaling that GetMarginValueFromPipe applies to a margin received from
        // the pipe.
        prev.PrinterMargin = CONSTANTS.DEFAULT_MARGIN * CONSTANTS.SCALE_FACTOR;
        prev.Resolution = CONSTANTS.DEFAULT_RESOLUTION;
        prev.FirstPageOnTopValue = false;

        prev.ComboRollSizesLabel = "Roll width:";
      }
      catch (Exception exception)
      {
        MessageBox.Show(exception.Message);
      }
    }

    #endregion Constructor

    #region LoadNewPage
    /// <summary>
    /// Runs on the UI thread after the END message: finds the job file, fills the roll-size list,
    /// settles roll width, page size and orientation, then hands the file to a converter worker.
    /// Conversion finishes later; the completion handlers hide the progress bar and allow closing.
    /// </summary>
    public void LoadNewPage()
    {
      PreviewVM prev = (PreviewVM)DataContext;
      
      string filename = this.m_filename;
      // Without a TEMPFILE message, the newest file in the temp directory that matches a pattern
      // chosen by driver type and passthrough is used.
      if (string.IsNullOrEmpty(m_filename))
      {
        string line = string.Empty;
        string format = "*.SPL";
        try
        {
          // A passthrough PDF from a V4 driver is read as its PDF temp file and stays in PDF
          // format.
          if (m_isPassthrough && m_formatFromDriver == AppLibrary.FileFormat.PDF && m_driverType == AppLibrary.eDriverType.V4)
          {
            format = "PDF*.tmp";
          }
          else
          {
            // Other V4 jobs use the V4 temp-file pattern, and a PDF format becomes XPS so the XPS
            // renderer handles the file; V3 and undefined drivers keep the *.SPL pattern.
            if (m_driverType == AppLibrary.eDriverType.V4)
            {
              format = "HP_*.tmp";
              if (m_formatFromDriver == AppLibrary.FileFormat.PDF) m_formatFromDriver = AppLibrary.FileFormat.XPS;
            }
          }

          line = CommonHelper.GetRecentFileName(CONSTANTS.DIRECTORY_TEMP, format);
        }
        catch (Exception exception)
        {
          MessageBox.Show(exception.Message);
        }

        // No file found: reports it, marks loading done so the window can close, and carries out a
        // close already requested during loading.
        if (string.IsNullOrEmpty(line))
        {
          ServiceLocator.GetService<Services.Log.ILogger>().WriteError("There is no file with format " + format + " in the temp directory.");
          MessageBox.Show("There is no file with format " + format + " in the temp directory.");
          progressBar.Visibility = Visibility.Collapsed;
          m_isAlreadyStarted = true;
          if (m_closeAfterInitializeApplication)
          {
            if (client.IsConnected) client.Close();
            Close();
            System.Environment.Exit(m_exitCode);
          }
          return;
        }
        filename = line;
        m_filename = filename;
      }

      // Roll sizes, widest first; each Value is inches times MM_TO_INCHES times SCALE_FACTOR, the
      // same scaling Roll.Width uses elsewhere.
      List<RollSizes> rolls = new List<RollSizes>();
      rolls.Add(new RollSizes() { Text = "60 inches", Id = 0, Value = CONSTANTS.MM_TO_INCHES * 60 * CONSTANTS.SCALE_FACTOR, Inches = 60 });
      rolls.Add(new RollSizes() { Text = "54 inches", Id = 1, Value = CONSTANTS.MM_TO_INCHES * 54 * CONSTANTS.SCALE_FACTOR, Inches = 54 });
      rolls.Add(new RollSizes() { Text = "50 inches", Id = 2, Value = CONSTANTS.MM_TO_INCHES * 50 * CONSTANTS.SCALE_FACTOR, Inches = 50 });
      rolls.Add(new RollSizes() { Text = "44 inches", Id = 3, Value = CONSTANTS.MM_TO_INCHES * 44 * CONSTANTS.SCALE_FACTOR, Inches = 44 });
      rolls.Add(new RollSizes() { Text = "42 inches", Id = 4, Value = CONSTANTS.MM_TO_INCHES * 42 * CONSTANTS.SCALE_FACTOR, Inches = 42 });
      rolls.Add(new RollSizes() { Text = "36 inches", Id = 5, Value = CONSTANTS.MM_TO_INCHES * 36 * CONSTANTS.SCALE_FACTOR, Inches = 36 });
      rolls.Add(new RollSizes() { Text = "30 inches", Id = 6, Value = CONSTANTS.MM_TO_INCHES * 30 * CONSTANTS.SCALE_FACTOR, Inches = 30 });
      rolls.Add(new RollSizes() { Text = "24 inches", Id = 7, Value = CONSTANTS.MM_TO_INCHES * 24 * CONSTANTS.SCALE_FACTOR, Inches = 24 });
      rolls.Add(new RollSizes() { Text = "18 inches", Id = 8, Value = CONSTANTS.MM_TO_INCHES * 18 * CONSTANTS.SCALE_FACTOR, Inches = 18 });
      rolls.Add(new RollSizes() { Text = "17 inches", Id = 9, Value = CONSTANTS.MM_TO_INCHES * 17 * CONSTANTS.SCALE_FACTOR, Inches = 17 });

      // The index only advances when nothing is removed, so consecutive wide entries are all
      // dropped. With a 44-inch printer, 60, 54 and 50 go and seven sizes remain, 44 first.
      for (int i = 0; i < rolls.Count;)
      {
        if (rolls[i].Inches > m_printerWidth)
        {
          rolls.RemoveAt(i);
        }
        else
        {
          i++;
        }
      }

      ComboRollSizes.ItemsSource = rolls;
      ComboRollSizes.DisplayMemberPath = "Text";
      prev.ComboRollSizesLabel = "Roll width:";

      // Selects the widest remaining size; setting SelectedItem also raises
      // ComboRollSizes_SelectionChanged, which sets Roll.Width as well.
      if (ComboRollSizes.Items.Count > 0)
      {
        ComboRollSizes.SelectedItem = ComboRollSizes.Items[0];
        if (prev.Units == Units.Millimeters)
        {
          prev.Roll.Width = ((RollSizes)ComboRollSizes.SelectedItem).Value;
        }
        else
        {
          prev.Roll.Width = ((RollSizes)ComboRollSizes.SelectedItem).Value;
        }
      }

      // PAPERSIZE and SCALE normally fill PageSize; this fallback formats the stored size with one
      // decimal, e.g. 210 by 297 gives "210.0 x 297.0" plus the localized unit.
      if (string.IsNullOrEmpty(prev.PageSize))
      {
        /* Tamaño del papel */
        string strUnits = prev.Units == Units.Millimeters ? "STR_MM_LITERAL" : "STR_INCHES";
        prev.PageSize = string.Format("{0:0.0} x {1:0.0} {2}", m_paperWidth, m_paperHeight, ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeString(strUnits));
      }

      if (string.IsNullOrEmpty(prev.Scale))
      {
        prev.Scale = CONSTANTS.DEFAULT_SCALE_STR;
      }

      // Order matters: LoadMedias may replace Roll.Width with the loaded media width, and the
      // orientation step reads Roll.Width for its autorotate test.
      LoadMedias();
      CalculateOrientationWithRotationAndPDL(prev);

      // Appended after the orientation step because that step rewrites PageSize when it swaps
      // width and height.
      if ( prev.MarginsLayoutType == eMarginsLayout.Oversize )
      {
        prev.PageSize += " + " + ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeString("STR_MARGINS");
      }

      // Copied after orientation is final so the view model holds the same values the converters
      // and DoPostProcessImage work with.
      prev.FormatFromDriver = this.m_formatFromDriver;
      prev.OrientationType = this.m_orientation;
      prev.DriverType = this.m_driverType;

      // Clears images left from an earlier load so UpdateImagesList does not list them with the
      // new pages.
      DeleteOldImageFiles();

      // Each case starts its worker on a thread-pool thread and returns at once; a format not
      // listed here starts no worker.
      switch (this.m_formatFromDriver)
      {
        case AppLibrary.FileFormat.HPGL2:
          worker_goya.RunWorkerAsync(filename);
          break;
        case AppLibrary.FileFormat.PDF:
          worker_ghostscript.RunWorkerAsync(filename);
          break;
        case AppLibrary.FileFormat.PS:
          worker_ghostscript.RunWorkerAsync(filename);
          break;
        case AppLibrary.FileFormat.XPS:
          worker_xps.RunWorkerAsync(filename);
          break;
        case AppLibrary.FileFormat.PCL3:
          worker_goya.RunWorkerAsync(filename);
          break;
      }

      // Runs right after the worker starts, so it only realigns a roll child that is already
      // present.
      if (prev.Roll.Children.Count > 0)
      {
        double newAlignment = prev.CalculateAlignmentOnRoll(prev.Roll.Children[0].Width);
        prev.Roll.Children[0].X = newAlignment;
        prev.CalculateClippingsAndMargins();
      }

      // Zoom percentages offered by the preview control, smallest to largest.
      var listZoomSteps = new System.Collections.ObjectModel.ObservableCollection<double>();
      listZoomSteps.Add(3);
      listZoomSteps.Add(6.25);
      listZoomSteps.Add(12.5);
      listZoomSteps.Add(25);
      listZoomSteps.Add(33.3);
      listZoomSteps.Add(50);
      listZoomSteps.Add(75);
      listZoomSteps.Add(100);
      listZoomSteps.Add(125);
      listZoomSteps.Add(150);
      listZoomSteps.Add(200);
      listZoomSteps.Add(300);
      prev.PercentualZoomSteps = listZoomSteps;

      prev.UpdateCuttingLines();
      prev.UpdateCutters();
      prev.UpdatePageNumber();
      Topmost = false;
    }

    /// <summary>
    /// Sets m_orientation and RotateByAutorotate from PreviewVM.Rotation, the job format and the
    /// roll width, then swaps paper width and height when the page is laid sideways. Autorotate
    /// picks landscape when the long side fits the roll: a 900 by 600 page on a 1000-wide roll
    /// gives 900 - 1000 below 0.001, so landscape; on a 610-wide roll it gives portrait.
    /// </summary>
    private void CalculateOrientationWithRotationAndPDL(PreviewVM prev)
    {
      // Roll width in the unit of the built-in sizes, inches times MM_TO_INCHES, with SCALE_FACTOR
      // removed.
      double rollWidth = prev.Roll.Width / CONSTANTS.SCALE_FACTOR;
      double minor = m_paperHeight < m_paperWidth ? m_paperHeight : m_paperWidth;
      double mayor = m_paperHeight > m_paperWidth ? m_paperHeight : m_paperWidth;
      // In inch mode the paper sides are multiplied by MM_TO_INCHES so they compare in the same
      // unit as rollWidth.
      if (prev.Units == Units.Inches)
      {
        minor *= CONSTANTS.MM_TO_INCHES;
        mayor *= CONSTANTS.MM_TO_INCHES;
      }
      
      // Reset on every call; only an autorotate branch sets it, and only when the chosen
      // orientation differs from the incoming one.
      prev.RotateByAutorotate = false;
      // PS: fixed rotations set the orientation outright, whatever the driver reported.
      if (m_formatFromDriver == FileFormat.PS)
      {
        if (prev.Rotation == eRotation.eRollRotationby90 || prev.Rotation == eRotation.eRollRotationby270)
        {
          m_orientation = eOrientation.Landscape;
        }
        else if (prev.Rotation == eRotation.eRollRotationby180 || prev.Rotation == eRotation.eRollRotationAvoidClipping || prev.Rotation == eRotation.eRollNoRotation)
        {
          m_orientation = eOrientation.Portrait;
        }
        else if (prev.Rotation == eRotation.eRollRotationAutorotate)
        {
          if (mayor - rollWidth < 0.001)
          {
            if (m_orientation == eOrientation.Portrait)
              prev.RotateByAutorotate = true;
            m_orientation = eOrientation.Landscape;
          }
          else
          {
            if (m_orientation == eOrientation.Landscape)
              prev.RotateByAutorotate = true;
            m_orientation = eOrientation.Portrait;
          }
        }
      }
      else if (m_formatFromDriver == FileFormat.XPS)
      {
        // XPS: 90 and 270 toggle the reported orientation; other fixed rotations leave it as it
        // is.
        if (prev.Rotation == eRotation.eRollRotationby90 || prev.Rotation == eRotation.eRollRotationby270)
        {
          m_orientation = m_orientation == eOrientation.Portrait ? eOrientation.Landscape : eOrientation.Portrait;
        }
        else if (prev.Rotation == eRotation.eRollRotationAutorotate)
        {
          if (mayor - rollWidth < 0.001)
          {
            if (m_orientation == eOrientation.Portrait)
              prev.RotateByAutorotate = true;
            m_orientation = eOrientation.Landscape;
          }
          else
          {
            if (m_orientation == eOrientation.Landscape)
              prev.RotateByAutorotate = true;
            m_orientation = eOrientation.Portrait;
          }
        }
      }
      else if (m_formatFromDriver == FileFormat.PDF)
      {
        // PDF ignores the reported orientation and works from the paper aspect: 90 or 270 makes a
        // tall page landscape, no rotation or 180 keeps a tall page portrait, and autorotate flags
        // a rotation when its choice differs from the aspect.
        if (prev.Rotation == eRotation.eRollRotationby90 || prev.Rotation == eRotation.eRollRotationby270)
        {
          m_orientation = m_paperWidth < m_paperHeight ? eOrientation.Landscape : eOrientation.Portrait;
        }
        else if (prev.Rotation == eRotation.eRollNoRotation || prev.Rotation == eRotation.eRollRotationby180)
        {
          m_orientation = m_paperWidth < m_paperHeight ? eOrientation.Portrait : eOrientation.Landscape;
        }
        else if (prev.Rotation == eRotation.eRollRotationAutorotate)
        {
          if (mayor - rollWidth < 0.001)
          {
            if (m_paperWidth < m_paperHeight)
              prev.RotateByAutorotate = true;
            m_orientation = eOrientation.Landscape;
          }
          else
          {
            if (m_paperWidth >= m_paperHeight)
              prev.RotateByAutorotate = true;
            m_orientation = eOrientation.Portrait;
          }
        }
      }
      else if (m_formatFromDriver == FileFormat.PCL3 || m_formatFromDriver == FileFormat.HPGL2)
      {
        // PCL3 and HPGL2 recompute only for autorotate, or for avoid-clipping on a landscape job,
        // using the same fit test as above.
        if (prev.Rotation == eRotation.eRollRotationAutorotate || (prev.Rotation == eRotation.eRollRotationAvoidClipping && m_orientation == eOrientation.Landscape))
        {
          m_orientation = mayor - rollWidth > 0.001 ? eOrientation.Portrait : eOrientation.Landscape;
        }
      }

      // Swaps when the page is landscape on V3, or on V4 other than PCL3 and PDF; when a PDF is
      // rotated 90 or 270; or when a PDF autorotate flagged a rotation. m_orientation itself is
      // not changed here.
      if ((m_orientation == eOrientation.Landscape && (m_driverType == AppLibrary.eDriverType.V3 || (m_driverType == AppLibrary.eDriverType.V4 && m_formatFromDriver != FileFormat.PCL3 && m_formatFromDriver != FileFormat.PDF))) ||
          ((prev.Rotation == eRotation.eRollRotationby270 || prev.Rotation == eRotation.eRollRotationby90) && m_formatFromDriver == FileFormat.PDF) ||
          ((prev.Rotation == eRotation.eRollRotationAutorotate && m_formatFromDriver == FileFormat.PDF) && prev.RotateByAutorotate)
      )
      {
        double aux = m_paperHeight;
        m_paperHeight = m_paperWidth;
        m_paperWidth = aux;
        prev.PaperHeight = m_paperHeight;
        prev.PaperWidth = m_paperWidth;
        /* Tamaño del papel */
        string strUnits = prev.Units == Units.Millimeters ? "STR_MM_LITERAL" : "STR_INCHES";
        prev.PageSize = string.Format("{0:0.0} x {1:0.0} {2}", m_paperWidth, m_paperHeight, ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeString(strUnits));
      }
    }

    /// <summary>
    /// Queries the printer at m_HostNameAddress for its loaded media, by the first lookup name and
    /// then, if that returns nothing, the second. With a result, Roll.Width becomes MediaWidth /
    /// 1000 * SCALE_FACTOR, e.g. 914400 gives 914.4 * SCALE_FACTOR, replacing the roll-size
    /// selection; with none, Roll.Width is left alone.
    /// </summary>
    private void LoadMedias()
    {
      PreviewVM prev = (PreviewVM)DataContext;
      MediaPathStatus mediaPathStatus = null;
      mediaPathStatus = CommonHelper.GetMediaLoadedWithMaximumWidth(m_HostNameAddress, "LEDMCapPrinter");
      if (mediaPathStatus == null)
        mediaPathStatus = CommonHelper.GetMediaLoadedWithMaximumWidth(m_HostNameAddress, "SNMPCapPrinter");

      if (mediaPathStatus != null)
      {
        double newWidthMedia = mediaPathStatus.MediaWidth / (1000*CONSTANTS.MM_TO_INCHES);
        prev.Roll.Width = newWidthMedia * CONSTANTS.MM_TO_INCHES * CONSTANTS.SCALE_FACTOR;
        // The intermediate MediaWidth / (1000 * MM_TO_INCHES) is only formatted with two decimals
        // for the log.
        string aux = string.Format("{0:0.00}", newWidthMedia);
        ServiceLocator.GetService<Services.Log.ILogger>().WriteInfo("Setting Roll loaded Width in: " + aux + " inches");
        // Moves the first image to the alignment for the new width and recomputes clipping and
        // margins.
        if (prev.Roll.Children.Count > 0)
        {
          double newAlignment = prev.CalculateAlignmentOnRoll(prev.Roll.Children[0].Width);
          prev.Roll.Children[0].X = newAlignment;
          prev.CalculateClippingsAndMargins();
        }
      }
    }
    #endregion

    #region Load File

    /// <summary>
    /// Copies the job into DIRECTORY_COPIES, overwriting an earlier copy of the same name, and
    /// renders from the copy.
    /// </summary>
    private void ShowXPSFile(string filename)
    {
      string line = string.Format("Converting file {0} of type XPS to image file.", filename);
      ServiceLocator.GetService<Services.Log.ILogger>().WriteInfo(line);
      string filenameWithoutPath = Path.GetFileName(filename);
      string newFilename = CONSTANTS.DIRECTORY_COPIES + filenameWithoutPath;
      System.IO.File.Copy(filename, newFilename, true);
      xpsToBmp(newFilename);
    }
    

    /// <summary>
    /// Renders each fixed page to a 96-dpi JPEG named Salida_{page}_0.jpg, pages counted from 0,
    /// then lists and loads the images. The whole body runs through Dispatcher.Invoke because WPF
    /// visuals and RenderTargetBitmap need an STA thread such as the UI thread, so the UI is busy
    /// and the calling worker waits while pages render.
    /// </summary>
    public void xpsToBmp(string xpsFile)
    {
      try
      {
        Dispatcher.Invoke(new Action(delegate()
        {
          XpsDocument doc = new XpsDocument(xpsFile, FileAccess.Read);
          FixedDocumentSequence fds = doc.GetFixedDocumentSequence();

          string tempPath = CONSTANTS.DIRECTORY_COPIES;
          for (int i = 0; i < fds.DocumentPaginator.PageCount; i++)
          {
            DocumentPage dPage = fds.DocumentPaginator.GetPage(i);

            // At 96 dpi one device-independent unit is one pixel, so a page of 816 by 1056 units
            // gives an 816 by 1056 bitmap; the casts drop fractions.
            RenderTargetBitmap target = new RenderTargetBitmap((int)dPage.Size.Width, (int)dPage.Size.Height, 96, 96, PixelFormats.Default);
            target.Render(dPage.Visual);

            string sndFilename = "Salida_" + i.ToString() + "_0.jpg";

            BitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(target));
            using (FileStream fs = new FileStream(tempPath + sndFilename, FileMode.Create))
            {
              encoder.Save(fs);
            }
          }
          // Closes the package after all pages are written; an exception before this point goes
          // straight to the message box and skips it.
          doc.Close();

          PreviewVM prev = (PreviewVM)DataContext;
          // The 0 passed here matches the first index in these file names, while the Ghostscript
          // path, whose names start at 1, passes 1.
          CommonHelper.UpdateImagesList(prev, tempPath, ".jpg", 0, false, this.m_numberOfCopies, this.m_numberOfPages, false, this.m_driverType);
          DoPostProcessImage(prev);
        }));
      }
      catch (Exception exception)
      {
        MessageBox.Show(exception.Message);
      }
    }

    /// <summary>
    /// Runs on the converter worker: starts the external converter asking for a 1500x1500 TIFF
    /// thumbnail of the job, waits for it to exit, and on exit code 0 lists the .tif files and
    /// loads them on the UI thread. A non-zero exit code or any exception is logged and shown in a
    /// message box.
    /// </summary>
    private void ShowHPGL2File(string filename)
    {
      try
      {
        string line = string.Format("Converting file {0} of type HPGL2 or PCL3 to image file.", filename);
        ServiceLocator.GetService<Services.Log.ILogger>().WriteInfo(line);
        // The converter is started by bare file name with UseShellExecute off, so the process
        // current directory is pointed at its folder first; this changes the current directory for
        // the whole process.
        System.IO.Directory.SetCurrentDirectory(CONSTANTS.DIRECTORY_NAME + @"\AnalyzerShell");
        var filenameWithoutPath = Path.GetFileName(filename);
        var path = CONSTANTS.DIRECTORY_COPIES;

        // On Windows both paths get forward slashes before they go on the command line.
        if (Path.DirectorySeparatorChar == '\\')
        {
          path = path.Replace("\\", "/");  
          filename = filename.Replace("\\", "/");  
        }
        
        var proc = new Process();
        // Quotes are stripped from both paths and each path is wrapped in quotes, so a space in a
        // path splits no argument and a path cannot end its quote early.
        var startinfo = new ProcessStartInfo
                        {
                          FileName = "analyzerShell.exe",
                          Arguments = "--thumbnail=1500x1500 --thumbnail-format=TIFF --output-dir=\"" + path.Replace("\"", string.Empty) + "\" \"" + filename.Replace("\"", string.Empty) + "\"",
                          UseShellExecute = false,
                          CreateNoWindow = true,
                        };
        proc.StartInfo = startinfo;
        proc.Start();
        // WaitForExit blocks only this worker thread, not the UI, until the converter ends.
        proc.WaitForExit();
        if (proc.ExitCode == 0)
        {
          this.Dispatcher.Invoke(new System.Action(delegate()
          {
            PreviewVM prev = (PreviewVM)this.DataContext;
            string temPath = CONSTANTS.DIRECTORY_COPIES;
            // Only HPGL2 and PCL3 reach this path, so the flag passed here works out to
            // !CopiesDoneByPrinter.
            CommonHelper.UpdateImagesList(prev, temPath, ".tif", 0, 
                                          ((m_formatFromDriver == FileFormat.PS && m_driverType == AppLibrary.eDriverType.V3) || !prev.CopiesDoneByPrinter), 
                                          m_numberOfCopies, m_numberOfPages, false, this.m_driverType);
            DoPostProcessImage(prev);
          }));
        }
        else
        {
          line = string.Format("Exit code {0} in analyzerShell.", proc.ExitCode);
          ServiceLocator.GetService<Services.Log.ILogger>().WriteError(line);
          MessageBox.Show(ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeString("STR_MESSAGE_ERROR_IN_GOYASHELL"));
        }
      }
      catch (Exception exception)
      {
        string err = string.Format("Exception {0} with message {1}.", exception.GetType().ToString(), exception.Message);
        ServiceLocator.GetService<Services.Log.ILogger>().WriteError(err);
        MessageBox.Show(exception.Message);
      }
    }

    /// <summary>
    /// Runs on the Ghostscript worker: reads the paper size on the UI thread, copies the job to
    /// DIRECTORY_COPIES and has Ghostscript write every page as a 96-dpi JPEG, then lists and loads
    /// the images on the UI thread. A Ghostscript failure is logged and shown, but the image list
    /// is still refreshed from whatever files exist.
    /// </summary>
    private void ShowPSFile(string filename)
    {
      string line = string.Format("Converting file {0} of type PS or PDF to image file.", filename);
      ServiceLocator.GetService<Services.Log.ILogger>().WriteInfo(line);

      int paperWidth = 0;
      int paperHeight = 0;
      // Dispatcher.Invoke is synchronous, so paperWidth and paperHeight are set before the
      // settings below read them.
      this.Dispatcher.Invoke(new Action(delegate()
      {
        // Gives whole millimetres: in inch mode multiplying by MM_TO_INCHES undoes the division
        // done in UpdatePaperSize, and the cast truncates, so 210.7 becomes 210.
        double toMillimetres = ((PreviewVM)this.DataContext).Units == Units.Inches ? CONSTANTS.MM_TO_INCHES : 1;
        paperWidth = (int)(this.m_paperWidth * toMillimetres);
        paperHeight = (int)(this.m_paperHeight * toMillimetres);
      }));

      GhostscriptSettings settings = new GhostscriptSettings();
      settings.Page.AllPages = true;
      var pageSize = new GhostscriptPageSize();
      pageSize.Manual = new System.Drawing.Size(paperWidth, paperHeight);
      settings.Size = pageSize;
      settings.Device = GhostscriptDevices.jpeg;
      settings.Resolution = new System.Drawing.Size(96, 96);
      string sndFilename = System.IO.Path.GetFileName(filename);
      string newFilename = CONSTANTS.DIRECTORY_COPIES + sndFilename;
      // Ghostscript replaces %d with the page number counted from 1, which pairs with the 1 passed
      // to UpdateImagesList below.
      string tempFilename = CONSTANTS.DIRECTORY_COPIES + @"salida_%d_0.jpg";
      string tempPath = CONSTANTS.DIRECTORY_COPIES;

      System.IO.File.Copy(filename, newFilename, true);
      try
      {
        GhostscriptWrapper.GenerateOutput(newFilename, tempFilename, settings);
      }
      catch (Exception exception)
      {
        line = string.Format("Exception {0} with message {1}.", exception.GetType().ToString(), exception.Message);
        ServiceLocator.GetService<Services.Log.ILogger>().WriteError(line);
        MessageBox.Show("Error en Ghostscripsharp -> " + exception.Message);
      }

      this.Dispatcher.Invoke(new System.Action(delegate()
      {
        PreviewVM prev = (PreviewVM)this.DataContext;
        // The flag is true for PS from a V3 driver or when CopiesDoneByPrinter is false; the final
        // true differs from the XPS and external-converter paths.
        CommonHelper.UpdateImagesList(prev, tempPath, ".jpg", 1,
                                          ((m_formatFromDriver == FileFormat.PS && m_driverType == AppLibrary.eDriverType.V3) || !prev.CopiesDoneByPrinter),
                                          m_numberOfCopies, m_numberOfPages, true, this.m_driverType);
        DoPostProcessImage(prev);
      }));
    }

    #endregion

    #region ButtonEvents
    /// <summary>
    /// Pan, zoom-in and zoom-out act as one exclusive group: the clicked tool shows its pressed
    /// image and the other two go back to normal. Images are looked up as resources from the
    /// sender.
    /// </summary>
    private void Pan_Click(object sender, RoutedEventArgs e)
    {
      m_panSelected = SelectedImage.Pressed;
      PanImage.Source = (ImageSource)((FrameworkElement)(sender as LockableToggleButton)).FindResource("DefaultWindowsPanPressedImage");

      m_zoomInSelected = SelectedImage.Normal;
      ZoomInImage.Source = (ImageSource)((FrameworkElement)(sender as LockableToggleButton)).FindResource("DefaultWindowsZoomInImage");

      m_zoomOutSelected = SelectedImage.Normal;
      ZoomOutImage.Source = (ImageSource)((FrameworkElement)(sender as LockableToggleButton)).FindResource("DefaultWindowsZoomOutImage");
    }

    /// <summary>
    /// Shows the hover image even while pressed; the state turns to Hover only when not pressed, so
    /// MouseLeave can restore the pressed image.
    /// </summary>
    private void Pan_MouseEnter(object sender, MouseEventArgs e)
    {
      (sender as Image).Source = (ImageSource)(sender as Image).FindResource("DefaultWindowsPanHoverImage");
      if( m_panSelected != SelectedImage.Pressed )
      {
        m_panSelected = SelectedImage.Hover;
      }
    }

    /// <summary>
    /// Restores the pressed image when pan is the active tool, otherwise the normal one.
    /// </summary>
    private void Pan_MouseLeave(object sender, MouseEventArgs e)
    {
      Image pan = sender as Image;
      if( m_panSelected != SelectedImage.Pressed )
      {
        pan.Source = (ImageSource)pan.FindResource("DefaultWindowsPanImage");
        m_panSelected = SelectedImage.Normal;
      }
      else
      {
        pan.Source = (ImageSource)pan.FindResource("DefaultWindowsPanPressedImage");
        m_panSelected = SelectedImage.Pressed;
      }
    }

    // ***************************************************************
    private void ZoomOut_Click(object sender, RoutedEventArgs e)
    {
      // Same exclusive-group update as Pan_Click, with zoom-out pressed.
      RadioButton zoomOut = sender as RadioButton;
      m_zoomOutSelected = SelectedImage.Pressed;
      ZoomOutImage.Source = (ImageSource)zoomOut.FindResource("DefaultWindowsZoomOutPressedImage");

      m_zoomInSelected = SelectedImage.Normal;
      ZoomInImage.Source = (ImageSource)zoomOut.FindResource("DefaultWindowsZoomInImage");

      m_panSelected = SelectedImage.Normal;
      PanImage.Source = (ImageSource)zoomOut.FindResource("DefaultWindowsPanImage");
    }

    /// <summary>
    /// Hover image always; state becomes Hover only when zoom-out is not the active tool.
    /// </summary>
    private void ZoomOut_MouseEnter(object sender, MouseEventArgs e)
    {
      (sender as Image).Source = (ImageSource)(sender as Image).FindResource("DefaultWindowsZoomOutHoverImage");
      if (m_zoomOutSelected != SelectedImage.Pressed)
      {
        m_zoomOutSelected = SelectedImage.Hover;
      }
    }

    /// <summary>
    /// Restores pressed or normal image depending on whether zoom-out is active.
    /// </summary>
    private void ZoomOut_MouseLeave(object sender, MouseEventArgs e)
    {
      Image zoomOut = sender as Image;
      if (m_zoomOutSelected != SelectedImage.Pressed)
      {
        zoomOut.Source = (ImageSource)zoomOut.FindResource("DefaultWindowsZoomOutImage");
        m_zoomOutSelected = SelectedImage.Normal;
      }
      else
      {
        zoomOut.Source = (ImageSource)zoomOut.FindResource("DefaultWindowsZoomOutPressedImage");
        m_zoomOutSelected = SelectedImage.Pressed;
      }
    }
    // ***************************************************************
    private void ZoomIn_Click(object sender, RoutedEventArgs e)
    {
      // Same exclusive-group update as Pan_Click, with zoom-in pressed.
      RadioButton zoomIn = sender as RadioButton;
      m_zoomInSelected = SelectedImage.Pressed;
      ZoomInImage.Source = (ImageSource)zoomIn.FindResource("DefaultWindowsZoomInPressedImage");

      m_zoomOutSelected = SelectedImage.Normal;
      ZoomOutImage.Source = (ImageSource)zoomIn.FindResource("DefaultWindowsZoomOutImage");

      m_panSelected = SelectedImage.Normal;
      PanImage.Source = (ImageSource)zoomIn.FindResource("DefaultWindowsPanImage");
    }

    /// <summary>
    /// Hover image always; state becomes Hover only when zoom-in is not the active tool.
    /// </summary>
    private void ZoomIn_MouseEnter(object sender, MouseEventArgs e)
    {
      (sender as Image).Source = (ImageSource)(sender as Image).FindResource("DefaultWindowsZoomInHoverImage");
      if (m_zoomInSelected != SelectedImage.Pressed)
      {
        m_zoomInSelected = SelectedImage.Hover;
      }
    }

    /// <summary>
    /// Restores pressed or normal image depending on whether zoom-in is active.
    /// </summary>
    private void ZoomIn_MouseLeave(object sender, MouseEventArgs e)
    {
      Image zoomIn = sender as Image;
      if (m_zoomInSelected != SelectedImage.Pressed)
      {
        zoomIn.Source = (ImageSource)zoomIn.FindResource("DefaultWindowsZoomInImage");
        m_zoomInSelected = SelectedImage.Normal;
      }
      else
      {
        zoomIn.Source = (ImageSource)zoomIn.FindResource("DefaultWindowsZoomInPressedImage");
        m_zoomInSelected = SelectedImage.Pressed;
      }
    }
    // ***************************************************************

    private void PreviousPageButton_Click(object sender, RoutedEventArgs e)
    {
      // Sets arrow images after a previous-page click: previous turns disabled once CurrentItem is
      // at most 2, and next is normal while CurrentItem does not exceed Images.Count. With three
      // images and CurrentItem 2, previous shows disabled and next normal.
      Button button = sender as Button;

      m_previousSelected = SelectedImage.Pressed;
      PreviousPageImage.Source = (ImageSource)button.FindResource("DefaultWindowsLeftArrowPressedImage");

      PreviewVM prev = (PreviewVM)DataContext;
      if (prev != null && prev.CurrentItem <= 2)
      {
        m_previousSelected = SelectedImage.Disabled;
        PreviousPageImage.Source = (ImageSource)button.FindResource("DefaultWindowsLeftArrowDisabledImage");
      }

      if (prev != null && prev.CurrentItem <= prev.Images.Count)
      {
        m_nextSelected = SelectedImage.Normal;
        NextPageImage.Source = (ImageSource)button.FindResource("DefaultWindowsRightArrowImage");
      }
      else
      {
        m_nextSelected = SelectedImage.Disabled;
        NextPageImage.Source = (ImageSource)button.FindResource("DefaultWindowsRightArrowDisabledImage");
      }
    }

    /// <summary>
    /// A disabled arrow ignores hover; otherwise the hover image shows and a Pressed state is kept.
    /// </summary>
    private void PreviousPageButton_MouseEnter(object sender, MouseEventArgs e)
    {
      Image previousPage = sender as Image;

      if( m_previousSelected == SelectedImage.Disabled )
      {
        return;
      }

      previousPage.Source = (ImageSource)previousPage.FindResource("DefaultWindowsLeftArrowHoverImage");
      if ( m_previousSelected != SelectedImage.Pressed )
      {
        m_previousSelected = SelectedImage.Hover;
      }
    }

    /// <summary>
    /// On leaving a pressed previous arrow, the next arrow is also brought in line with
    /// IsPreviewNextButtonEnabled.
    /// </summary>
    private void PreviousPageButton_MouseLeave(object sender, MouseEventArgs e)
    {
      Image previousPage = sender as Image;

      if (m_previousSelected == SelectedImage.Disabled)
      {
        return;
      }

      if (m_previousSelected != SelectedImage.Pressed)
      {
        previousPage.Source = (ImageSource)previousPage.FindResource("DefaultWindowsLeftArrowImage");
        m_previousSelected = SelectedImage.Normal;
      }
      else
      {
        previousPage.Source = (ImageSource)previousPage.FindResource("DefaultWindowsLeftArrowPressedImage");
        m_previousSelected = SelectedImage.Pressed;

        PreviewVM prev = (PreviewVM)DataContext;
        if( prev != null && prev.IsPreviewNextButtonEnabled )
        {
          NextPageImage.Source = (ImageSource)previousPage.FindResource("DefaultWindowsRightArrowImage");
          m_nextSelected = SelectedImage.Normal;
        }
        else
        {
          NextPageImage.Source = (ImageSource)previousPage.FindResource("DefaultWindowsRightArrowDisabledImage");
          m_nextSelected = SelectedImage.Disabled;
        }
      }
    }

    // **************************************************
    private void NextPageButton_Click(object sender, RoutedEventArgs e)
    {
      // Next turns disabled once CurrentItem reaches Images.Count - 1, and previous is normal from
      // CurrentItem 1 upward. With four images and CurrentItem 3, next shows disabled and previous
      // normal.
      Button button = sender as Button;
      m_nextSelected = SelectedImage.Pressed;
      NextPageImage.Source = (ImageSource)button.FindResource("DefaultWindowsRightArrowPressedImage");

      PreviewVM prev = (PreviewVM)DataContext;
      if (prev != null && prev.CurrentItem >= prev.Images.Count - 1)
      {
        m_nextSelected = SelectedImage.Disabled;
        NextPageImage.Source = (ImageSource)button.FindResource("DefaultWindowsRightArrowDisabledImage");
      }

      if (prev != null && prev.CurrentItem >= 1)
      {
        m_previousSelected = SelectedImage.Normal;
        PreviousPageImage.Source = (ImageSource)button.FindResource("DefaultWindowsLeftArrowImage");
      }
      else
      {
        m_previousSelected = SelectedImage.Disabled;
        PreviousPageImage.Source = (ImageSource)button.FindResource("DefaultWindowsLeftArrowDisabledImage");
      }
    }

    /// <summary>
    /// A disabled arrow ignores hover; otherwise the hover image shows and a Pressed state is kept.
    /// </summary>
    private void NextPageButton_MouseEnter(object sender, MouseEventArgs e)
    {
      Image nextPage = sender as Image;

      if( m_nextSelected == SelectedImage.Disabled )
      {
        return;
      }

      nextPage.Source = (ImageSource)nextPage.FindResource("DefaultWindowsRightArrowHoverImage");
      if ( m_nextSelected != SelectedImage.Pressed )
      {
        m_nextSelected = SelectedImage.Hover;
      }
    }

    /// <summary>
    /// On leaving a pressed next arrow, the previous arrow is also brought in line with
    /// IsPreviewPreviousButtonEnabled.
    /// </summary>
    private void NextPageButton_MouseLeave(object sender, MouseEventArgs e)
    {
      Image nextPage = sender as Image;

      if (m_nextSelected == SelectedImage.Disabled)
      {
        return;
      }

      if (m_nextSelected != SelectedImage.Pressed)
      {
        nextPage.Source = (ImageSource)nextPage.FindResource("DefaultWindowsRightArrowImage");
        m_nextSelected = SelectedImage.Normal;
      }
      else
      {
        nextPage.Source = (ImageSource)nextPage.FindResource("DefaultWindowsRightArrowPressedImage");
        m_nextSelected = SelectedImage.Pressed;

        PreviewVM prev = (PreviewVM)DataContext;
        if ( prev != null && prev.IsPreviewPreviousButtonEnabled )
        {
          PreviousPageImage.Source = (ImageSource)nextPage.FindResource("DefaultWindowsLeftArrowImage");
          m_previousSelected = SelectedImage.Normal;
        }
        else
        {
          PreviousPageImage.Source = (ImageSource)nextPage.FindResource("DefaultWindowsLeftArrowDisabledImage");
          m_previousSelected = SelectedImage.Disabled;
        }
      }
    }

    /// <summary>
    /// Runs on the UI thread after a conversion: orders the image list, optionally crops blank top
    /// and bottom areas, shows the first page with the rotation from the PDL, and sets both arrow
    /// states. With no images it skips loading but still refreshes arrows, cutting lines, cutters
    /// and page number.
    /// </summary>
    private void DoPostProcessImage(PreviewVM prev)
    {
      if( prev.Images.Count > 0)
      {
        string line = string.Format("Loading image in preview.");
        ServiceLocator.GetService<Services.Log.ILogger>().WriteInfo(line);
          
        if( prev.FirstPageOnTopValue )
        {
          // Es necesario invertir la lista puesto que en la primera página no tenemos conocimiento de es primera hasta
          // la última imagen, porque no existe mucha comunicación con el impreso (solo consultas puntuales)
          if ( !(this.m_formatFromDriver == FileFormat.PCL3 && this.m_driverType == AppLibrary.eDriverType.V3) )
          {
            // Skipped for PCL3 from a V3 driver, where the list keeps the order UpdateImagesList
            // produced.
            prev.Images.Reverse();
            line = string.Format("Reversing the elements in the images collection so the driver is not able to do it.");
            ServiceLocator.GetService<Services.Log.ILogger>().WriteInfo(line);
          }
        }

        // Computed once and used for cropping, page-size calculation and loading, so all three
        // agree.
        int rotation = prev.CalculateRotationFromPDL();

        if (prev.RemoveBlankAreas)
        {
          for (int i = 0; i < prev.Images.Count; i++)
          {
            CommonHelper.CropImagesWithRemoveTopBottomBlankAreas(prev.Images[i], rotation);
          }

          // The page size is recomputed from image 0 only.
          prev.CalculatePageSizeInRemoveBlankAreas(0, rotation);
        }
        
        // Pages are counted from 1, the scale the arrow click handlers compare against.
        prev.CurrentItem = 1;
        prev.LoadImageToPreview(rotation);
        prev.IsPreviewPreviousButtonEnabled = false;
      }

      // Next is enabled only with two or more images; with fewer, the next arrow keeps its current
      // image.
      prev.IsPreviewNextButtonEnabled = prev.Images.Count > 1;
      if ( prev.Images.Count > 1 )
      {
        m_nextSelected = SelectedImage.Normal;
        NextPageImage.Source = (ImageSource)NextPageImage.FindResource("DefaultWindowsRightArrowImage");
      }

      prev.UpdateCuttingLines();
      prev.UpdateCutters();
      prev.UpdatePageNumber();
    }

    #endregion

    #region BackgroundWorker

    /// <summary>
    /// Logs only; it fires when the reader loop ends by END, a closed pipe or an exception.
    /// </summary>
    private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      string line = string.Format("Reading from pipe finalized.");
      ServiceLocator.GetService<Services.Log.ILogger>().WriteInfo(line);
    }

    /// <summary>
    /// Asks the pipe server for its messages; Flush pushes the text out of the StreamWriter buffer
    /// onto the pipe. worker_DoWork calls it again whenever the pipe cannot be both read and
    /// written.
    /// </summary>
    public void GiveMe()
    {
      ServiceLocator.GetService<Services.Log.ILogger>().WriteInfo("Writing in pipe");
      writer.Write("GIVEME");
      writer.Flush();
    }

    /// <summary>
    /// Cuts the message at the first double NUL and returns the text after its first colon:
    /// "SCALE:100" followed by NULs returns "100", and a message without a colon returns an empty
    /// string.
    /// </summary>
    private string GetInfoFromPipe(string line)
    {
      int i = line.IndexOf("\0\0");
      string toReturn = line.Substring(0, i);

      string aux = string.Format("Reading from pipe the string {0}.", toReturn);
      ServiceLocator.GetService<Services.Log.ILogger>().WriteInfo(aux);

      i = toReturn.IndexOf(':');
      string temp = string.Empty;
      if (i >= 0)
      {
        temp = toReturn.Substring(i + 1);
      }
      return temp;
    }

    /// <summary>
    /// Parses "widthxheight", split at the first 'x', where each part over 1000 is the size in
    /// millimetres: "210000x297000" gives 210 by 297 in millimetre mode, or each divided by
    /// MM_TO_INCHES in inch mode. Number parse errors are swallowed and keep the previous size; a
    /// line without 'x' throws from Substring before the try, into the caller.
    /// </summary>
    public void UpdatePaperSize(string line)
    {
      int xPos = line.IndexOf('x');
      string height = line.Substring(xPos + 1);
      string widht = line.Substring(0, xPos);

      try
      {
        PreviewVM prev = (PreviewVM)DataContext;

        if (prev.Units == Units.Millimeters)
        {
          // En milimetros lo dejamos igual
          m_paperHeight = (Convert.ToDouble(height) / 1000);
          m_paperWidth = (Convert.ToDouble(widht) / 1000);
        }
        else
        {
          m_paperHeight = (Convert.ToDouble(height) / 1000) / CONSTANTS.MM_TO_INCHES;
          m_paperWidth = (Convert.ToDouble(widht) / 1000) / CONSTANTS.MM_TO_INCHES;
        }

        if (prev != null)
        {
          prev.PaperHeight = m_paperHeight;
          prev.PaperWidth = m_paperWidth;
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Text that is not an integer leaves m_numberOfCopies unchanged.
    /// </summary>
    public void UpdateCopies(string line)
    {
      try
      {
        m_numberOfCopies = Convert.ToInt32(line);
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Text that is not an integer leaves m_numberOfPages unchanged.
    /// </summary>
    public void UpdateTotalPages(string line)
    {
      try
      {
        m_numberOfPages = Convert.ToInt32(line);
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Maps layout names to numeric strings for Enum.TryParse, which reads a number as the
    /// underlying value: STANDARD gives 1, OVERSIZE 2, CLIPINSIDE 3, AUTOFIT and CROP both 4, and
    /// anything else, null or empty 0.
    /// </summary>
    private string ParseMarginsLayout(string line)
    {
      string toReturn = "0";
      if ( !string.IsNullOrEmpty(line) && line.Equals("STANDARD") )
      {
        toReturn = "1";
      }
      else if (!string.IsNullOrEmpty(line) && line.Equals("OVERSIZE"))
      {
        toReturn = "2";
      }
      else if (!string.IsNullOrEmpty(line) && line.Equals("CLIPINSIDE"))
      {
        toReturn = "3";
      }
      else if (!string.IsNullOrEmpty(line))
      {
        if (line.Equals("AUTOFIT") || line.Equals("CROP"))
        {
          toReturn = "4";
        }
      }
      return toReturn;
    }

    /// <summary>
    /// Keeps the width truncated to whole inches for the roll filter, so 44.9 becomes 44, and sizes
    /// the printer drawing in the preview control from the full value with the same MM_TO_INCHES
    /// and SCALE_FACTOR scaling as the roll widths, then turns on fitting and relayouts.
    /// </summary>
    private void UpdatePrinterWidth(double inches)
    {
      string aux = string.Format("Updating Printer Width in {0} inches.", inches);
      ServiceLocator.GetService<Services.Log.ILogger>().WriteInfo(aux);

      m_printerWidth = (int)inches;

      NewPreviewControl.PrinterWidth = ((inches * CONSTANTS.MM_TO_INCHES) + 25.0) * CONSTANTS.SCALE_FACTOR;
      NewPreviewControl.PrinterPlatenWidth = inches * CONSTANTS.MM_TO_INCHES * CONSTANTS.SCALE_FACTOR;
      NewPreviewControl.PrinterHeight = 14.0 * CONSTANTS.SCALE_FACTOR;
      NewPreviewControl.PrinterCoverHeight = 7.0 * CONSTANTS.SCALE_FACTOR;

      NewPreviewControl.PrinterFittedOnPreview = true;
      NewPreviewControl.RollFittedOnPreview = true;
      NewPreviewControl.ScreenFittedOnPreview = true;

      NewPreviewControl.UpdateLayout();
    }

    /// <summary>
    /// Reader loop on the pipe worker thread: after a 2-second pause it sends GIVEME, then treats
    /// each Read as one whole message, decoded with the system default code page. END loads the
    /// page on the UI thread and stops; a Read of 0 bytes, a closed pipe, also stops. Any exception
    /// ends the loop with a log entry and a message box.
    /// </summary>
    private void worker_DoWork(object sender, DoWorkEventArgs e)
    {
      try
      {
        Thread.Sleep(2000);
        buffer = new byte[CONSTANTS.BUFFER_SIZE];
        ServiceLocator.GetService<Services.Log.ILogger>().WriteInfo("Writing in pipe");
        writer.Write("GIVEME");
        writer.Flush();

        while (true)
        {
          // When either direction is unavailable, GIVEME is sent again instead of reading; the
          // loop has no delay between tries.
          if (client.CanRead && client.CanWrite)
          {
            Array.Clear(buffer, 0, CONSTANTS.BUFFER_SIZE);
            if (client.Read(buffer, 0, CONSTANTS.BUFFER_SIZE) == 0)
            {
              break;
            }
            string currentLine = System.Text.Encoding.Default.GetString(buffer);

            // The buffer was cleared, so the first double NUL marks the end of the message; a
            // message filling the whole buffer leaves none, and Substring then throws into the
            // catch.
            int i = currentLine.IndexOf("\0\0");
            string line = currentLine.Substring(0, i);

            string line3 = GetInfoFromPipe(currentLine);

            // END is matched on the cut text; LoadNewPage runs synchronously on the UI thread and
            // no later message is read.
            if (line.StartsWith("END"))
            {
              Dispatcher.Invoke(new Action(delegate()
              {
                LoadNewPage();
              }), DispatcherPriority.Render);
              break;
            }

            // Keys are matched by prefix on the raw text, so COPIES carries its colon to keep it
            // apart from COPIESDONEBYPRINTER; unknown keys are ignored.
            if (currentLine.StartsWith("JOBNAME"))
            {
              GetJobNameFromPipe(line3);
            }
            else if (currentLine.StartsWith("HOSTNAME"))
            {
              GetHostNameFromPipe(line3);
            }
            else if (currentLine.StartsWith("DRIVERNAME"))
            {
              GetDriverNameFromPipe(line3);
            }
            else if (currentLine.StartsWith("MAXPRINTERWIDTH"))
            {
              GetMaxPrinterWidthFromPipe(line3);
            }
            else if (currentLine.StartsWith("PDL"))
            {
              GetPDLFromPipe(line3);
            }
            else if (currentLine.StartsWith("SCALE"))
            {
              GetScaleFromPipe(line3);
            }
            else if (currentLine.StartsWith("PAPERSIZE"))
            {
              GetPaperSizeFromPipe(line3);
            }
            else if (currentLine.StartsWith("TOTALPAGES"))
            {
              GetTotalPagesFromPipe(line3);
            }
            else if (currentLine.StartsWith("ORIENTATION"))
            {
              GetOrientationFromPipe(line3);
            }
            else if (currentLine.StartsWith("JOBALIGNMENT"))
            {
              GetJobAlignmentFromPipe(line3);
            }
            else if (currentLine.StartsWith("PRINTQUALITY"))
            {
              GetPrintQualityFromPipe(line3);
            }
            else if (currentLine.StartsWith("MARGINSLAYOUT"))
            {
              GetMarginsLayoutFromPipe(line3);
            }
            else if (currentLine.StartsWith("MEDIATYPE"))
            {
              // Si encuentra '\0', entonces nos estamos refiriendo a un string unicode
              // Tenemos que leer lo que está en unicode y convertir los dos bytes a uno.
              if( line3.Contains('\0') )
              {
                // Decodes the buffer again as UTF-16 from a fixed byte offset, then cuts at the
                // first double NUL of the decoded text to get the media name.
                currentLine = System.Text.Encoding.Unicode.GetString(buffer, 10, 2038);
                i = currentLine.IndexOf("\0\0");
                line3 = currentLine.Substring(0, i);
                ServiceLocator.GetService<Services.Log.ILogger>().WriteInfo(line3);
              }

              GetMediaTypeFromPipe(line3);
            }
            else if (currentLine.StartsWith("PAPERSOURCE"))
            {
              GetPaperSourceFromPipe(line3);
            }
            else if (currentLine.StartsWith("CUTTER"))
            {
              GetCutterFromPipe(line3);
            }
            else if (currentLine.StartsWith("CUTTINGLINES"))
            {
              GetCuttingLinesFromPipe(line3);
            }
            else if (currentLine.StartsWith("COLLATE"))
            {
              GetCollateFromPipe(line3);
            }
            else if (currentLine.StartsWith("PAGEORDER"))
            {
              GetPageOrderFromPipe(line3);
            }
            else if (currentLine.StartsWith("ROTATION"))
            {
              GetRotationFromPipe(line3);
            }
            else if (currentLine.StartsWith("COLORMANAGEMENT"))
            {
              GetColorManagementFromPipe(line3);
            }
            else if (currentLine.StartsWith("RESOLUTION"))
            {
              GetResolutionFromPipe(line3);
            }
            else if (currentLine.StartsWith("REMOVEBLANKAREA"))
            {
              GetRemoveBlankAreaFromPipe(line3);
            }
            else if (currentLine.StartsWith("COLORMODE"))
            {
              GetColorModeFromPipe(line3);
            }
            else if (currentLine.StartsWith("DRIVERTYPE"))
            {
              GetDriverTypeFromPipe(line3);
            }
            else if (currentLine.StartsWith("COPIES:"))
            {
              GetCopiesFromPipe(line3);
            }
            else if( currentLine.StartsWith("COPIESDONEBYPRINTER") )
            {
              GetCopiesDoneByPrinterFromPipe(line3);
            }
            else if (currentLine.StartsWith("MARGINVALUE"))
            {
              GetMarginValueFromPipe(line3);
            }
            else if (currentLine.StartsWith("ISPASSTHROUGH"))
            {
              GetIsPassthroughFromPipe(line3);              
            }
            else if (currentLine.StartsWith("MIRROR"))
            {
              GetMirrorFromPipe(line3);
            }
            else if (currentLine.StartsWith("VTRIMMER"))
            {
              GetVTrimmerFromPipe(line3);
            }
            else if (currentLine.StartsWith("TEMPFILE"))
            {
              GetTempFileFromPipe(line3);
            }
          }
          else
          {
            GiveMe();
          }
        }
      }
      catch (Exception exception)
      {
        string err = string.Format("Exception in DoWork {0} with message {1}.", exception.GetType().ToString(), exception.Message);
        ServiceLocator.GetService<Services.Log.ILogger>().WriteError(err);
        MessageBox.Show("ERROR IN DoWork -> " + exception.Message);
      }
    }

    /// <summary>
    /// Every Get...FromPipe handler applies its value through Dispatcher.Invoke at Render priority;
    /// Invoke blocks the reader until the UI thread has run it, so values take effect in arrival
    /// order and the view model is only touched on the UI thread.
    /// </summary>
    private void GetJobNameFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        PreviewVM prev = (PreviewVM)this.DataContext;
        prev.Filename = line3;
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Stored for LoadMedias, which queries this host for the loaded media.
    /// </summary>
    private void GetHostNameFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        m_HostNameAddress = line3;
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// An empty name leaves the window title unchanged.
    /// </summary>
    private void GetDriverNameFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        if (!string.IsNullOrEmpty(line3))
        {
          this.Title = line3 + " " + ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeString("STR_PRINT_PREVIEW");
        }
      }), DispatcherPriority.Render);
    }

    private void GetMaxPrinterWidthFromPipe(string line3)
    {
      double inches = Convert.ToDouble(line3);

      this.Dispatcher.Invoke(new Action(delegate()
      {
        UpdatePrinterWidth(inches);
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Unrecognised names leave m_formatFromDriver as it was; PCL3 is matched by prefix, the others
    /// exactly.
    /// </summary>
    private void GetPDLFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        if (line3.Equals("PostScript"))
        {
          m_formatFromDriver = AppLibrary.FileFormat.PS;
        }
        else if (line3.Equals("HPGL2"))
        {
          m_formatFromDriver = AppLibrary.FileFormat.HPGL2;
        }
        else if (line3.StartsWith("PCL3"))
        {
          m_formatFromDriver = AppLibrary.FileFormat.PCL3;
        }
        else if (line3.Equals("PDF"))
        {
          m_formatFromDriver = AppLibrary.FileFormat.PDF;
        }
        else if (line3.Equals("XPS"))
        {
          m_formatFromDriver = AppLibrary.FileFormat.XPS;
        }
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Sets Scale to the value plus "%" and multiplies the stored paper size by ScalePercentage
    /// read right after. The outcome depends on order: a later PAPERSIZE replaces the scaled size,
    /// and a second SCALE multiplies again.
    /// </summary>
    private void GetScaleFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        PreviewVM prev = (PreviewVM)this.DataContext;
        prev.Scale = line3 + "%";
        m_paperHeight = m_paperHeight * prev.ScalePercentage;
        m_paperWidth = m_paperWidth * prev.ScalePercentage;
        prev.PaperHeight = m_paperHeight;
        prev.PaperWidth = m_paperWidth;
        /* Tamaño del papel */
        string strUnits = prev.Units == Units.Millimeters ? "STR_MM_LITERAL" : "STR_INCHES";
        prev.PageSize = string.Format("{0:0.0} x {1:0.0} {2}", m_paperWidth, m_paperHeight, ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeString(strUnits));
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Updates the stored sizes through UpdatePaperSize, then shows them with one decimal and the
    /// localized unit.
    /// </summary>
    private void GetPaperSizeFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        UpdatePaperSize(line3);
        PreviewVM prev = (PreviewVM)this.DataContext;
        /* Tamaño del papel */
        string strUnits = prev.Units == Units.Millimeters ? "STR_MM_LITERAL" : "STR_INCHES";
        prev.PageSize = string.Format("{0:0.0} x {1:0.0} {2}", m_paperWidth, m_paperHeight, ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeString(strUnits));
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Only stores the count for UpdateImagesList.
    /// </summary>
    private void GetTotalPagesFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        UpdateTotalPages(line3);
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// When the text does not parse, Enum.TryParse sets value to the enum's zero value, replacing
    /// the None initializer; the result becomes m_orientation and the localized Orientation text.
    /// </summary>
    private void GetOrientationFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        AppLibrary.eOrientation value = AppLibrary.eOrientation.None;
        try
        {
          Enum.TryParse<AppLibrary.eOrientation>(line3, out value);
        }
        catch (Exception)
        {
        }

        m_orientation = value;

        PreviewVM prev = (PreviewVM)this.DataContext;
        prev.Orientation = ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeOptionName("Orientation", value.ToString());
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Only the localized alignment text is stored; the zero value is used when parsing fails.
    /// </summary>
    private void GetJobAlignmentFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        AppLibrary.eJobAlignment value = AppLibrary.eJobAlignment.Left;
        try
        {
          Enum.TryParse<eJobAlignment>(line3, out value);
        }
        catch (Exception)
        {
        }

        PreviewVM prev = (PreviewVM)this.DataContext;
        prev.AlignmentOnRoll = ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeOptionName("JobAlignment", value.ToString());
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Only the localized print-quality text is stored.
    /// </summary>
    private void GetPrintQualityFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        AppLibrary.ePrintQuality value = AppLibrary.ePrintQuality.None;
        try
        {
          Enum.TryParse<AppLibrary.ePrintQuality>(line3, out value);
        }
        catch (Exception)
        {
        }

        PreviewVM prev = (PreviewVM)this.DataContext;
        prev.PrintQuality = ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeOptionName("PrintQuality", value.ToString());
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// The name is turned into a number by ParseMarginsLayout first, so OVERSIZE becomes the member
    /// with value 2; MarginsLayoutType decides whether LoadNewPage appends the margins suffix to
    /// PageSize.
    /// </summary>
    private void GetMarginsLayoutFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        string toParse = ParseMarginsLayout(line3);
        AppLibrary.eMarginsLayout value = AppLibrary.eMarginsLayout.None;
        try
        {
          Enum.TryParse<eMarginsLayout>(toParse, out value);
        }
        catch (Exception)
        {
        }

        PreviewVM prev = (PreviewVM)this.DataContext;
        prev.MarginsLayoutType = value;
        prev.MarginsLayout = ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeOptionName("MarginsLayout", value.ToString());
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// An empty media type shows the localized Auto option name.
    /// </summary>
    private void GetMediaTypeFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        PreviewVM prev = (PreviewVM)this.DataContext;

        prev.MediaType = string.IsNullOrEmpty(line3) ? ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeOptionName("MediaSource", "Auto") : line3.ToString();
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Only the localized media-source text is stored.
    /// </summary>
    private void GetPaperSourceFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        AppLibrary.eMediaSource value = AppLibrary.eMediaSource.NotAvailable;
        try
        {
          Enum.TryParse<eMediaSource>(line3, out value);
        }
        catch (Exception)
        {
        }

        PreviewVM prev = (PreviewVM)this.DataContext;
        prev.MediaSource = ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeOptionName("MediaSource", value.ToString());
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Only "1" turns the cutter on; the On/Off label comes from the Collate option names, and
    /// ShowHorizontalCutter follows the same flag.
    /// </summary>
    private void GetCutterFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        PreviewVM prev = (PreviewVM)this.DataContext;
        bool checked_one = !string.IsNullOrEmpty(line3) && line3.Equals("1");
        string isOnOff = checked_one ? "On" : "Off";
        if (prev != null)
        {
          prev.Cutter = ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeOptionName("Collate", isOnOff);
          prev.ShowHorizontalCutter = checked_one;
        }
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Only "1" shows cutting lines; an empty or other value hides them.
    /// </summary>
    private void GetCuttingLinesFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        PreviewVM prev = (PreviewVM)this.DataContext;
        bool checked_one = !string.IsNullOrEmpty(line3) && line3.Equals("1");
        if (prev != null)
        {
          prev.ShowCuttingLines = checked_one;
        }
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// The On/Off choice is made on the reader thread; only "1" counts as on.
    /// </summary>
    private void GetCollateFromPipe( string line3 )
    {
      string isOnOff = !string.IsNullOrEmpty(line3) && line3.Equals("1") ? "On" : "Off";
      this.Dispatcher.Invoke(new Action(delegate()
      {
        PreviewVM prev = (PreviewVM)this.DataContext;
        prev.CollateBool = isOnOff.Equals("On");
        prev.Collate = ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeOptionName("Collate", isOnOff);
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// FirstPageOnTopValue makes DoPostProcessImage reverse the page images.
    /// </summary>
    private void GetPageOrderFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        string isOnOff = !string.IsNullOrEmpty(line3) && line3.Equals("1") ? "On" : "Off";
        PreviewVM prev = (PreviewVM)this.DataContext;
        prev.FirstPageOnTopValue = isOnOff.Equals("On");
        prev.FirstPageOnTop = ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeOptionName("FirstPageOnTop", isOnOff);
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Read later by CalculateOrientationWithRotationAndPDL; text that does not parse becomes the
    /// enum's zero value.
    /// </summary>
    private void GetRotationFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        AppLibrary.eRotation value = AppLibrary.eRotation.eRollNoRotation;
        try
        {
          Enum.TryParse<AppLibrary.eRotation>(line3, out value);
        }
        catch (Exception)
        {
        }

        PreviewVM prev = (PreviewVM)this.DataContext;
        prev.Rotation = value;
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Only the localized color-management text is stored.
    /// </summary>
    private void GetColorManagementFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        AppLibrary.eRgb value = AppLibrary.eRgb.None;
        try
        {
          Enum.TryParse<AppLibrary.eRgb>(line3, out value);
        }
        catch (Exception)
        {
        }

        PreviewVM prev = (PreviewVM)this.DataContext;
        prev.ColorManagement = ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeOptionName("RGB", value.ToString());
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Text that is not an integer falls back to CONSTANTS.DEFAULT_RESOLUTION.
    /// </summary>
    private void GetResolutionFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        PreviewVM prev = (PreviewVM)this.DataContext;
        try
        {
          prev.Resolution = Convert.ToInt32(line3);
        }
        catch (Exception)
        {
          prev.Resolution = CONSTANTS.DEFAULT_RESOLUTION;
        }
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Only "1" enables it; DoPostProcessImage then crops each image.
    /// </summary>
    private void GetRemoveBlankAreaFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        PreviewVM prev = (PreviewVM)this.DataContext;
        int tmp = string.IsNullOrEmpty(line3) || !line3.Equals("1") ? 0 : 1;
        prev.RemoveBlankAreas = (tmp == 1);
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Stores both the enum, for the view model's logic, and its localized text.
    /// </summary>
    private void GetColorModeFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        AppLibrary.eColorMode value = AppLibrary.eColorMode.Invalid;
        try
        {
          Enum.TryParse<AppLibrary.eColorMode>(line3, out value);
        }
        catch (Exception)
        {
        }

        PreviewVM prev = (PreviewVM)this.DataContext;
        prev.ColorModeType = value;
        prev.ColorMode = ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeOptionName("COLORMODE", value.ToString());
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Decides the temp-file pattern in LoadNewPage, the size swap in the orientation step and the
    /// job-file deletion on close.
    /// </summary>
    private void GetDriverTypeFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        AppLibrary.eDriverType value = AppLibrary.eDriverType.Undefined;
        try
        {
          Enum.TryParse<AppLibrary.eDriverType>(line3, out value);
        }
        catch (Exception)
        {
        }

        m_driverType = value;
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// PageCopies gets the raw text even when it does not parse and m_numberOfCopies stays
    /// unchanged.
    /// </summary>
    private void GetCopiesFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        UpdateCopies(line3);

        PreviewVM prev = (PreviewVM)this.DataContext;
        prev.PageCopies = line3;
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Empty counts as yes; only a non-empty value other than "1" turns it off.
    /// </summary>
    private void GetCopiesDoneByPrinterFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        PreviewVM prev = (PreviewVM)this.DataContext;
        prev.CopiesDoneByPrinter = string.IsNullOrEmpty(line3) || line3.Equals("1");
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// An integer times SCALE_FACTOR; any text that is not an integer, including "2.5", falls back
    /// to 3.0 times SCALE_FACTOR.
    /// </summary>
    private void GetMarginValueFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        PreviewVM prev = (PreviewVM)this.DataContext;
        try
        {
          prev.PrinterMargin =  Convert.ToInt32(line3) * CONSTANTS.SCALE_FACTOR;
        }
        catch (Exception)
        {
          prev.PrinterMargin = 3.0 * CONSTANTS.SCALE_FACTOR;
        }
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Only "1" counts as passthrough; read by LoadNewPage when choosing the file pattern.
    /// </summary>
    private void GetIsPassthroughFromPipe(string line3)
    {
      bool ispassthrough = !string.IsNullOrEmpty(line3) && line3.Equals("1");
      this.Dispatcher.Invoke(new Action(delegate()
      {
        this.m_isPassthrough = ispassthrough;
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Horizontal and vertical mirror are exclusive here: at most one flag is true, and any other
    /// value clears both.
    /// </summary>
    private void GetMirrorFromPipe(string line3)
    {
      AppLibrary.eMirror mirror = AppLibrary.eMirror.None;
      this.Dispatcher.Invoke(new Action(delegate()
      {
        PreviewVM prev = (PreviewVM)this.DataContext;
        try
        {
          Enum.TryParse<AppLibrary.eMirror>(line3, out mirror);
        }
        catch (Exception)
        {
        }

        prev.ApplyMirror = mirror == AppLibrary.eMirror.HorizontalMirror;
        prev.ApplyVerticalMirror = mirror == AppLibrary.eMirror.VerticalMirror;
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Visibility needs an explicit "1" or "0", any other value hides the option, and ShowVTrimmer
    /// is on only for "1".
    /// </summary>
    private void GetVTrimmerFromPipe(string line3)
    {
      this.Dispatcher.Invoke(new Action(delegate()
      {
        PreviewVM prev = (PreviewVM)this.DataContext;
        bool checked_one = !string.IsNullOrEmpty(line3) && line3.Equals("1");
        string isOnOff = checked_one ? "On" : "Off";
        if (prev != null)
        {
          prev.VTrimmer = ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeOptionName("Collate", isOnOff);
          prev.VTrimmerVisibility = !string.IsNullOrEmpty(line3) && (line3.Equals("1") || line3.Equals("0"));
          prev.ShowVTrimmer = checked_one;
        }
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// With this set, LoadNewPage uses the path as given and skips the temp-directory search.
    /// </summary>
    private void GetTempFileFromPipe(string line3)
    {
        this.Dispatcher.Invoke(new Action(delegate()
      {
        m_filename = line3;
      }), DispatcherPriority.Render);
    }

    /// <summary>
    /// Converter worker bodies take the job path passed to RunWorkerAsync by LoadNewPage.
    /// </summary>
    private void Worker_goya_DoWork(object sender, DoWorkEventArgs e)
    {
      string filename = (string)e.Argument;
      ShowHPGL2File(filename);
    }

    /// <summary>
    /// XPS worker body.
    /// </summary>
    private void Worker_xps_DoWork(object sender, DoWorkEventArgs e)
    {
      string filename = (string)e.Argument;
      ShowXPSFile(filename);
    }

    /// <summary>
    /// Ghostscript worker body.
    /// </summary>
    private void Worker_ghostscript_DoWork(object sender, DoWorkEventArgs e)
    {
      string filename = (string)e.Argument;
      ShowPSFile(filename);
    }

    /// <summary>
    /// Marks startup done, makes sure DIRECTORY_COPIES exists for the converters, and connects the
    /// pipe on a worker so the UI stays responsive while Connect waits.
    /// </summary>
    private void CustomWindow_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        m_isAlreadyStarted = true;
        System.IO.Directory.CreateDirectory(CONSTANTS.DIRECTORY_COPIES);
        worker_pipe.DoWork += new DoWorkEventHandler(Worker_pipe_DoWork);
        worker_pipe.RunWorkerAsync();
      }
      catch (Exception exception)
      {
        string err = string.Format("Exception {0} with message {1} - when trying to connect pipe.", exception.GetType().ToString(), exception.Message);
        ServiceLocator.GetService<Services.Log.ILogger>().WriteError(err);
        MessageBox.Show(exception.Message);
      }
    }

    /// <summary>
    /// Connect has no timeout and waits until the server side of PrintPreviewPipe exists on this
    /// machine. m_isAlreadyStarted is then cleared, so closes are deferred until conversion ends,
    /// unless another process with this name is already running.
    /// </summary>
    private void Worker_pipe_DoWork(object sender, DoWorkEventArgs e)
    {
      try
      {
        client = new NamedPipeClientStream(".", "PrintPreviewPipe");
        client.Connect();

        m_isAlreadyStarted = false;
        Process currentProcess = Process.GetCurrentProcess();
        if( CommonHelper.IsProcessOpen("HostPreviewApp") && Process.GetProcessesByName(currentProcess.ProcessName).Length > 1 )
        {
          m_isAlreadyStarted = true;
        }

        ServiceLocator.GetService<Services.Log.ILogger>().WriteInfo("Connecting the pipe");
        // Reader and writer wrap the same pipe stream.
        reader = new StreamReader(client);
        writer = new StreamWriter(client);

        worker.WorkerReportsProgress = true;
        worker.DoWork += new DoWorkEventHandler(worker_DoWork);
        worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
        // The reader starts before the converter handlers below are attached; worker_DoWork waits
        // 2 seconds before its first request, and the converters only start from LoadNewPage after
        // END.
        worker.RunWorkerAsync();

        worker_goya.DoWork += new DoWorkEventHandler(Worker_goya_DoWork);
        worker_ghostscript.DoWork += new DoWorkEventHandler(Worker_ghostscript_DoWork);
        worker_xps.DoWork += new DoWorkEventHandler(Worker_xps_DoWork);

        worker_goya.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_goya_RunWorkerCompleted);
        worker_ghostscript.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_ghostscript_RunWorkerCompleted);
        worker_xps.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_xps_RunWorkerCompleted);
      }
      catch (Exception exception)
      {
        string line = string.Format("Exception {0} with message {1} - when trying to connect pipe.", exception.GetType().ToString(), exception.Message);
        ServiceLocator.GetService<Services.Log.ILogger>().WriteError(line);
        MessageBox.Show(exception.Message);
      }
    }

    /// <summary>
    /// Ends the loading phase: hides the progress bar, allows immediate close, and carries out a
    /// close requested during loading, exiting with m_exitCode, 0 after Print and 1 otherwise.
    /// </summary>
    private void Worker_xps_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      progressBar.Visibility = Visibility.Collapsed;
      m_isAlreadyStarted = true;
      if (m_closeAfterInitializeApplication)
      {
        if (client.IsConnected) client.Close();
        Close();
        System.Environment.Exit(m_exitCode);
      }
    }

    /// <summary>
    /// Same ending of the loading phase for the Ghostscript worker.
    /// </summary>
    private void Worker_ghostscript_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      progressBar.Visibility = Visibility.Collapsed;
      m_isAlreadyStarted = true;
      if (m_closeAfterInitializeApplication)
      {
        if (client.IsConnected) client.Close();
        Close();
        System.Environment.Exit(m_exitCode);
      }
    }

    /// <summary>
    /// Same ending of the loading phase for the external-converter worker.
    /// </summary>
    private void Worker_goya_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      progressBar.Visibility = Visibility.Collapsed;
      m_isAlreadyStarted = true;
      if (m_closeAfterInitializeApplication)
      {
        if (client.IsConnected) client.Close();
        Close();
        System.Environment.Exit(m_exitCode);
      }
    }
    #endregion

    #region Events

    /// <summary>
    /// After loading, releases the shown image stream, deletes the job file for V4 drivers and
    /// removes images, PDF, SPL and TMP files from DIRECTORY_COPIES; a close not made through Print
    /// or Cancel then exits with code 1. During loading the close is cancelled and remembered for a
    /// completion handler.
    /// </summary>
    private void CustomWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      ServiceLocator.GetService<Services.Log.ILogger>().WriteInfo("Closing application");

      PreviewVM prev = (PreviewVM)this.DataContext;

      if (m_isAlreadyStarted)
      {
        try
        {
          if (prev.Roll.Children.Count > 0)
          {
            // Closing the image's StreamSource releases the stream behind it before the files are
            // deleted.
            if (prev.Roll.Children[0].ImageSource is BitmapImage)
            {
              BitmapImage img = prev.Roll.Children[0].ImageSource as BitmapImage;
              if (img != null && img.StreamSource != null)
              {
                img.StreamSource.Close();
              }
            }

            prev.Roll.Children.Clear();
          }

          // V4 jobs work on their own temp file, which is removed here.
          if (m_driverType == AppLibrary.eDriverType.V4)
          {
            File.Delete(m_filename);
          }

          string temPath = CONSTANTS.DIRECTORY_COPIES;

          DeleteOldImageFiles();

          string[] filePaths = Directory.GetFiles(temPath, "*.pdf", SearchOption.TopDirectoryOnly);
          for (int i = 0; i < filePaths.Length; i++)
          {
            string file = filePaths[i];
            File.Delete(file);
          }

          filePaths = Directory.GetFiles(temPath, "*.spl", SearchOption.TopDirectoryOnly);
          for (int i = 0; i < filePaths.Length; i++)
          {
            string file = filePaths[i];
            File.Delete(file);
          }

          filePaths = Directory.GetFiles(temPath, "*.tmp", SearchOption.TopDirectoryOnly);
          for (int i = 0; i < filePaths.Length; i++)
          {
            string file = filePaths[i];
            File.Delete(file);
          }
        }
        catch (Exception exception)
        {
          ServiceLocator.GetService<Services.Log.ILogger>().WriteError("Error trying to close application: " + exception.Message);
        }
        
        // Print and Cancel clear m_isAbnormalClosing and call Environment.Exit themselves, so only
        // other closes reach this exit.
        if (m_isAbnormalClosing)
        {
          m_exitCode = 1;
          System.Environment.Exit(1);
        }
      }
      else
      {
        // Cancelling keeps the window open; a completion handler closes it later with m_exitCode.
        e.Cancel = true;
        if (m_isAbnormalClosing)
        {
          m_exitCode = 1;
        }
        m_closeAfterInitializeApplication = true;
      }
    }

    /// <summary>
    /// Deletes .tiff, .tif and .jpg files in DIRECTORY_COPIES; the first failure stops the
    /// remaining deletions and is only logged.
    /// </summary>
    private void DeleteOldImageFiles()
    {
      try
      {
        string temPath = CONSTANTS.DIRECTORY_COPIES;
        //No borro los ficheros temporales nuevos *.SPL
        string[] filePaths = Directory.GetFiles(temPath, "*.tiff", SearchOption.TopDirectoryOnly);
        for (int i = 0; i < filePaths.Length; i++)
        {
          string file = filePaths[i];
          File.Delete(file);
        }

        filePaths = Directory.GetFiles(temPath, "*.tif", SearchOption.TopDirectoryOnly);
        for (int i = 0; i < filePaths.Length; i++)
        {
          string file = filePaths[i];
          File.Delete(file);
        }

        filePaths = Directory.GetFiles(temPath, "*.jpg", SearchOption.TopDirectoryOnly);
        for (int i = 0; i < filePaths.Length; i++)
        {
          string file = filePaths[i];
          File.Delete(file);
        }
      }
      catch (Exception exception)
      {
        ServiceLocator.GetService<Services.Log.ILogger>().WriteError("Error trying to delete old image files: " + exception.Message);
      }
    }

    /// <summary>
    /// AddedItems is empty when the selection is cleared; otherwise Roll.Width takes the chosen
    /// size and the first image is realigned and redrawn.
    /// </summary>
    private void ComboRollSizes_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (ComboRollSizes.Items.Count > 0 && e.AddedItems.Count > 0)
      {
        RollSizes rolls = (RollSizes)e.AddedItems[0];
        PreviewVM prev = (PreviewVM)this.DataContext;

        prev.Roll.Width = rolls.Value;
        if (prev.Roll.Children.Count > 0)
        {
          double newAlignment = prev.CalculateAlignmentOnRoll(prev.Roll.Children[0].Width);
          prev.Roll.Children[0].X = newAlignment;
          prev.CalculateClippingsAndMargins();
        }
        NewPreviewControl.InvalidateVisual();
      }
    }

    /// <summary>
    /// Exits with code 1 at once when loading has finished; otherwise only records the request, and
    /// a completion handler exits later with m_exitCode 1.
    /// </summary>
    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
      ServiceLocator.GetService<Services.Log.ILogger>().WriteInfo("The user clicked on cancel button");

      m_isAbnormalClosing = false;
      m_exitCode = 1;
      if (m_isAlreadyStarted)
      {
        if (client.IsConnected) client.Close();
        Close();
        System.Environment.Exit(1);
      }
      else
      {
        m_closeAfterInitializeApplication = true;
      }
    }

    /// <summary>
    /// Exits with code 0 at once when loading has finished; otherwise only records the request, and
    /// a completion handler exits later with m_exitCode 0.
    /// </summary>
    private void Print_Click(object sender, RoutedEventArgs e)
    {
      ServiceLocator.GetService<Services.Log.ILogger>().WriteInfo("The user clicked on Print button");

      m_isAbnormalClosing = false;
      m_exitCode = 0;
      if (m_isAlreadyStarted)
      {
        if( client.IsConnected ) client.Close();
        Close();
        System.Environment.Exit(0);
      }
      else
      {
        m_closeAfterInitializeApplication = true;
      }
    }

    private void logger_Logged(object sender, LogEntry entry)
    {
    }

    /// <summary>
    /// Expanded and collapsed states swap the header and tooltip between the hide and show texts.
    /// </summary>
    private void SettingsExpander_Expanded(object sender, RoutedEventArgs e)
    {
      SettingsExpander.Header = ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeString("STR_HIDEDETAILS_EXPANDER");
      SettingsExpander.ToolTip = ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeString("STR_HIDEDETAILS_EXPANDER");
    }

    private void SettingsExpander_Collapsed(object sender, RoutedEventArgs e)
    {
      SettingsExpander.Header = ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeString("STR_SHOWDETAILS_EXPANDER");
      SettingsExpander.ToolTip = ServiceLocator.GetService<Services.Localization.ILocalizationService>().LocalizeString("STR_SHOWDETAILS_EXPANDER");
    }

    #endregion
  }
}
