using System;
using System.Threading.Tasks;
using CaltaVex.Repository.Server;
using CaltaVex.ViewModels;
using Xunit;

namespace CaltaVex.Tests
{
    /// <summary>
    /// On Linux every Http*Api call that passes its argument checks stops in
    /// ServiceStackEx.GetQueryUri: Config cannot load (WPF's Key type in its fields, registry
    /// below), so it throws FileNotFoundException at once, and no request reaches a server. The
    /// "no service URL" fault (FromError → .Error) is therefore out of reach; the argument checks
    /// take the same FromError → .Error route and run before any URL is needed.
    /// </summary>
    [Collection("Program")]
    public class ApiTests
    {
        private static void AssertFailsThroughError<TException>(Task task) where TException : Exception
        {
            bool succeeded = false;
            Exception seen = null;
            Task chain = task.Success(() => succeeded = true).Error(ex => seen = ex);
            Assert.Throws<AggregateException>(() => chain.Wait());
            Assert.False(succeeded);
            Assert.IsType<TException>(seen);
        }

        [Fact]
        public void ACallWithoutItsRequestFailsThroughErrorBeforeAnyUrlIsBuilt()
        {
            var tickets = new HttpTicketApi(null);
            AssertFailsThroughError<ArgumentNullException>(tickets.GetTicketsAsync(null));
            AssertFailsThroughError<ArgumentNullException>(tickets.SearchTicketsAsync(null));
            AssertFailsThroughError<ArgumentNullException>(tickets.GetApprovalTicketsAsync(null));
            AssertFailsThroughError<ArgumentOutOfRangeException>(tickets.GetTicketDetailAsync(0));
            AssertFailsThroughError<ArgumentNullException>(tickets.CreateTicketAsync(null));
            AssertFailsThroughError<ArgumentNullException>(tickets.ApproveTicketAsync(null));
            Assert.Throws<ArgumentOutOfRangeException>(() => tickets.UploadFileToTicket(new Models.Server.RESTful.FileAttachRequest { Id = 0 }, "a", new byte[] { 1 }));
            Assert.Throws<ArgumentOutOfRangeException>(() => tickets.UploadFileToTicket(new Models.Server.RESTful.FileAttachRequest { Id = 7 }, "a", new byte[0]));

            var invoices = new HttpInvoiceApi(null);
            AssertFailsThroughError<ArgumentNullException>(invoices.GetInvoices(null));
            AssertFailsThroughError<ArgumentNullException>(invoices.FlagInvoiceAsync(null));
            AssertFailsThroughError<ArgumentNullException>(new HttpRecommendationApi(null).GetRecommendationsAsync(null));
            var notifications = new HttpNotificationApi(null);
            AssertFailsThroughError<ArgumentNullException>(notifications.GetNotificationsAsync(null));
            AssertFailsThroughError<ArgumentNullException>(notifications.ReadNotificationAsync(null));
            AssertFailsThroughError<ArgumentNullException>(new HttpLearningApi(null).GetLearningsByCategoryAsync(""));
            // A service address without a scheme gives no URL to build on.
            Assert.Null("desk.example".ToUriWithPath("/api/Messaging/GetChatRoom"));
        }

        [Fact]
        public void InvoiceAndRecommendationListsAskForWholePagesOfFiftyOneAtATime()
        {
            using (new RunningPlatform())
            {
                TicketTests.AssertPagesOfFifty(new InvoicesViewModel());
                var recommendations = new RecommendationsViewModel();
                Assert.False(recommendations.SelectedFilter.Closed);
                TicketTests.AssertPagesOfFifty(recommendations);
            }
        }
    }
}
