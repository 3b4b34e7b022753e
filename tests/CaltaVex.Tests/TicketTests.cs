using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web;
using Caliburn.Micro;
using CaltaVex.Common.Net;
using CaltaVex.Models.Server.Tickets;
using CaltaVex.ViewModels;
using Xunit;

namespace CaltaVex.Tests
{
    /// <summary>
    /// Caliburn's platform as the app's bootstrapper sets it (out of design mode), running UI-thread
    /// work on the calling thread; the previous platform comes back on Dispose.
    /// </summary>
    internal sealed class RunningPlatform : DefaultPlatformProvider, IDisposable
    {
        private readonly IPlatformProvider _previous = PlatformProvider.Current;

        public RunningPlatform()
        {
            PlatformProvider.Current = this;
        }

        public override bool InDesignMode
        {
            get { return false; }
        }

        public void Dispose()
        {
            PlatformProvider.Current = _previous;
        }
    }

    /// <summary>
    /// Every ticket request needs the server URL from the registry (Config, which also needs WPF's
    /// Key type), and TicketViewModel reads Config when built: neither runs here. So the lists are
    /// followed up to the page they ask for, and the request builders that the send paths use are
    /// called directly.
    /// </summary>
    [Collection("Program")]
    public class TicketTests
    {
        private sealed class Asked : Exception
        {
        }

        /// <summary>
        /// The page a move asks the list's LoadFunction for (null if none), stopping the load at its
        /// PageChanging event, before it reaches the server API.
        /// </summary>
        internal static int? PageAsked<T>(ConductorPagedCollectionView<T> list, System.Action move) where T : Screen
        {
            int? asked = null;
            EventHandler<Telerik.Windows.Data.PageChangingEventArgs> stop = (s, e) =>
            {
                asked = e.NewPageIndex;
                throw new Asked();
            };
            list.PageChanging += stop;
            try
            {
                move();
            }
            catch (Exception) when (asked != null)
            {
            }
            finally
            {
                list.PageChanging -= stop;
            }
            if (asked != null) list.IsPageChanging = false;
            return asked;
        }

        private static T Call<T>(object target, string name, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            return (T)type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance)
                .Invoke(target is Type ? null : target, args);
        }

        internal static void AssertPagesOfFifty<T>(ConductorPagedCollectionView<T> list) where T : Screen
        {
            list.PageSize = 10;
            Assert.Equal(50, list.PageSize);
            list.ItemCount = 50;
            Assert.False(list.CanChangePage);
            Assert.Equal(1, list.TotalNumOfPages);
            list.ItemCount = 101;
            Assert.True(list.CanChangePage);
            Assert.Equal(3, list.TotalNumOfPages);

            Assert.Equal(2, PageAsked(list, () => list.MoveToLastPage()));
            Assert.Equal(0, PageAsked(list, () => list.MoveToFirstPage()));
            Assert.Equal(1, PageAsked(list, () => list.MoveToNextPage()));
            Assert.Equal(0, PageAsked(list, list.RefreshCollection));
            // A second request is dropped while a page is loading.
            list.IsPageChanging = true;
            Assert.Null(PageAsked(list, () => list.MoveToNextPage()));
            list.IsPageChanging = false;
        }

        [Fact]
        public void TicketListsAskForWholePagesOfFiftyOneAtATime()
        {
            using (new RunningPlatform())
            {
                AssertPagesOfFifty(new TicketsViewModel());
                AssertPagesOfFifty(new ApprovalTicketsViewModel());
            }
        }

        [Fact]
        public void TicketsReloadOnActivationAndFilterChangeButSearchNeedsText()
        {
            using (new RunningPlatform())
            {
                // A detail without a ticket has nothing to load.
                Assert.True(((IActivate)new TicketViewModel()).ActivateAsync().Wait(1000));

                var tickets = new TicketsViewModel { IsSearchMode = true };
                Assert.Equal(0, PageAsked(tickets, () => ((IActivate)tickets).ActivateAsync()));
                Assert.False(tickets.IsSearchMode);
                Assert.True(tickets.SelectedTicketOwnerFilter.MyTickets);
                Assert.False(tickets.SelectedTicketStatusFilter.ClosedTickets);

                tickets.ItemCount = 120;
                Assert.Equal(0, PageAsked(tickets, () => tickets.SelectedTicketStatusFilter = new TicketsViewModel.TicketStatusFilter { ClosedTickets = true }));
                tickets.IsSearchMode = true;
                Assert.Equal(0, tickets.ItemCount);
                Assert.Null(PageAsked(tickets, () => tickets.SelectedTicketStatusFilter = new TicketsViewModel.TicketStatusFilter()));
                Assert.Null(PageAsked(tickets, tickets.Search));
                Assert.Null(PageAsked(tickets, () => tickets.MoveToNextPage()));
                tickets.SearchText = "printer";
                Assert.Equal(0, PageAsked(tickets, tickets.Search));
                // Back to the normal list, which search mode emptied.
                Assert.Equal(0, PageAsked(tickets, () => tickets.IsSearchMode = false));
            }
        }

        [Fact]
        public void OnlyTheApprovalListKeepsABadgeAndItsCountWaitsForAPageLoad()
        {
            var tickets = new TicketsViewModel { CountOnMenu = 4 };
            Assert.Null(tickets.CountOnMenu);
            var approvals = new ApprovalTicketsViewModel { CountOnMenu = 4, IsPageChanging = true };
            Assert.Equal(4, approvals.CountOnMenu);
            // The count request is skipped while a page is loading (it would otherwise go to the API here).
            approvals.UiRefresh(true);
            approvals.UpdateApprovalTicketCount();
            Assert.Equal(4, approvals.CountOnMenu);
        }

        [Fact]
        public void TicketTypeWithFormPathAndQueryOpensTheWebFormOtherwiseThePlainForm()
        {
            Assert.Equal("New ticket", Assert.IsType<NewTicketViewModel>(TicketConfig.Create(null)).DisplayName);
            var plainConfig = new TicketConfig { DisplayName = "Printer", FormUrlPath = "/forms/printer", FormUrlQuery = " " };
            NewTicketViewModel plain = Assert.IsType<NewTicketViewModel>(TicketConfig.Create(plainConfig));
            Assert.Same(plainConfig, plain.TicketConfig);
            Assert.Equal("Printer", plain.DisplayName);
            NewTicketFormViewModel form = Assert.IsType<NewTicketFormViewModel>(
                TicketConfig.Create(new TicketConfig { DisplayName = "Onboarding", FormUrlPath = "/forms/on", FormUrlQuery = "form=7" }));
            Assert.Equal("Onboarding", form.DisplayName);
            Assert.Null(form.GetFormQuery());
        }

        [Fact]
        public void NewTicketStartsFromItsTypesTemplatesAndIsSentOnlyWhenValid()
        {
            var ticket = new NewTicketViewModel(new TicketConfig { DisplayName = "Printer", SummaryTemplate = "Printer: ", ProblemDescriptionTemplate = "Model:" })
            {
                Summary = "old",
                Screenshot = new byte[] { 1 }
            };
            ticket.Attachments.Add(new FileInfo("a.pdf"));
            ((IActivate)ticket).ActivateAsync().Wait();
            Assert.Equal("Printer: ", ticket.Summary);
            Assert.Equal("Model:", ticket.ProblemDescription);
            Assert.Empty(ticket.Attachments);
            Assert.Null(ticket.Screenshot);

            ticket.Summary = " ";
            ticket.ProblemDescription = null;
            ticket.SendTicket();
            Assert.False(ticket.IsBusy);
            Assert.Equal("Summary is required\nProblem Description is required", ticket.Error);
            Assert.Equal("Summary is required", ticket["Summary"]);
            Assert.Null(ticket["Attachments"]);
            ticket.Summary = "Printer jams";
            ticket.ProblemDescription = "Tray 2";
            Assert.True(ticket.Validate());
            Assert.Null(ticket.Error);
        }

        [Fact]
        public void TicketDescriptionListsAttachmentNamesAndTheInternalNoteNamesTheMachine()
        {
            var ticket = new NewTicketViewModel { ProblemDescription = "Printer jams" };
            Assert.Equal("Printer jams", Call<string>(ticket, "ProblemDescriptionWithFiles"));
            ticket.Screenshot = new byte[0];
            Assert.Equal("Printer jams", Call<string>(ticket, "ProblemDescriptionWithFiles"));
            ticket.Screenshot = new byte[] { 1 };
            ticket.Attachments.Add(new FileInfo(Path.Combine(Path.GetTempPath(), "a.pdf")));
            string nl = Environment.NewLine;
            Assert.Equal("Printer jams" + nl + nl + "Attachments:" + nl + "Screenshot" + nl + "a.pdf" + nl,
                Call<string>(ticket, "ProblemDescriptionWithFiles"));
            ticket.Screenshot = null;
            Assert.Equal("Printer jams" + nl + nl + "Attachments:" + nl + "a.pdf" + nl, Call<string>(ticket, "ProblemDescriptionWithFiles"));

            Assert.Equal(string.Join(nl, "Machine name: " + Environment.MachineName, "IP address: " + MachineIp.IpAddress,
                    "Username: " + Environment.UserName, "Domain: " + Environment.UserDomainName),
                Call<string>(typeof(NewTicketViewModel), "GetInternalNote"));
        }

        [Fact]
        public void FormQueryKeepsTheTypesQueryAndAddsMachineIpAndSummary()
        {
            var form = new NewTicketFormViewModel(new TicketConfig { SummaryTemplate = "New starter" });
            var query = HttpUtility.ParseQueryString(Call<string>(form, "AdditionalQuery", "form=7&who=a b"));
            Assert.Equal(new[] { "form", "who", "MachineName", "IP", "Summary" }, query.AllKeys);
            Assert.Equal("a b", query["who"]);
            Assert.Equal(Environment.MachineName, query["MachineName"]);
            Assert.Equal(MachineIp.IpAddress, query["IP"]);
            Assert.Equal("New starter", query["Summary"]);

            var noSummary = HttpUtility.ParseQueryString(Call<string>(new NewTicketFormViewModel(), "AdditionalQuery", "form=7"));
            Assert.Equal(new[] { "form", "MachineName", "IP" }, noSummary.AllKeys);
        }

        [Fact]
        public void UploadNeedsAFileOrScreenshotAndCannotCloseWhileBusy()
        {
            var upload = new UploadDocumentViewModel(42);
            Assert.Equal("Upload documents to Ticket 42", upload.DisplayName);
            Assert.False(upload.CanSend);
            upload.UploadFiles();
            Assert.False(upload.IsBusy);
            upload.Screenshot = new byte[] { 1 };
            Assert.True(upload.CanSend);
            upload.RemoveScreenshot();
            Assert.False(upload.CanSend);
            upload.FilesCollection.Add(new FileInfo("a.pdf"));
            Assert.True(upload.CanSend);

            Assert.True(upload.CanCloseAsync().Result);
            upload.IsBusy = true;
            Assert.False(upload.CanCloseAsync().Result);
        }

        [Fact]
        public void UploadSummaryListsUploadedFilesThenFailuresWithTheirErrors()
        {
            string nl = Environment.NewLine;
            Func<string[], string[], string[], string> summary = (ok, failed, errors) => Call<string>(typeof(UploadDocumentViewModel),
                "ConstructProcessResult", new List<string>(ok), new List<string>(failed), new List<string>(errors));

            Assert.Equal("File[s] uploaded:" + nl + " * Screenshot.jpg" + nl + " * a.pdf" + nl,
                summary(new[] { "Screenshot.jpg", "a.pdf" }, new string[0], new string[0]));
            Assert.Equal("File[s] uploaded:" + nl + " * a.pdf" + nl + "File[s] that failed to upload:" + nl + " * b.doc" + nl + " * c.xls" + nl
                    + nl + "Error[s]:" + nl + " * b.doc is locked" + nl,
                summary(new[] { "a.pdf" }, new[] { "b.doc", "c.xls" }, new[] { "b.doc is locked" }));
        }

        [Fact]
        public void ANoteIsSentTrimmedAndAnEmptyOneCannotBeAdded()
        {
            var note = new NoteViewModel("Close ticket 7", "Why?");
            Assert.Equal("Close ticket 7", note.DisplayName);
            Assert.Equal("Why?", note.PlaceholderText);
            Assert.False(note.CanAddNote);
            Assert.Null(note.GetNote());
            note.Note = "";
            Assert.False(note.CanAddNote);
            note.Note = "  fixed by restart \r\n";
            Assert.True(note.CanAddNote);
            Assert.Equal("fixed by restart", note.GetNote());
            note.Note = "  ";
            Assert.Equal("  ", note.GetNote());
            Assert.False(note.CanShowHelp);
            note.HelpText = "help";
            Assert.True(note.CanShowHelp);
        }
    }
}
