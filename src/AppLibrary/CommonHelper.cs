/*
 * Static helpers for the preview app. One asks a printer over a TCP host connection for its media
 * sources and returns the widest. Another trims blank rows, or blank columns for 90 or 270 degree
 * rotation, from a rendered image and overwrites the file. Others return a directory's newest file
 * or check for a running process. GetNumPage reads a page number from a rendered file's name, and
 * UpdateImagesList uses it to add the output files to the view model's image list in page order,
 * also working out page and copy counts from the number of files.
 */
using Com.Hp.Ipg.Lfp.HostIO;
using IXVEVO.PrintPreview.Services;
using HostPreviewApp.VM;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace HostPreviewApp.AppLibrary
{
    public static class CommonHelper
    {

        /// <summary>
        /// Gets the Media Source info (With maximum width).
        /// </summary>
        /// <param name="hostAddress">The host address.</param>
        public static MediaPathStatus GetMediaLoadedWithMaximumWidth(string hostAddress, string protocolType)
        {

            AddressType type = AddressType.TCP;
            if (string.IsNullOrEmpty(hostAddress))
            {
                ServiceLocator.GetService<IXVEVO.PrintPreview.Services.Log.ILogger>().WriteError("Host address is null.");
                return null;
            }
            if (type == AddressType.INVALID)
            {
                ServiceLocator.GetService<IXVEVO.PrintPreview.Services.Log.ILogger>().WriteError("Address type is invalid.");
                return null;
            }
            if (protocolType.Length == 0)
            {
                ServiceLocator.GetService<IXVEVO.PrintPreview.Services.Log.ILogger>().WriteError("The protType is empty.");
                return null;
            }
            ServiceLocator.GetService<IXVEVO.PrintPreview.Services.Log.ILogger>().WriteInfo("Getting the Media Source info from Hostname: " + hostAddress);
            var context = new Com.Hp.Ipg.Lfp.HostIO.Context(new Com.Hp.Ipg.Lfp.HostIO.Address() { Name = hostAddress, Type = type }, protocolType);
            // The timeout must be set before Validate and the media query, which both use this
            // context.
            context.SetTimeout(CONSTANTS.DEFAULT_TIMEOUT_TRINITY);

            //validate
            if (context.Validate())
            {
                var mediaSources = context.GetPrinterMediaStatus();
                // A null or empty list is logged and ends in the null return below.
                if ((mediaSources != null) && (mediaSources.Count != 0))
                {
                    //loop through the media sources and return media source with maximum width
                    int width = 0;
                    MediaPathStatus maxWidthMediaInfo = null;

                    for (int i = 0; i < mediaSources.Count; i++)
                    {
                        MediaPathStatus cur = mediaSources.ElementAt(i);
                        // Strict comparison: on equal widths the earlier source wins, and a source
                        // with width zero or less is never picked, so the result can still be
                        // null.
                        if (cur.MediaWidth > width)
                        {
                            width = cur.MediaWidth;
                            maxWidthMediaInfo = cur;
                        }
                    }
                    return maxWidthMediaInfo;
                }
                else
                {
                    ServiceLocator.GetService<IXVEVO.PrintPreview.Services.Log.ILogger>().WriteInfo("No media sources found.");
                }

            }
            else
            {
                ServiceLocator.GetService<IXVEVO.PrintPreview.Services.Log.ILogger>().WriteInfo("Unable to establish connection to printer.");
            }
            // Null is returned for every failure path, so callers must check for it.
            return null;
        }


        public static void CropImagesWithRemoveTopBottomBlankAreas(string sourcePath, int rotation)
        {
            try
            {
                //convert degree 0 or 180 to horizontal degree 90 or 270 to vertical
                bool isRotated = false;
                // Only 90 and 270 count as rotated; any other value is treated as unrotated.
                if (rotation == 90 || rotation == 270)
                    isRotated = true;

                Bitmap bmpCrop;
                using (var bmpOriginalImage = new Bitmap(sourcePath))
                {

                    int imgHeight = bmpOriginalImage.Height;
                    int imgWidth = bmpOriginalImage.Width;

                    // When rotated, the scan's rows are the bitmap's columns, so blank columns at
                    // the left and right are trimmed instead of rows.
                    if (isRotated)
                    {
                        imgHeight = bmpOriginalImage.Width;
                        imgWidth = bmpOriginalImage.Height;
                    }
                    bool boolColored = false;
                    

                    // Loop to find the top blank area start position
                    int newTopY = 0;
                    // Scans rows from the top and stops at the first pixel that is not fully
                    // opaque white; if every pixel is white, newTopY stays 0.
                    for (int i = 0; i < imgHeight && !boolColored; i++)
                    {
                        for (int j = 0; j < imgWidth && !boolColored; j++)
                        {
                            int row = j;
                            int col = i;
                            if (isRotated)
                            {
                                row = i;
                                col = j;
                            }
                            // GetPixel takes x then y, so unrotated scans use j as x and i as y,
                            // and rotated scans swap them.
                            var pixel = bmpOriginalImage.GetPixel(row, col);
                            if (pixel.A != 255 || pixel.R != 255 || pixel.G != 255 || pixel.B != 255)
                            {
                                boolColored = true;
                                newTopY = i;
                            }
                        }
                    }

                    // Loop to find the bottom blank area end position
                    int newBottomY = imgHeight - 1;
                    boolColored = false;
                    // Same scan from the bottom; an all-white image keeps newBottomY at the last
                    // row, so the whole image is kept.
                    for (int i = imgHeight - 1; i >= 0 && !boolColored; i--)
                    {
                        for (int j = imgWidth - 1; j >= 0 && !boolColored; j--)
                        {
                            int row = j;
                            int col = i;
                            if (isRotated)
                            {
                                row = i;
                                col = j;
                            }
                            var pixel = bmpOriginalImage.GetPixel(row, col);
                            if (pixel.A != 255 || pixel.R != 255 || pixel.G != 255 || pixel.B != 255)
                            {
                                boolColored = true;
                                newBottomY = i;
                            }
                        }
                    }


                    var leftTop = new Point(0, newTopY);
                    // The bottom bound is exclusive, hence the +1, e.g. first marked row 10 and
                    // last 89 in a 100-row image gives a crop starting at 10 with height 80.
                    var rightBottom = new Point(imgWidth, newBottomY + 1);
                    if (isRotated)
                    {
                        leftTop = new Point(newTopY, 0);
                        rightBottom = new Point(newBottomY + 1, imgWidth);
                    }

                    var imageCropRectangle = new Rectangle(leftTop, new Size(rightBottom.X - leftTop.X, rightBottom.Y - leftTop.Y)); // Create Rectangle to Crop
                    bmpCrop = new Bitmap(imageCropRectangle.Width, imageCropRectangle.Height);
    
                    // Draw the cropped image
                    using (Graphics graphics = Graphics.FromImage(bmpCrop))
                    {
                        // Copies the crop region pixel for pixel into a new bitmap of the same
                        // size.
                        graphics.DrawImage(bmpOriginalImage, new Rectangle(0, 0, bmpCrop.Width, bmpCrop.Height), imageCropRectangle, GraphicsUnit.Pixel);
                    }

                }

                // Save the cropped image
                ImageFormat format = System.Drawing.Imaging.ImageFormat.Jpeg; 
                // The output is written in JPEG format unless the path ends in .tif or .tiff, in
                // either case.
                if (Path.GetExtension(sourcePath).Equals(".tif", StringComparison.OrdinalIgnoreCase) || Path.GetExtension(sourcePath).Equals(".tiff", StringComparison.OrdinalIgnoreCase))
                {
                    format = System.Drawing.Imaging.ImageFormat.Tiff;
                }
                // Saving comes after the original bitmap is disposed, because a Bitmap built from
                // a path holds the file locked until disposal, and the save overwrites that same
                // path.
                using (bmpCrop)
                {
                    bmpCrop.Save(sourcePath, format);
                }
            }
            catch (Exception exc)
            {
                // Exceptions are logged and not rethrown; if one happens before the save, the file
                // is left as it was.
                string errMsg = string.Format("Exception {0} with message {1}. While getting the crop image from Remove Blank Areas", exc.GetType().ToString(), exc.Message);
                ServiceLocator.GetService<IXVEVO.PrintPreview.Services.Log.ILogger>().WriteError(errMsg);
            }
        }



        /// <summary>
        /// The extension is used as a search pattern, such as "*.png". With no matches,
        /// FirstOrDefault leaves the result null. Because of the &gt;= test, among files with the
        /// same write time the one enumerated last wins.
        /// </summary>
        public static string GetRecentFileName(string directory, string extension)
        {
            string newestFile = string.Empty;
   
            List<string> images = new List<string>(Directory.GetFiles(directory, extension, SearchOption.TopDirectoryOnly));
            newestFile = images.FirstOrDefault();
            DateTime reslutTime = DateTime.MinValue;

            foreach (var currentFile in images)
            {
                var fileTime = File.GetLastWriteTime(currentFile);
                if (fileTime >= reslutTime)
                {
                    newestFile = currentFile;
                    reslutTime = fileTime;
                }
            }
            return newestFile;
        }


        /// <summary>
        /// Determines whether given process is running or not.
        /// </summary>
        /// <param name="name">Process name.</param>
        public static bool IsProcessOpen(string name)
        {
            // Substring match on process names, which have no ".exe" suffix, so "note" also
            // matches a process named "notepad".
            foreach (Process clsProcess in Process.GetProcesses())
            {
                if (clsProcess.ProcessName.Contains(name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the Page number from the filename.
        /// </summary>
        /// <param name="filename">The filename, which is kept for download.</param>
        /// <param name="extension">The file name extension</param>
        /// <returns></returns>
        public static int GetNumPage(string filename, string extension)
        {
            //Get the Page from the 
            //MediaSizeId.MediaTypePrintMode.PrintQUalityPlex_Side.1_Collate_1_Page_17_Old_NPrinter_Extra_0.UnprintableOption IsDuplexPossible_0 Should get the page number 17.
            int lastindex = filename.LastIndexOf('_');
            // remove "UnprintableOption IsDuplexPossible_0" from filename
            filename = filename.Remove(lastindex);
            // this finds page number, note there is no _ at the end of the filename 
            int lastIndexPageNo = filename.LastIndexOf('_');

            // page number -1 denotes that that there is no page no
            int _pageNumber = -1;

            // Worked example: "doc_3_0.png" loses "_0.png" to become "doc_3", its last segment is
            // "3", removing the extension leaves "3", and the result is 3.
            if (lastIndexPageNo >= 0 && lastIndexPageNo < filename.Length)
            {
                string _temp_pageNumber = filename.Substring(lastIndexPageNo + 1);
                // Removes every occurrence of the extension text from the segment, not only a
                // trailing one.
                _temp_pageNumber = _temp_pageNumber.Replace(extension, "");
                try
                {
                    // A segment that does not parse as a number falls through and returns -1.
                    _pageNumber = Convert.ToInt32(_temp_pageNumber);
                }
                catch (Exception)
                {

                }
            }
            return _pageNumber;
        }


        /// <summary>
        /// Fills prev.Images with full paths of the files in path matching the extension, ordered
        /// by the page number in each name. initialNumPage is the first expected page number (0 or
        /// 1). Missing or inconsistent counts are logged, and the method returns without adding
        /// anything.
        /// </summary>
        public static void UpdateImagesList(PreviewVM prev, string path, string extension, int initialNumPage, bool excludeCopies, int numberOfCopies,int numberOfPages, bool isGhostscriptSharp, eDriverType driverType)
        {

            List<FileInfo> notAdded = new List<FileInfo>();

            // get all the files in the directory
            DirectoryInfo info = new DirectoryInfo(path);
            // GetFiles gives no particular order, so matching by expected page number, plus the
            // later pass over leftover files, is what puts the list in order.
            FileInfo[] files = info.GetFiles("*" + extension, SearchOption.TopDirectoryOnly);
            var lenFiles = files.Length;

            if (lenFiles == 0)
            {
                var errMsg = "No Files in the output path.";
                ServiceLocator.GetService<IXVEVO.PrintPreview.Services.Log.ILogger>().WriteError(errMsg);
                return;
            }
            // final output should have all the pages and copies. numberofpages indicates the number of pages that should
            // be of the numberofpage. Copies should be displayed at the end, also the number of copies is initialized to the size of the image.
            if (numberOfPages == 0 && numberOfCopies > 0)
            {
                // When the printer makes the copies, except for a V3 driver with PS format, each
                // file is a distinct page; otherwise the pages are the files divided by the
                // copies, e.g. 12 files and 3 copies give 4 pages.
                if (prev.CopiesDoneByPrinter && (prev.DriverType != eDriverType.V3 || prev.FormatFromDriver != FileFormat.PS))                
                    numberOfPages = lenFiles;                
                else 
                    numberOfPages = lenFiles / numberOfCopies;
            }

            // number of files should be divisable by number of pages 
            // if it is divisable by numnber of pages it means we have all the pages and copies (i.e. exclude copies is true)
            if ((numberOfPages > 0) && (lenFiles % numberOfPages == 0))
            {
                // If the page count does not divide the file count, e.g. 10 files for 4 pages, the
                // method logs and returns. More files than pages means copies are present.
                if (lenFiles > numberOfPages)
                    excludeCopies = true;

                // if the printer does not do copies, we calculate the number of copies and also get all the files for copies
                if (!prev.CopiesDoneByPrinter)
                {
                    // number of copies is equal to total number of files divided by number of pages
                    numberOfCopies = lenFiles / numberOfPages;
                    // E.g. 12 files for 4 pages gives 3 copies, which is also written to the view
                    // model as text.
                    prev.PageCopies = numberOfCopies.ToString();
                }

            }
            else
            {
                var errMsg = "Number of pages incorrect.";
                ServiceLocator.GetService<IXVEVO.PrintPreview.Services.Log.ILogger>().WriteError(errMsg);
                return;
            }

            int numPage = initialNumPage;
            bool prevCollateBool = prev.CollateBool;
            // For a V3 driver under GhostscriptSharp, collation is ignored and the first expected
            // page number equals the copy count.
            if ((isGhostscriptSharp) && (driverType == eDriverType.V3))
            {
                prevCollateBool = false;
                numPage = numberOfCopies;
            }
            // First pass: a file is added only when its page number equals the one expected next.
            // For collated output, it must also lie within the page count, with < when numbering
            // starts at 0 and <= when it starts at 1.
            foreach (FileInfo f in files)
            {
                int fileNumPage = GetNumPage(f.Name, f.Extension);

                if (fileNumPage == numPage)
                {
                    if (!prevCollateBool || (fileNumPage < numberOfPages) && initialNumPage == 0 || (fileNumPage <= numberOfPages) && initialNumPage == 1)
                    {
                        prev.Images.Add(f.FullName);
                        ServiceLocator.GetService<IXVEVO.PrintPreview.Services.Log.ILogger>().WriteInfo("Adding to Image collection the file " + f.FullName);
                        // Uncollated output with copies advances the expected number by the copy
                        // count; otherwise it advances by one.
                        if (excludeCopies && !prevCollateBool)
                            numPage += numberOfCopies;
                        else
                            numPage++;
                        continue;
                    }

                }
                // Files not added here are kept for the later pass only if their page number is
                // positive. With copies present, uncollated output keeps only multiples of the
                // copy count, and collated output keeps only pages within range.
                if (fileNumPage > 0)
                {
                    if (!excludeCopies)
                        notAdded.Add(f);
                    else if ((!prevCollateBool && (fileNumPage % numberOfCopies == 0)) || (prevCollateBool && (fileNumPage < numberOfPages) && initialNumPage == 0 || prevCollateBool && (fileNumPage <= numberOfPages) && initialNumPage == 1))
                        notAdded.Add(f);
                }
            }
            //add pages form second copy
            int _lastCount = notAdded.Count + 1;
            // _lastCount starts above the list size so at least one pass runs. Passes repeat only
            // while the previous pass removed something, and files that never match are left out.
            while (notAdded.Count > 0 && _lastCount > notAdded.Count)
            {
                _lastCount = notAdded.Count;
                // The index advances only when nothing was removed, because RemoveAt moves the
                // next file into the current slot.
                for (int copy = 0; copy < notAdded.Count; )
                {
                    FileInfo f = notAdded[copy];
                    int fileNumPage = GetNumPage(f.Name, f.Extension);

                    if (fileNumPage == numPage)
                    {
                        prev.Images.Add(f.FullName);
                        ServiceLocator.GetService<IXVEVO.PrintPreview.Services.Log.ILogger>().WriteInfo("Adding to Image collection the file " + f.FullName);
                        notAdded.RemoveAt(copy);
                        if (excludeCopies && !prevCollateBool)
                            numPage += numberOfCopies;
                        else
                            numPage++;
                    }
                    else if (fileNumPage <= 0)
                    {
                        notAdded.RemoveAt(copy);
                    }
                    else
                        copy++;
                }
            }          
        }        
    }
}
