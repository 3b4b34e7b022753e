/*
 * Lets the user collect a screenshot and local files, upload them to one ticket on a background
 * worker, and then post a summary. AddScreenshot and AddAttachment fill Screenshot and
 * FilesCollection, and each mutator re-raises CanSend itself. UploadFiles sets IsBusy and starts a
 * BackgroundWorker. Its DoWork uploads the screenshot first and then each file in list order, and
 * ProgressChanged copies the reported percentages into ProgressMessage and ProgressValue.
 * ProcessResult builds the summary, creates a ticket note only when something succeeded, and shows
 * it. RunWorkerCompleted then clears IsBusy and closes the screen, which CanCloseAsync refuses
 * while IsBusy is true.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;
using BrideMex.Common;
using CaltaVex.Classes;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Repository;
using CaltaVex.Repository.Server;
using Microsoft.Win32;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;
using ServiceStack.Text;

namespace CaltaVex.ViewModels
{
    public class UploadDocumentViewModel : Screen
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UploadDocumentViewModel));

        /// <summary>
        /// Compared strictly greater in AddAttachment, so a file of exactly 4,194,304 bytes
        /// converts to 4.0 and is accepted, while one byte more is rejected.
        /// </summary>
        private const int UploadMbLimit = 4;
        /// <summary>
        /// Fixed at construction; every upload and the summary note target this ticket.
        /// </summary>
        private readonly int _ticketId;

        private string _progressMessage;
        private int _progressValue;
        private bool _isBusy;
        private byte[] _screenshot;
        private string _helpText;

        public UploadDocumentViewModel(int ticketid)
        {
            _ticketId = ticketid;
            DisplayName = string.Format("Upload documents to Ticket {0}", ticketid);
            IsBusy = false;
            FilesCollection = new ObservableCollection<FileInfo>();
        }

        public string ProgressMessage
        {
            get { return _progressMessage; }
            set
            {
                if (_progressMessage == value) return;
                _progressMessage = value;
                NotifyOfPropertyChange(() => ProgressMessage);
            }
        }

        public int ProgressValue
        {
            get { return _progressValue; }
            set
            {
                if (_progressValue == value) return;
                _progressValue = value;
                NotifyOfPropertyChange(() => ProgressValue);
            }
        }

        /// <summary>
        /// Evaluated on every read: false when the server config has no UserConfig, otherwise the
        /// negation of NoScreenShot.
        /// </summary>
        public bool AllowScreenShot
        {
            get
            {
                var serverConfig = IoC.Get<ServerConfig>();
                return (serverConfig.UserConfig != null && serverConfig.UserConfig.NoScreenShot == false);
            }
        }

        public ObservableCollection<FileInfo> FilesCollection { get; private set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        /// <summary>
        /// Unlike the other setters, this one notifies even when the value is unchanged.
        /// </summary>
        public byte[] Screenshot
        {
            get { return _screenshot; }
            set
            {
                _screenshot = value;
                NotifyOfPropertyChange(() => Screenshot);
            }
        }

        /// <summary>
        /// Not recalculated automatically; AddScreenshot, RemoveScreenshot, AddAttachment and
        /// RemoveFile raise CanSend after changing its inputs.
        /// </summary>
        public bool CanSend
        {
            get { return Screenshot != null || (FilesCollection != null && FilesCollection.Count > 0); }
        }

        /// <summary>
        /// Divides by 1024 twice in float arithmetic, for example 5,242,880 bytes gives 5120 and
        /// then 5.0.
        /// </summary>
        private static double ConvertBytesToMegabytes(long bytes)
        {
            return (bytes / 1024f) / 1024f;
        }

        public void AddScreenshot()
        {
            // Minimizes the root window on the UI thread first, so the capture runs with the main
            // window minimized. The continuation runs off the UI thread.
            Execute.OnUIThreadAsync(() => { AppBootstrapper.ChangeRootViewStatus(WindowState.Minimized); return Task.CompletedTask; })
                .ContinueWith(task =>
                {
                    // The one-second pause lets the minimize take effect before the screen is
                    // captured.
                    Thread.Sleep(1000);
                    var jpg = ScreenshotHelper.PrintScreenToJpeg();

                    // Restoring the window and storing the JPEG are marshalled back to the UI
                    // thread because Screenshot and CanSend notify bound controls.
                    Execute.BeginOnUIThread(() =>
                    {
                        AppBootstrapper.ChangeRootViewStatus(WindowState.Normal);
                        Screenshot = jpg;
                        NotifyOfPropertyChange(() => CanSend);
                    });
                })
                .Catch(aex => NetEx.Handle(Log, "Take screenshot fail", aex));
        }

        public void RemoveScreenshot()
        {
            Screenshot = null;
            NotifyOfPropertyChange(() => CanSend);
        }

        public void AddAttachment()
        {
            // The constructor already creates the collection; this re-creates it only if it is
            // null.
            if (FilesCollection == null) FilesCollection = new ObservableCollection<FileInfo>();

            var dlg = new OpenFileDialog
            {
                Filter = "Documents|*.*",
                Title = "Select a document file"
            };
            bool? result = dlg.ShowDialog();
            // result != true already covers a null result, so closing or cancelling the dialog
            // leaves the list untouched.
            if (result != true || !result.HasValue) return;

            var fileInfo = new FileInfo(dlg.FileName);
            if (ConvertBytesToMegabytes(fileInfo.Length) > UploadMbLimit)
            {
                AppBootstrapper.ShowInformationDialog("Upload size limit", string.Format("Upload file can not be larger than {0}MB.", UploadMbLimit));
                return;
            }

            // Duplicates are matched by full path, and a repeat is dropped silently without a
            // message.
            if (FilesCollection.Any(f => f.FullName == fileInfo.FullName)) return;

            FilesCollection.Add(fileInfo);
            NotifyOfPropertyChange(() => CanSend);
        }

        public void RemoveFile(FileInfo file)
        {
            // Remove returns false for a file not in the list, but CanSend is raised either way.
            FilesCollection.Remove(file);
            NotifyOfPropertyChange(() => CanSend);
        }

        public void UploadFiles()
        {
            // IsBusy set here blocks CanCloseAsync until RunWorkerCompleted clears it.
            if (!CanSend) return;
            IsBusy = true;
            ProgressValue = 0;
            ProgressMessage = "Starting upload...";

            SetupWorkerToUploadFile(_ticketId);
        }

        /// <summary>
        /// A missing file returns false with no error recorded. Only IOException messages go into
        /// errors. Other exceptions are only logged, so the file is listed as failed with no
        /// matching error line.
        /// </summary>
        private static bool UploadFile(FileInfo file, int ticketid, List<string> errors)
        {
            if (!file.Exists) return false;
            try
            {
                var fileAttachRequest = new FileAttachRequest
                {
                    Id = ticketid,
                    FullName = file.FullName
                };
                var ticketApi = IoC.Get<HttpTicketApi>();
                ticketApi.UploadFileToTicket(fileAttachRequest, file);
                return true;
            }
            catch (IOException exio)
            {
                Log.Error("Trouble on upload file: " + file.FullName, exio);
                errors.Add(exio.Message);
                return false;
            }
            catch (Exception ex)
            {
                Log.Error("Upload File Fail", ex);
                return false;
            }
        }

        /// <summary>
        /// Sends the in-memory JPEG bytes under the fixed name Screenshot.jpg. Every exception is
        /// logged and turned into false without adding to errors, so a failed screenshot appears in
        /// the failed list with no error line.
        /// </summary>
        private bool UploadScreenshot(int ticketid)
        {
            var httpTicketApi = IoC.Get<HttpTicketApi>();
            try
            {
                var fileAttachRequest = new FileAttachRequest
                {
                    FullName = @"C:\Screenshot.jpg",
                    Id = ticketid
                };
                httpTicketApi.UploadFileToTicket(fileAttachRequest, "Screenshot.jpg", Screenshot);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Upload screenshot error.", ex);
                return false;
            }
        }

        private void SetupWorkerToUploadFile(int ticketid)
        {
            // ReportProgress throws InvalidOperationException unless WorkerReportsProgress is
            // true.
            var worker = new BackgroundWorker { WorkerReportsProgress = true };

            worker.DoWork += (o, args) =>
            {
                var count = FilesCollection.Count;
                // The screenshot counts as one item, so three files plus a screenshot give total
                // 4.
                var total = Screenshot == null ? count : count + 1;

                // With nothing to send, it returns before ProcessResult, so no note or dialog
                // appears, but completion still closes the screen.
                if (total == 0) return;
                var donecount = 0;
                var success = new List<string>();
                var failed = new List<string>();
                var errors = new List<string>();
                if (Screenshot != null)
                {
                    // The percentage covers the items finished before this one. With total 4 it
                    // reports 0, 25, 50 and 75, and with total 3 integer division gives 0, 33 and
                    // 66. Only RunWorkerCompleted sets 100.
                    worker.ReportProgress(donecount * 100 / total, "Uploading screenshot");
                    if (UploadScreenshot(ticketid))
                        success.Add("Screenshot.jpg");
                    else
                        failed.Add("Screenshot.jpg");
                    donecount++;
                }
                for (int i = 0; i < count; ++i)
                {
                    var fileInfo = FilesCollection[i];
                    worker.ReportProgress(donecount * 100 / total, string.Format("Uploading: {0}", fileInfo.Name));
                    if (UploadFile(fileInfo, ticketid, errors))
                        success.Add(fileInfo.Name);
                    else
                        failed.Add(fileInfo.Name);
                    donecount++;
                }
                // Runs on the worker thread, so the note request happens there, and an exception
                // from it surfaces as args.Error in RunWorkerCompleted.
                ProcessResult(ticketid, success, failed, errors);
            };

            // Raised through the synchronization context captured by RunWorkerAsync, so the bound
            // properties update on the thread that started the worker.
            worker.ProgressChanged += (o, args) =>
            {
                ProgressMessage = args.UserState.ToString();
                ProgressValue = args.ProgressPercentage;
            };

            // Per-item upload exceptions are caught inside UploadFile and UploadScreenshot.
            // args.Error therefore comes from the rest of DoWork, such as ProcessResult, and
            // replaces "Complete" with "Failed".
            worker.RunWorkerCompleted += (o, args) =>
            {
                ProgressValue = 100;
                ProgressMessage = "Complete";
                if (args.Error != null)
                {
                    ProgressMessage = "Failed";
                    Log.Error("Upload files to ticket fail.", args.Error);
                    AppBootstrapper.ShowInformationDialog("Upload Files to Ticket", args.Error.Message);
                }
                // IsBusy must be false before TryCloseAsync, otherwise CanCloseAsync refuses the
                // close.
                IsBusy = false;
                TryCloseAsync();
            };

            worker.RunWorkerAsync();
        }

        private static void ProcessResult(int ticketId, List<string> success, List<string> fail, List<string> errors)
        {
            // The note is built even when nothing succeeded, because the dialog still shows the
            // failures.
            var note = ConstructProcessResult(success, fail, errors);
            if (success.Any())
            {
                var httpTicketApi = IoC.Get<HttpTicketApi>();
                httpTicketApi.CreateTicketNote(new CreateTicketNoteRequest
                {
                    TicketId = ticketId,
                    Note = note
                });
            }

            // Called from the worker thread, so the dialog is queued onto the UI thread.
            Execute.BeginOnUIThread(() => AppBootstrapper.ShowInformationDialog("Upload Files to Ticket", note));
        }

        /// <summary>
        /// Example: success [a.pdf], fail [b.doc] and errors [msg] give "File[s] uploaded:", " *
        /// a.pdf", "File[s] that failed to upload:", " * b.doc", a blank line, "Error[s]:" and " *
        /// msg". The errors section appears only when something failed. It may hold fewer lines
        /// than failures, and both lists empty yield an empty string.
        /// </summary>
        private static string ConstructProcessResult(List<string> success, List<string> fail, List<string> errors)
        {
            var builder = new StringBuilder();
            if (success.Any())
            {
                builder.AppendLine("File[s] uploaded:");
                success.ForEach(name => builder.AppendFormat(" * {0}", name).AppendLine());
            }

            if (!fail.Any()) return builder.ToString();
            builder.AppendLine("File[s] that failed to upload:");
            fail.ForEach(name => builder.AppendFormat(" * {0}", name).AppendLine());
            builder.AppendLine().AppendLine("Error[s]:");
            errors.ForEach(error => builder.AppendFormat(" * {0}", error).AppendLine());
            return builder.ToString();
        }

        /// <summary>
        /// Refuses every close request while an upload is running.
        /// </summary>
        public override Task<bool> CanCloseAsync(CancellationToken cancellationToken = default)
        {
            if (IsBusy)
                return Task.FromResult(false);
            else
                return base.CanCloseAsync(cancellationToken);
        }

        public bool CanShowHelp
        {
            get { return !string.IsNullOrEmpty(HelpText); }
        }

        public string HelpText
        {
            get { return _helpText; }
            // Raises CanShowHelp as well, since it derives from HelpText.
            set
            {
                _helpText = value;
                NotifyOfPropertyChange(() => HelpText);
                NotifyOfPropertyChange(() => CanShowHelp);
            }
        }

        public ImageSource Icon
        {
            // Read from AppBootstrapper on every access, with no change notification.
            get { return AppBootstrapper.Icon; }
        }
    }
}
