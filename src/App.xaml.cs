/*
 * Starts the WPF application: it quits if another copy is running, merges two skin resource
 * dictionaries, and registers logging, localization and file services in ServiceLocator. OnStartup
 * must map IFileManager before calling InitializeLogService, because that method builds the file
 * logger from it. The file logger then replaces the initial NullLogger, after logs not accessed
 * for 30 days are deleted.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using IXVEVO.PrintPreview.Services;
using IXVEVO.PrintPreview.Services.File;
using IXVEVO.PrintPreview.Services.Localization;
using IXVEVO.PrintPreview.Services.Log;
using HostPreviewApp.AppLibrary.FileHelper;
using System.Globalization;

namespace HostPreviewApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Called when [startup].
        /// </summary>
        /// <param name="e">The <see cref="StartupEventArgs" /> instance containing the event data.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            Process currentProcess = Process.GetCurrentProcess();
            // More than one process with this process's name means a copy is already running, so
            // the app exits with code 1 before any resources or services are set up.
            if (AppLibrary.CommonHelper.IsProcessOpen("HostPreviewApp") && Process.GetProcessesByName(currentProcess.ProcessName).Length > 1)
            {
                MessageBox.Show("Application is already running.");
                Environment.Exit(1);
                return;
            }

            Uri skinUri = new Uri("/HPe.skin;component/HPe.skin.xaml", UriKind.Relative);
            ResourceDictionary skinDictionary = new ResourceDictionary { Source = skinUri };
            Current.Resources.MergedDictionaries.Add(skinDictionary);

            // This dictionary is merged after the first one, so WPF uses its value wherever both
            // define the same key.
            Uri hpwpfSkinUri = new Uri("/HPeHPWPF.skin;component/HPeHPWPF.skin.xaml", UriKind.Relative);
            ResourceDictionary hpWpfSkinDictionary = new ResourceDictionary { Source = hpwpfSkinUri };
            Current.Resources.MergedDictionaries.Add(hpWpfSkinDictionary);

            // NullLogger is only a placeholder until InitializeLogService maps the file logger.
            ServiceLocator.Map<ILogger>(new NullLogger());
            ServiceLocator.Map<ILocalizationService>(new LocalizationService());
            ServiceLocator.Map<IFileManager>(new DesktopFileManager());
            this.InitializeLogService();
            ServiceLocator.GetService<ILogger>().WriteInfo(("The current current culture UI is: " + CultureInfo.CurrentUICulture.Name)); 

            LocalizationService.Configure(CultureInfo.CurrentUICulture.Name); 
            base.OnStartup(e);
        }

        private void InitializeLogService()
        {
            var logConfiguration = new LogConfiguration();
            // The name is the raw Stopwatch tick count, for example "123456789.txt".
            string fileName = string.Format(CultureInfo.InvariantCulture, "{0}.txt", Stopwatch.GetTimestamp());
            string loggingDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + "ExampleVendor" + Path.DirectorySeparatorChar + "HostPreview" + Path.DirectorySeparatorChar + "Logs";

            // A failure while creating the folder or pruning logs is swallowed, so the file logger
            // is still created below.
            try
            {
                Directory.CreateDirectory(loggingDir);

                string[] files = Directory.GetFiles(loggingDir, "*.txt", SearchOption.TopDirectoryOnly);
                foreach (string file in files)
                {
                    DateTime lastAccesTime = File.GetLastAccessTime(file);

                    // A file last accessed 31 days ago gives 31 >= 30 and is deleted.
                    if (DateTime.Now.Subtract(lastAccesTime).TotalDays >= 30)
                    {
                        File.Delete(file);
                    }
                }

            }
            catch (Exception)
            {
            }

            ServiceLocator.Map<ILogger>(new FileLogger(ServiceLocator.GetService<IFileManager>().GetIFile(loggingDir, fileName, true), logConfiguration));
        }
    }
}
