using BrideMex.Messaging.ServiceModel;
using BrideMex.Messaging.ServiceModel.Types;
using Xunit;

namespace CaltaVex.Tests
{
    using Constants = BrideMex.Messaging.ServiceModel.Constants;

    public class ServiceModelRulesTests
    {
        [Fact]
        public void ClientChannelsAreNormalisedAndTheCompanyChannelNeedsACompany()
        {
            Assert.Equal(new[] { "acme~all", "acme~client", "acme~company~5" }, ChannelHelper.GetClientChannels("  Acme ", 5));
            Assert.Equal(new[] { "acme~all", "acme~client" }, ChannelHelper.GetClientChannels("acme", -1));
            Assert.Null(ChannelHelper.GetClientChannels("  ", 5));
            Assert.Null(ChannelHelper.GetChannelCompany(null, 5));
            Assert.Equal("acme~company~7", ChannelHelper.GetChannelCompany("ACME", 7L));
        }

        [Fact]
        public void MemberChannelsEndWithPrimaryOrClientMember()
        {
            Assert.Equal(new[] { "acme~all", "acme~member", "acme~pmember" }, ChannelHelper.GetMemberChannels("Acme", true));
            Assert.Equal(new[] { "acme~all", "acme~member", "acme~cmember" }, ChannelHelper.GetMemberChannels("Acme", false));
        }

        [Fact]
        public void ClientVersionNamesTheGivenAssembly()
        {
            var assembly = typeof(ServiceModelRulesTests).Assembly;
            Assert.Equal("DdClient/" + assembly.GetName().Version, RequestAssist.GetClientVersion(assembly));
            Assert.Equal("DdVersion", RequestAssist.DdVersionHeader);
        }

        [Fact]
        public void RoleSetsAdmitAdminOnServerAndTheGenericMemberRole()
        {
            Assert.Equal(new[] { "admin", "server" }, RolesHelper.Server);
            Assert.Equal(new[] { "member", "pmember" }, RolesHelper.PrimaryMember);
            Assert.Equal(new[] { "member", "cmember" }, RolesHelper.ClientMember);
        }

        [Fact]
        public void PopulateWithRoomCopiesTheDisplayFieldsButKeepsTheTargetsId()
        {
            var from = new ChatRoom { RoomId = "from", DisplayName = "Printer", Summary = "Jams", CompanyName = "Acme", Type = "ticket", TypeId = 42 };
            var to = new ChatRoom { RoomId = "to" };

            Assert.Same(to, to.PopulateWithRoom(from));
            Assert.Equal("to", to.RoomId);
            Assert.Equal("Printer", to.DisplayName);
            Assert.Equal("Jams", to.Summary);
            Assert.Equal("Acme", to.CompanyName);
            Assert.Equal("ticket", to.Type);
            Assert.Equal(42, to.TypeId);
            Assert.Same(to, to.PopulateWithRoom(null));
            Assert.Equal("Printer", to.DisplayName);
        }

        [Fact]
        public void UserTypeIsTheMiddleOfAThreePartIdAndMustBeKnown()
        {
            Assert.Equal("m", Constants.GetUserType("acme~m~42"));
            Assert.Equal("wch", Constants.GetUserType("acme~wch~1"));
            Assert.Null(Constants.GetUserType("acme~x~42"));
            Assert.Null(Constants.GetUserType("acme~m"));
            Assert.Null(Constants.GetUserType(""));
            Assert.True(Constants.IsMember("m"));
            Assert.False(Constants.IsMember("c"));
        }

        [Fact]
        public void ToUserNeedsAKnownTypeAndAPositiveEntityId()
        {
            var user = new UserConnectionInfo { Name = "Ann", UserId = "acme~m~42", State = Constants.StateAvailable }.ToUser();
            Assert.Equal(42, user.EntityId);
            Assert.True(user.IsMember);
            Assert.Equal("Ann", user.Name);
            Assert.False(new UserConnectionInfo { UserId = "acme~c~7" }.ToUser().IsMember);
            Assert.Null(new UserConnectionInfo { UserId = "acme~m~0" }.ToUser());
            Assert.Null(new UserConnectionInfo { UserId = "acme~m~abc" }.ToUser());
            Assert.Null(new UserConnectionInfo { UserId = "acme~q~3" }.ToUser());
            Assert.Null(new UserConnectionInfo().ToUser());
        }

        [Fact]
        public void EveryMspPrefixedRouteBindsTheMsp()
        {
            foreach (System.Type type in typeof(ChatRoom).Assembly.GetTypes())
                foreach (ServiceStack.RouteAttribute route in type.GetCustomAttributes(typeof(ServiceStack.RouteAttribute), false))
                    if (route.Path.StartsWith("/msp/")) Assert.StartsWith("/msp/{Msp}/", route.Path);
        }

        [Fact]
        public void StatesTranslateToTextAndUnknownOtherwise()
        {
            Assert.Equal("Offline", Constants.TranslateState(Constants.StateOffline));
            Assert.Equal("Away", Constants.TranslateState(Constants.StateAway));
            Assert.Equal("Available", Constants.TranslateState(Constants.StateAvailable));
            Assert.Equal("Do Not Disturb", Constants.TranslateState(Constants.StateDoNotDisturb));
            Assert.Equal("Unknown", Constants.TranslateState(-1));
        }
    }
}
