/*
 * Packs the paths a caller selects into a zip archive in a "shared" folder under the data
 * directory, and reports back through two events. ProcessData picks the case. A single directory
 * goes to ZipDirectory, and two or more paths go to ZipFiles as one "multiFiles" archive. A single
 * plain file is not zipped at all. Both zip methods save on a BackgroundWorker and forward save
 * progress as a fraction through ZipProgress. They raise ZipCompleted with the archive path once
 * saving has finished without error, so callers must wait for that event rather than for
 * ProcessData to return.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Ionic.Zip;

namespace FileDirect.ViewModels.SupportClasses
{
    public class Zipper
    {
        private const string FILE_INFO = "Zipper.cs";
        
        public delegate void DefaultEventHandler(string outputFilePath);
        /// <summary>
        /// Handlers receive the new archive path, or, for a lone plain file, that file's own path.
        /// </summary>
        public event DefaultEventHandler ZipCompleted;
        
        public delegate void ZipProgressEventHandler(ZipProgressArgs args);
        /// <summary>
        /// Progress is reported as a fraction from 0 to 1; nothing in this class sets
        /// CurrentZippedFile.
        /// </summary>
        public event ZipProgressEventHandler ZipProgress;
        
        public void ProcessData(string[] files)
        {
            // The folder is created on demand so that a later Save has somewhere to write.
            var dataDir = Path.Combine(Constants.DEFAULT_DATA_DIRECTORY, "shared");
            if (!Directory.Exists(dataDir))
            {
                Directory.CreateDirectory(dataDir);
            }

            // This branch is meant for exactly one path; an empty array throws at files[0].
            if (files.Length < 2)
            {
                // single folder or file
                var file = files[0];
                var file_attributes = File.GetAttributes(file);              
                if (file_attributes.HasFlag(FileAttributes.Directory))
                {
                    var fileName = Path.GetFileName(file) ?? "1";
                    var newFileNameWithoutExt = Path.Combine(dataDir, fileName);

                    var outputZipFile = newFileNameWithoutExt + ".zip";
                    
                    // Existing archives are never overwritten. For example, if "Docs.zip" and
                    // "Docs (1).zip" already exist, the loop settles on "Docs (2).zip".
                    int index = 1;
                    while (File.Exists(outputZipFile))
                    {
                        outputZipFile = newFileNameWithoutExt + " (" + index + ").zip";
                        ++index;
                    }
                    
                    ZipDirectory(file, outputZipFile);
                    return;
                }
                // The caller's own path is reported synchronously, on the calling thread, with no
                // background work.
                ZipCompleted?.Invoke(file);

                return;
            }

            // multiple files and/or folders go into one package
            var multiFilesNameWithoutExt = Path.Combine(dataDir, "multiFiles");

            var multiFilesZipFile = multiFilesNameWithoutExt + ".zip";
            
            // Same numbering scheme as the single-directory case: "multiFiles.zip", then
            // "multiFiles (1).zip", and so on.
            int j = 1;
            while (File.Exists(multiFilesZipFile))
            {
                multiFilesZipFile = multiFilesNameWithoutExt + " (" + j + ").zip";
                ++j;
            }

            ZipFiles(files, multiFilesZipFile);
        }

        private void ZipDirectory(string inputDir, string outputZipFile)
        {
            Utils.WriteLog("Zipping... inputDir=" + inputDir + ", outputZipFile=" + outputZipFile, FILE_INFO + " ZipDirectory()");
            
            // DoWork and the SaveProgress handlers run on a worker thread, so ZipProgress handlers
            // that touch WPF controls must marshal to the UI thread. RunWorkerCompleted goes back
            // to the context that called RunWorkerAsync.
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, args) =>
            {
                try
                {
                    using (var zipper = new ZipFile())
                    {
                        if (ZipProgress != null)
                        {
                            zipper.SaveProgress += (o, eventArgs) =>
                            {    
                                // Some save events carry no entry total; skipping them keeps 0/0
                                // from being reported as NaN.
                                if (eventArgs.EntriesTotal == 0)
                                    return;

                                // For example, 3 of 12 entries saved gives 0.25.
                                var percentage = (double)eventArgs.EntriesSaved / eventArgs.EntriesTotal;
                                
                                ZipProgress.Invoke(new ZipProgressArgs
                                {
                                    Percentage = percentage,
                                });
                            };
                        }

                        zipper.AddDirectory(inputDir);
                        zipper.Save(outputZipFile);
                    }
                }
                catch (Exception e)
                {
                    // The message box appears from the worker thread. The rethrow is what lets
                    // BackgroundWorker hand the failure to RunWorkerCompleted.
                    MessageBox.Show(e.Message);
                    throw;
                }
            };
            
            // when the background worker is done 
            worker.RunWorkerCompleted += (sender, args) =>
            {
                if (ZipCompleted != null && args.Error == null)
                {
                    // Raised only when the archive was saved; after a failure the catch above has
                    // shown the error and passed it on to args.Error.
                    ZipCompleted.Invoke(outputZipFile);

                    Utils.WriteLog("Zip completed", FILE_INFO + " ZipDirectory()");
                }
            };
            // This returns at once; the archive is written later, in the background.
            worker.RunWorkerAsync();
        }

        private void ZipFiles(IEnumerable<string> files, string outputZipFile)
        {
            Utils.WriteLog("Zipping... multiple files..., outputZipFile=" + outputZipFile, 
                FILE_INFO + " ZipFiles()");
            
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, args) =>
            {
                try
                {
                    using (var zipper = new ZipFile())
                    {
                        if (ZipProgress != null)
                        {
                            zipper.SaveProgress += (o, eventArgs) =>
                            {    
                                if (eventArgs.EntriesTotal == 0)
                                    return;

                                var percentage = (double)eventArgs.EntriesSaved / eventArgs.EntriesTotal;
                                
                                ZipProgress.Invoke(new ZipProgressArgs
                                {
                                    Percentage = percentage,
                                });
                            };
                        }

                        foreach (var file in files)
                        {
                            // Each path is checked on the worker thread, and a path that no longer
                            // exists throws here, which fails the whole archive.
                            var file_attributes = File.GetAttributes(file);              
                            if (file_attributes.HasFlag(FileAttributes.Directory))
                            {
                                var directory = Path.GetFileName(file);
                                
                                // Each selected folder keeps its own name inside the archive, with
                                // all its subfolders. For example, the contents of C:\A\Photos
                                // land under "Photos/".
                                zipper.AddSelectedFiles(
                                    selectionCriteria: "*", 
                                    directoryOnDisk: file, 
                                    directoryPathInArchive: directory, // optional
                                    recurseDirectories: true);
                            }
                            else 
                                zipper.AddFile(file);
                            
                        }

                        zipper.Save(outputZipFile);
                    }
                }
                catch (Exception e)
                {
                    // Unlike ZipDirectory, a failure here is only logged, with no message box,
                    // before it is passed on to args.Error.
                    Utils.WriteLog("exception: " + e, FILE_INFO + " ZipFiles()");
                    throw;
                }
            };
            
            // when the background worker is done 
            worker.RunWorkerCompleted += (sender, args) =>
            {
                // ZipCompleted is raised only after a successful save; a failed save raises no
                // event.
                if (ZipCompleted != null && args.Error == null)
                {
                    ZipCompleted.Invoke(outputZipFile);
                    
                    Utils.WriteLog("Zip completed", FILE_INFO + " ZipFiles()");
                }
            };
            
            worker.RunWorkerAsync();   
        }
    }

    /// <summary>
    /// Carries the payload for ZipProgress: Percentage is a 0-to-1 fraction of entries saved.
    /// </summary>
    public class ZipProgressArgs : EventArgs
    {
        public double Percentage { get; set; }
        public string CurrentZippedFile { get; set; }
    }
}
