using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using BrideMex.Messaging.ServiceModel;
using BrideMex.Messaging.ServiceModel.Chat;
using BrideMex.Messaging.ServiceModel.Types;
using Caliburn.Micro;
using CaltaVex.Messaging;
using CaltaVex.Models.Messaging;
using CaltaVex.ViewModels;
using Xunit;

namespace CaltaVex.Tests
{
    using ServiceModelConstants = BrideMex.Messaging.ServiceModel.Constants;

    [Collection("Program")]
    public class ChatTests
    {
        private static ChatRoom Room()
        {
            return new ChatRoom
            {
                RoomId = "room1", Type = "ticket", TypeId = 42, DisplayName = "Ticket 42", Summary = "Printer jams", CompanyName = "Acme",
                Subs = new List<User>
                {
                    new User { UserId = "me", Name = "Me", State = ServiceModelConstants.StateAvailable },
                    new User { UserId = "eng", Name = "Engineer", IsMember = true, State = ServiceModelConstants.StateAvailable },
                },
            };
        }

        // Every chat event reaches the aggregator's handlers through ChatReceiver and NonBlockPublisher.
        [Fact]
        public void ChatEventsFromTheStreamReachTheHandlers()
        {
            using (MessagingProgram program = new MessagingProgram())
            {
                program.Connect();
                SseUser eng = new SseUser { UserId = "eng", Name = "Engineer", IsMember = true };
                program.Server.Push(
                    TestServer.Event(ChatMessageToRoom.Selector, new ChatMessageToRoom { From = eng, ToRoomId = "room1", Message = "hello" }),
                    TestServer.Event(UserTyping.Selector, new UserTyping { FromUserId = "eng", ToRoomId = "room1" }),
                    TestServer.Event(RoomSubsChanged.Selector, new RoomSubsChanged { ToRoomId = "room1", Enters = new[] { eng }, Leaves = new[] { "old" } }),
                    TestServer.Event(UserStateUpdated.Selector, new UserStateUpdated { UserAuthId = "eng", State = ServiceModelConstants.StateAway }),
                    TestServer.Event(UserSubsUpdated.Selector, new UserSubsUpdated { ETag = "e1" }),
                    TestServer.Event(ChatRoomInvite.Selector, new ChatRoomInvite { From = eng, Room = new DenormalizedChatRoom { RoomId = "room2", TypeId = 7 } }),
                    TestServer.Event(CancelChatRoomInvite.Selector, new CancelChatRoomInvite { RoomId = "room2" }),
                    TestServer.Event(LeftQueue.Selector, new LeftQueue { RoomId = "room3", Timeout = true }),
                    TestServer.Event(RoomWaitingListUpdated.Selector, new RoomWaitingListUpdated { ETag = "w1", RemovedIds = new[] { "room4" } }));

                Subscriber received = program.Subscriber;
                Assert.Equal("eng", received.WaitFor<ChatMessageToRoom>(m => m.Message == "hello").From.UserId);
                Assert.Equal("eng", received.WaitFor<UserTyping>().FromUserId);
                Assert.Equal(new[] { "old" }, received.WaitFor<RoomSubsChanged>().Leaves);
                Assert.Equal(ServiceModelConstants.StateAway, received.WaitFor<UserStateUpdated>().State);
                Assert.Equal("e1", received.WaitFor<UserSubsUpdated>().ETag);
                Assert.Equal(7, received.WaitFor<ChatRoomInvite>().Room.TypeId);
                Assert.Equal("room2", received.WaitFor<CancelChatRoomInvite>().RoomId);
                Assert.True(received.WaitFor<LeftQueue>().Timeout);
                Assert.Equal(new[] { "room4" }, received.WaitFor<RoomWaitingListUpdated>().RemovedIds);
            }
        }

        // A forced state goes to the engine's own channel (not the aggregator), which keeps and republishes it
        // and does not echo it to the server.
        [Fact]
        public void AForcedStateGoesToTheEngineWithoutAnEcho()
        {
            using (MessagingProgram program = new MessagingProgram())
            {
                program.Connect();
                Assert.True(MessagingProgram.Wait(() => program.StateUpdates.Length >= 2));
                Thread.Sleep(200);
                int posted = program.StateUpdates.Length;
                int published = program.Subscriber.Messages.OfType<ConnectionStateChanged>().Count(m => !m.IsConnectedChanged);

                program.Server.Push(TestServer.Event(ForceChangeState.Selector, new ForceChangeState { NewState = ServiceModelConstants.StateDoNotDisturb }));

                Assert.True(MessagingProgram.Wait(() => program.Subscriber.Messages.OfType<ConnectionStateChanged>().Count(m => !m.IsConnectedChanged) > published));
                Assert.Equal(ServiceModelConstants.StateDoNotDisturb, program.Engine.State);
                Thread.Sleep(200);
                Assert.Equal(posted, program.StateUpdates.Length);
            }
        }

        // A joined ticket chat opens a session that takes the room's type, id, name and summary; a refresh
        // takes them again from the same room only.
        [Fact]
        public void AJoinedTicketChatOpensASessionWithTheRoomsTypeIdNameAndSummary()
        {
            using (MessagingProgram program = new MessagingProgram())
            {
                ChatSessionsViewModel sessions = new ChatSessionsViewModel(program.Aggregator);
                program.Aggregator.PublishOnBackgroundThreadAsync(new ClientJoinTicketChatResponse { Room = Room(), InQueue = true });
                Assert.True(MessagingProgram.Wait(() => sessions.ActiveItem != null));

                ChatSessionViewModel session = sessions.ActiveItem;
                Assert.Equal(new object[] { "room1", "ticket", 42, "Ticket 42", "Printer jams", "Acme" },
                    new object[] { session.RoomId, session.Type, session.TypeId, session.DisplayName, session.Summary, session.CompanyName });
                Assert.Equal(new[] { "me", "eng" }, session.Subs.Select(s => s.UserId));
                Assert.True(session.RequestView.IsRequesting);
                Assert.True(sessions.ShowPanel && IoC.Get<ChatSessionsIndicator>().ShowPanel);

                ChatRoom refreshed = Room();
                refreshed.Summary = "Printer fixed";
                refreshed.Subs.Remove(refreshed.Subs.First());
                session.RefreshRoom(refreshed);
                Assert.Equal("Printer fixed", session.Summary);
                Assert.Equal(new[] { "eng" }, session.Subs.Select(s => s.UserId));
                Assert.True(IoC.Get<ICache>().GetRoomUsersRetrieved("room1"));

                ChatRoom other = Room();
                other.RoomId = "room2";
                other.Summary = "Other";
                session.RefreshRoom(other);
                Assert.Equal("Printer fixed", session.Summary);
            }
        }

        // SendMessage sends the trimmed NewMessage while chatting and publishes a badges reply; blank text or
        // no other member online sends nothing; the box is cleared each time.
        [Fact]
        public void SendMessageSendsTheTypedTextOnlyWhileChatting()
        {
            using (MessagingProgram program = new MessagingProgram())
            {
                program.Body = request => request.Path.EndsWith("/chat/sendmsg")
                    ? ServiceStack.Text.JsonSerializer.SerializeToString(new UserSendMsgToRoomResponse { Message = new ChatMessageToRoom { MsgType = ChatMessageType.Badges, ToRoomId = "room1", Message = "3" } })
                    : "{}";
                program.Connect();
                ChatSessionViewModel session = new ChatSessionViewModel(Room(), program.Aggregator, program.Engine, program.Config);

                session.NewMessage = "  hello  ";
                session.SendMessage();
                Assert.Equal(string.Empty, session.NewMessage);
                TestRequest sent = program.Server.WaitFor(r => r.Path == "/msp/msp1/chat/sendmsg");
                Assert.NotNull(sent);
                UserSendMsgToRoom body = sent.Read<UserSendMsgToRoom>();
                Assert.Equal(new object[] { "sub1", "msp1", "room1", "hello" }, new object[] { body.From, body.Msp, body.RoomId, body.Message });
                Assert.NotNull(program.Subscriber.WaitFor<ChatMessageToRoom>(m => m.MsgType == ChatMessageType.Badges));

                session.NewMessage = "   ";
                session.SendMessage();
                session.Subs.Single(s => s.UserId == "eng").State = ServiceModelConstants.StateOffline;
                session.NewMessage = "anyone?";
                session.SendMessage();
                Thread.Sleep(200);
                Assert.Equal(string.Empty, session.NewMessage);
                Assert.Single(program.Server.Requests, r => r.Path.EndsWith("/chat/sendmsg"));
            }
        }

        // Typing notices go out at most once per 3 s; leaving deletes the room subscription.
        [Fact]
        public void TypingIsSentAtMostEveryThreeSecondsAndLeavingDeletesTheRoom()
        {
            using (MessagingProgram program = new MessagingProgram())
            {
                program.Connect();
                ChatSessionViewModel session = new ChatSessionViewModel(Room(), program.Aggregator, program.Engine, program.Config);

                session.Typing();
                session.Typing();
                TestRequest typing = program.Server.WaitFor(r => r.Path == "/msp/msp1/chat/typing");
                Assert.NotNull(typing);
                UserTypingInRoom body = typing.Read<UserTypingInRoom>();
                Assert.Equal(new object[] { "sub1", "msp1", "room1" }, new object[] { body.From, body.Msp, body.RoomId });

                session.LeaveRoom();
                TestRequest leave = program.Server.WaitFor(r => r.Method == "DELETE");
                Assert.NotNull(leave);
                Assert.Equal("/msp/msp1/chat/leave?RoomId=room1", leave.Path + WebUtility.UrlDecode(leave.Query));
                Assert.Single(program.Server.Requests, r => r.Path.EndsWith("/chat/typing"));
            }
        }

        // ChatEx: system and command lines carry a prefix, matched in any case after blanks; the system
        // prefix is stripped for display, and a bare prefix leaves nothing.
        [Fact]
        public void SystemAndCommandPrefixesAreAddedRecognisedAndStripped()
        {
            Assert.Equal("/sys: joined", ChatEx.SysMessage("joined"));
            Assert.Equal("/cmd: ticketid=5", ChatEx.CmdMessage("ticketid=5"));
            Assert.True(ChatEx.IsSysMessage(" /SYS: x") && ChatEx.IsCmdMessage("/Cmd: x"));
            Assert.False(ChatEx.IsSysMessage("hi /sys: x") || ChatEx.IsCmdMessage(null) || ChatEx.IsSysMessage(ChatEx.CmdMessage("x")));
            Assert.Equal("joined", ChatEx.SysMessage("joined").RemoveSysPrefix());
            Assert.Equal("plain", "plain".RemoveSysPrefix());
            Assert.Equal(string.Empty, "/sys: ".RemoveSysPrefix());
        }
    }
}
