/*
 * A form for creating a support ticket with an optional screenshot and file attachments.
 * SendTicket creates the ticket through HttpTicketApi and waits for its asynchronous callbacks. On
 * success, OnCreateTicketSuccess either starts a BackgroundWorker that uploads the screenshot and
 * each attachment against the new ticket id, or goes straight to CloseAndViewTicket. Both paths
 * end by asking the shell to show the ticket and then closing this screen. IsBusy and
 * FileUploadProgress drive the UI while this runs. Every activation resets the form from the
 * TicketConfig templates.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using Caliburn.Micro;
using CaltaVex.Classes;
using CaltaVex.Common.Net;
using CaltaVex.Helpers;
using CaltaVex.Models.Messaging;
using CaltaVex.Models.Server;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.Models.Server.Tickets;
using CaltaVex.Repository;
using CaltaVex.Repository.Server;
using Microsoft.Win32;
using ServiceStack;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;

namespace CaltaVex.ViewModels
{
    public class NewTicketViewModel : ValidatingScreen
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (NewTicketViewModel));
        /// <summary>
        /// Size limit in bytes for one attachment: 4 × 1024 × 1024 = 4194304, the "4MB" named in
        /// the AddAttachment dialog.
        /// </summary>
        private const int UploadMbLimit = 4194304;
        private TicketConfig _ticketConfig;
        private ObservableCollection<FileInfo> _attachments;
        private string _summary;
        private string _problemDescription;
        private byte[] _screenshot;
        private bool _isBusy;
        private int _progressValue;

        public NewTicketViewModel()
        {
            DisplayName = "New ticket";
            // Starts with no screenshot. ProblemDescriptionWithFiles and SetupWorkerToUploadFile
            // treat a null screenshot as absent.
            Screenshot = null;
            Attachments = new ObservableCollection<FileInfo>();
        }

        public NewTicketViewModel(TicketConfig tc) : this()
        {
            TicketConfig = tc;
            // The parameterless constructor runs first, so the config's display name replaces the
            // default "New ticket" title.
            DisplayName = TicketConfig.DisplayName;
        }

        public TicketConfig TicketConfig
        {
            get { return _ticketConfig; }
            set
            {
                _ticketConfig = value;
                NotifyOfPropertyChange(() => TicketConfig);
            }
        }

        public ObservableCollection<FileInfo> Attachments
        {
            get { return _attachments; }
            set
            {
                _attachments = value;
                NotifyOfPropertyChange(() => Attachments);
            }
        }

        [Required(ErrorMessage = "Summary is required")]
        public string Summary
        {
            get { return _summary; }
            set
            {
                _summary = value;
                NotifyOfPropertyChange(() => Summary);
            }
        }

        [Required(ErrorMessage = "Problem Description is required")]
        public string ProblemDescription
        {
            get { return _problemDescription; }
            set
            {
                _problemDescription = value;
                NotifyOfPropertyChange(() => ProblemDescription);
            }
        }

        public byte[] Screenshot
        {
            get { return _screenshot; }
            set
            {
                _screenshot = value;
                NotifyOfPropertyChange(() => Screenshot);
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public int FileUploadProgress
        {
            get { return _progressValue; }
            set
            {
                // Equal values are dropped, so the final ReportProgress(100) after a run that
                // already reached 100 raises no second change notification.
                if (_progressValue == value) return;
                _progressValue = value;
                NotifyOfPropertyChange(() => FileUploadProgress);
            }
        }

        public bool AllowScreenShot
        {
            // Read fresh from the shared ServerConfig on each get. No field backs it, so
            // OnActivatedAsync raises its change notice by hand. A missing UserConfig disables
            // screenshots.
            get
            {
                var serverConfig = IoC.Get<ServerConfig>();
                return serverConfig.UserConfig != null && !serverConfig.UserConfig.NoScreenShot;
            }
        }

        public void AddScreenshot()
        {
            // Minimizes the root window so it is not in the capture. The one-second sleep on the
            // worker gives the minimize time to take effect before the screen is grabbed.
            Execute.OnUIThread(() => AppBootstrapper.ChangeRootViewStatus(WindowState.Minimized));
            var worker = new BackgroundWorker();
            worker.DoWork += (o, args) =>
            {
                Thread.Sleep(1000);
                var jpg = ScreenshotHelper.PrintScreenToJpeg();
                // The restore and the Screenshot assignment are marshalled back to the UI thread
                // because the capture runs on the worker thread.
                Execute.BeginOnUIThread(() =>
                {
                    AppBootstrapper.ChangeRootViewStatus(WindowState.Normal);
                    Screenshot = jpg;
                });
            };
            worker.RunWorkerAsync();
        }

        public void RemoveScreenshot()
        {
            Screenshot = null;
        }

        protected override Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            // Each activation clears the previous state: templates refill the text fields, and
            // attachments and screenshot are emptied. A screen opened without a TicketConfig keeps
            // whatever Summary and ProblemDescription it had.
            IsBusy = false;
            if (TicketConfig != null)
            {
                Summary = TicketConfig.SummaryTemplate;
                ProblemDescription = TicketConfig.ProblemDescriptionTemplate;
            }
            Attachments.Clear();
            Screenshot = null;
            NotifyOfPropertyChange(() => AllowScreenShot);
            return Task.CompletedTask;
        }

        public void SendTicket()
        {
            // Nothing is sent when Validate returns false. Summary and ProblemDescription carry
            // DataAnnotations Required attributes.
            if (!Validate()) return;
            FileUploadProgress = 0;
            IsBusy = true;

            var internalNote = GetInternalNote();
            var ticketApi = IoC.Get<HttpTicketApi>();

            var createTicketRequest = new CreateTicketRequest
            {
                Summary = Summary,
                Description = ProblemDescriptionWithFiles(),
                MachineName = Environment.MachineName,
                InternalNote = internalNote,
                TicketTypeId = (TicketConfig != null) ? TicketConfig.TicketConfigID : (int?)null
            };

            // Returns at once. The outcome arrives later in OnCreateTicketSuccess or
            // OnCreateTicketError, and IsBusy stays true until one of them runs.
            ticketApi.CreateTicketAsync(createTicketRequest)
                    .Success(OnCreateTicketSuccess)
                    .Error(OnCreateTicketError);
        }

        /// <summary>
        /// Builds the four-line note of machine name, IP address, user name and domain. It has no
        /// trailing newline after the domain.
        /// </summary>
        static string GetInternalNote()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Machine name: {0}", Environment.MachineName).AppendLine()
                .AppendFormat("IP address: {0}", MachineIp.IpAddress).AppendLine()
                .AppendFormat("Username: {0}", Environment.UserName).AppendLine()
                .AppendFormat("Domain: {0}", Environment.UserDomainName);
            return sb.ToString();
        }

        private void OnCreateTicketSuccess(CreateTicketResponse response)
        {
            // A null response or a ticket id of zero or less counts as failure: the form is freed,
            // nothing is uploaded and there is no navigation.
            if (response == null || response.TicketID <= 0)
            {
                IsBusy = false;
                Log.Error("Create Ticket success but response is invalid Check Server side log");
                return;
            }
            Execute.BeginOnUIThread(() =>
            {
                IsBusy = false;
                // IsBusy is cleared here and set again by SetupWorkerToUploadFile when there is
                // anything to upload. Either way, CloseAndViewTicket is the final step.
                if (Screenshot != null || Attachments.Count > 0)
                {
                    SetupWorkerToUploadFile(response.TicketID);
                }
                else
                {
                    CloseAndViewTicket(response.TicketID);
                }
            });
        }

        private void OnCreateTicketError(Exception ex)
        {
            IsBusy = false;
            // Only frees the form and logs. The form stays open with its contents, so the user can
            // send again.
            NetEx.ErrorByTask(Log, "Create Ticket fail. Check Server side log", ex);
        }

        /// <summary>
        /// Appends a list of attachment names to the description. For example, "Printer jams" with
        /// a screenshot and report.pdf becomes "Printer jams", a blank line, "Attachments:",
        /// "Screenshot", "report.pdf". An empty screenshot array with no attachments returns the
        /// description unchanged.
        /// </summary>
        private string ProblemDescriptionWithFiles()
        {
            if ((Screenshot == null || Screenshot.Length == 0) && Attachments.Count == 0) return ProblemDescription;
            
            var sb = new StringBuilder();
            sb.AppendLine(ProblemDescription);
            sb.AppendLine().AppendLine("Attachments:");
            if (Screenshot != null && Screenshot.Length > 0)
                sb.AppendLine("Screenshot");

            foreach (var fileInfo in Attachments)
                sb.AppendLine(fileInfo.Name);

            return sb.ToString();
        }

        private void CloseAndViewTicket(int ticketid)
        {
            if (IsBusy) IsBusy = false;
            // Navigation only happens when the main window's DataContext is a ShellViewModel. The
            // screen closes in either case.
            var shell = Application.Current.MainWindow.DataContext as ShellViewModel;
            if (shell != null) shell.NavigateToTicketId(ticketid);
            TryCloseAsync();
        }

        private void SetupWorkerToUploadFile(int ticketid)
        {
            // Progress starts at 1 of attachments + 1 steps, plus one more for a screenshot. For
            // example, a screenshot and two files give 4 steps and report 25, 50, 75, 100. Two
            // files alone give 3 steps and report 33, 66, 100 through integer division.
            var worker = new BackgroundWorker {WorkerReportsProgress = true};
            worker.DoWork += (o, args) =>
            {
                var ticketApi = IoC.Get<HttpTicketApi>();
                var attCount = Attachments.Count;
                var totalUploadCount = Screenshot == null ? attCount + 1 : attCount + 2;
                var uploadCount = 1;

                worker.ReportProgress(uploadCount*100/totalUploadCount);
                if (Screenshot != null)
                {
                    UploadScreenshot(ticketApi, ticketid);
                    uploadCount++;
                    worker.ReportProgress(uploadCount*100/totalUploadCount);
                }

                for (var i = 0; i < attCount; i++)
                {
                    UploadFile(ticketApi, Attachments[i], ticketid);
                    uploadCount++;
                    worker.ReportProgress(uploadCount*100/totalUploadCount);
                }
                worker.ReportProgress(100);
            };
            // ProgressChanged and RunWorkerCompleted are raised on the thread that called
            // RunWorkerAsync, here the UI thread. This lets them set bound properties and
            // navigate.
            worker.ProgressChanged += (o, args) =>
            { FileUploadProgress = args.ProgressPercentage; };
            worker.RunWorkerCompleted += (o, args) => CloseAndViewTicket(ticketid);
            IsBusy = true;
            worker.RunWorkerAsync();
        }

        private void UploadScreenshot(HttpTicketApi ticketApi, int ticketid)
        {
            try
            {
                const string strFilename = "Screenshot.jpg";
                var fileAttachRequest = new FileAttachRequest {FullName = @"C:\Screenshot.jpg", Id = ticketid};
                ticketApi.UploadFileToTicket(fileAttachRequest, strFilename, Screenshot);
            }
            catch (Exception ex)
            {
                // A failed screenshot upload is only logged and does not stop the attachment
                // uploads.
                Log.Error("Upload screenshot error.", ex);
            }
        }

        public void AddAttachment()
        {
            var dialog = new OpenFileDialog
            {
                Filter = "Documents|*.*",
                Title = "Select a document file"
            };

            var result = dialog.ShowDialog();
            // A cancelled or closed dialog returns without change.
            if (result != true) return;
            var fileInfo = new FileInfo(dialog.FileName);
            if (fileInfo.Length > UploadMbLimit)
            {
                Execute.BeginOnUIThread(() => AppBootstrapper.ShowInformationDialog("File upload limit", string.Format("Upload file can not be larger than 4MB. Current file size: {0}", FileBytesToStringConverter.FormatBytes(fileInfo.Length))));
                return;
            }
            // A second pick of the same full path is ignored silently.
            if (Attachments.Any(finfo => finfo.FullName == fileInfo.FullName)) return;
            Attachments.Add(fileInfo);
        }

        private static void UploadFile(HttpTicketApi ticketApi, FileInfo fileinfo, int ticketid)
        {
            // A file deleted or moved after it was picked is skipped without any message.
            if (!fileinfo.Exists) return;
            try
            {
                var fileAttachRequest = new FileAttachRequest { FullName = fileinfo.FullName, Id = ticketid };
                ticketApi.UploadFileToTicket(fileAttachRequest, fileinfo);
            }
            catch (IOException ex)
            {
                Log.Error("Trouble on upload file: " + fileinfo.FullName, ex);
                Execute.BeginOnUIThread(() => AppBootstrapper.ShowInformationDialog("Unable to upload file", ex.Message));
            }
            catch (Exception ex)
            {
                Log.Error("Upload File Fail.", ex);
            }
        }

        public void RemoveFile(FileInfo fi)
        {
            // Removes by reference, the same FileInfo instance the view bound to.
            Attachments.Remove(fi);
        }
    }
}
