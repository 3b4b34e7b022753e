/*
 * Builds and appends to a WPF FlowDocument that shows chat for a room, grouping content into one
 * daily section per local calendar day, each with a centred date header followed by chat sections.
 * A chat section holds consecutive messages from one sender (or consecutive system messages) under
 * a coloured name-and-time header, and a new one starts when the sender changes or a user's
 * messages are more than five minutes apart. Live messages enter through AddChatMessage,
 * AddSystemMessage and AddSysMessage and always go to the end. Loaded history goes through
 * AddHistory and is inserted at the front. Section tags (DailySectionTag, ChatSectionTag,
 * DateHeaderTag) are the shared state that decides where each new message lands.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Caliburn.Micro;
using BrideMex.Common;
using CaltaVex.Messaging;
using CaltaVex.Repository;
using BrideMex.Messaging.ServiceModel;
using BrideMex.Messaging.ServiceModel.Chat;
using BrideMex.Messaging.ServiceModel.Types;
using ServiceStack.Logging;
using ILog = ServiceStack.Logging.ILog;
using LogManager = ServiceStack.Logging.LogManager;
using Color = System.Windows.Media.Color;
using FontFamily = System.Windows.Media.FontFamily;
using Paragraph = System.Windows.Documents.Paragraph;
using Rectangle = System.Windows.Shapes.Rectangle;
using TextAlignment = System.Windows.TextAlignment;
using Thickness = System.Windows.Thickness;

namespace CaltaVex.Controls {
    public static class ChatDocumentEx {
        /// <summary>
        /// The two leading spaces separate the time from the sender name in the header run; 14:05
        /// formats as "  2:05 PM" under an en-US culture.
        /// </summary>
        private const string TimeFormat = "  h:mm tt";

        /// <summary>
        /// Drawn with the FontAwesome family in front of every system message paragraph.
        /// </summary>
        private const char InfoChar = '\uF129';

        #region public static API

        /// <summary>
        /// Zero page padding and the shared background brush; the other members only ever add
        /// Section blocks to the top level of this document.
        /// </summary>
        public static FlowDocument CreateDocument() {
            return new FlowDocument {
                PagePadding = ZeroThickness,
                Background = DocumentBackground
            };
        }

        /// <summary>
        /// Key stored in ChatSectionTag for system sections, so system messages group like a sender
        /// of their own and never merge with a user's section.
        /// </summary>
        public const string TagSystem = "system";

        private static readonly ILog Log = LogManager.GetLogger(typeof(ChatDocumentEx));

        private static ServerConfig _serverConfig;

        /// <summary>
        /// Resolved from the IoC container on first access and cached for the life of the process.
        /// </summary>
        public static ServerConfig ServerConfig => _serverConfig ?? (_serverConfig = IoC.Get<ServerConfig>());

        /// <summary>
        /// Null when the messaging config fails MessagingHelper.IsValid, so no sender id equals it
        /// and no message is styled as the user's own.
        /// </summary>
        public static string UserId => MessagingHelper.IsValid(ServerConfig.Messaging) ? ServerConfig.Messaging.UserAuthId : null;

        public static bool IsSystemSection(this Section section) {
            if (section == null) {
                return false;
            }

            var tag = section.Tag as ChatSectionTag;
            return tag != null && tag.Key == TagSystem;
        }

        /// <summary>
        /// Decides whether a message needs a new chat section. It returns true when there is no tag
        /// or the key (sender id or TagSystem) differs. With the same key and no time it returns
        /// false, which is how system messages always merge. Otherwise it converts time to UTC and
        /// compares it with tag.Last, which AddMessageToSection moves to the latest message.
        /// Example: Last 10:00 UTC, message 10:04 gives 4 minutes and appends; 10:06 gives 6
        /// minutes and starts a new section.
        /// </summary>
        public static bool ShouldCreate(this ChatSectionTag tag, string key, DateTime? time) {
            if (tag == null || tag.Key != key) {
                return true;
            }

            if (!time.HasValue) {
                return false;
            }

            var utcTime = time.Value.Kind == DateTimeKind.Utc ? time.Value : time.Value.ToUniversalTime();
            var utcTimeDiff = utcTime - tag.Last;
            
            return utcTimeDiff.TotalMinutes > 5;
        }

        /// <summary>
        /// Groups a page of history by local day into temporary section lists and then splices them
        /// in at the top of the document. It walks the array from the last index down to 0, so the
        /// last element is placed first within its day. Messages whose UserId is not in UserLookup
        /// are silently skipped.
        /// </summary>
        public static void AddHistory(this FlowDocument doc, ChatRoomMessages messages) {
            if (doc == null) {
                Log.Error("Cannot add message to null FlowDocument");
                return;
            }

            if (messages == null || messages.Messages.IsEmpty()) return;

            var messageLength = messages.Messages.Length;

            var daySectionLookup = new Dictionary<string, TempDailyHistory>();

            var userLookup = messages.UserLookup.ToLookup();
            for (var i = messageLength - 1; i >= 0; i--) {
                var message = messages.Messages[i];
                var pair = userLookup.Get(message.UserId);
                if (pair == null) {
                    continue;
                }

                // The "yy-MM-dd" key has the same format as DailySectionTag.DateKey, so history
                // days can be matched against days already in the document.
                var key = message.Time.ToLocalTime().ToString("yy-MM-dd");
                TempDailyHistory dayHistory;
                daySectionLookup.TryGetValue(key, out dayHistory);
                if (dayHistory == null) {
                    dayHistory = new TempDailyHistory() {
                        Date = message.Time.ToLocalTime()
                    };
                    daySectionLookup[key] = dayHistory;
                }

                dayHistory.Sections.AddHistory(message, pair);
            }

            doc.AddHistoriesToFront(daySectionLookup);
        }

        /// <summary>
        /// Ordinal ordering of "yy-MM-dd" keys is chronological, so groups run oldest to newest.
        /// Only the newest group can merge with the document's current first day, and only when the
        /// keys are equal. Its sections go in after that day's date header, and its slot is nulled
        /// so it is not also wrapped as a new day. The remaining days are inserted before the first
        /// block in reverse, which leaves them in ascending order ahead of existing content.
        /// Example: days A, B: B goes in first, then A before it, giving A, B, existing.
        /// </summary>
        private static void AddHistoriesToFront(this FlowDocument doc, Dictionary<string, TempDailyHistory> daySectionLookup) {
            var groups = daySectionLookup.OrderBy(pair => pair.Key).Select(pair => new Models.TokenValuePair<string, TempDailyHistory>(pair.Key, pair.Value)).ToArray();

            if (groups.IsEmpty()) return;

            var last = groups.Last();
            var firstDaySection = doc.Blocks.FirstBlock as Section;
            var firstDaySectionTag = firstDaySection == null ? null : firstDaySection.Tag as DailySectionTag;

            if (firstDaySectionTag != null && firstDaySectionTag.DateKey == last.Token) {
                firstDaySection.AddBlocksToFront(last.Value.Sections);
                groups[groups.Length - 1] = null;
            }

            var dailySections = groups.Where(pair => pair != null)
                                      .Select(pair => pair.Value.Sections.ConvertToDailySection(pair.Token, pair.Value.Date)).ToArray();

            if (dailySections.IsEmpty()) return;

            var blocks = doc.Blocks;
            if (blocks.IsEmpty() || blocks.FirstBlock == null) {
                blocks.AddRange(dailySections);
            }
            else {
                for (var i = dailySections.Length - 1; i >= 0; i--) {
                    blocks.InsertBefore(blocks.FirstBlock, dailySections[i]);
                }
            }
        }

        /// <summary>
        /// Wraps one day's chat sections in a daily section. The date header is added first because
        /// AddBlocksToFront relies on it staying the first block.
        /// </summary>
        private static Section ConvertToDailySection(this List<Section> sections, string key, DateTime date) {
            var firstDaySection = new Section() {
                Tag = new DailySectionTag() {
                    DateKey = key
                },
                Margin = SectionThickness
            };

            var dateSection = CreateDateHeaderSection(date);
            firstDaySection.Blocks.Add(dateSection);

            firstDaySection.Blocks.AddRange(sections);

            return firstDaySection;
        }

        /// <summary>
        /// History version of the grouping rule. It appends to the last section in the day's list
        /// when ShouldCreate says the same sender is within five minutes of that section's Last
        /// time, and otherwise starts a new section. A missing user name becomes "Unknown", and the
        /// member flag from the user type picks the header colour.
        /// </summary>
        private static void AddHistory(this List<Section> sections, ChatMessage message, UserIdNamePair pair) {
            var lastDailySection = sections.Count == 0 ? null : sections[sections.Count - 1];
            var lastTag = lastDailySection == null ? null : lastDailySection.Tag as ChatSectionTag;
            var isOwnMessage = pair.UserId == UserId;

            if (ShouldCreate(lastTag, pair.UserId, message.Time)) {
                var section = CreateSection(pair.UserId, message.Time);
                section.AddMessageToSection(message.Time, pair.UserName ?? "Unknown", message.Message, isOwnMessage, BrideMex.Messaging.ServiceModel.Constants.IsMember(pair.Type));
                sections.Add(section);
            }
            else {
                lastDailySection.AddMessageToSection(message.Time, pair.UserName ?? "Unknown", message.Message, isOwnMessage, BrideMex.Messaging.ServiceModel.Constants.IsMember(pair.Type));
            }
        }

        /// <summary>
        /// Inserts each block after the current first block (the date header), iterating backwards
        /// so the inserted blocks keep their list order between the header and the older content.
        /// An empty section simply receives them all.
        /// </summary>
        private static void AddBlocksToFront(this Section section, IList<Section> blocks) {
            if (section == null || blocks.IsEmpty()) return;
            var original = section.Blocks;

            if (original.IsEmpty() || original.FirstBlock == null) {
                original.AddRange(blocks);
            }
            else {
                for (var i = blocks.Count - 1; i >= 0; i--) {
                    original.InsertAfter(original.FirstBlock, blocks[i]);
                }
            }
        }

        /// <summary>
        /// A null id returns null instead of reaching TryGetValue, which would throw on a null key.
        /// </summary>
        private static UserIdNamePair Get(this IDictionary<string, UserIdNamePair> lookup, string userId) {
            if (userId == null) return null;
            UserIdNamePair pair;
            return lookup.TryGetValue(userId, out pair) ? pair : null;
        }

        /// <summary>
        /// On duplicate UserIds the later pair wins.
        /// </summary>
        private static Dictionary<string, UserIdNamePair> ToLookup(this UserIdNamePair[] pairs) {
            var lookup = new Dictionary<string, UserIdNamePair>();
            if (pairs.IsEmpty()) return lookup;
            foreach (var pair in pairs) {
                lookup[pair.UserId] = pair;
            }
            return lookup;
        }

        /// <summary>
        /// Returns the last block of the final daily section only when that section is for the same
        /// local day as date. UTC dates are converted to local, and other kinds are taken as
        /// already local. The result can be the date header section, whose tag is not a
        /// ChatSectionTag, so callers then see a null tag and start a new chat section.
        /// </summary>
        private static Section GetLastChatSection(this FlowDocument doc, DateTime date) {
            var lastDailySection = doc.Blocks.LastBlock as Section;
            if (lastDailySection == null) return null;

            var key = (date.Kind == DateTimeKind.Utc ? date.ToLocalTime() : date).ToString("yy-MM-dd");

            var tag = lastDailySection.Tag as DailySectionTag;
            if (tag == null || tag.DateKey != key) return null;

            var lastChatSection = lastDailySection.Blocks.LastBlock as Section;
            return lastChatSection;
        }

        /// <summary>
        /// Appends a chat section to the final daily section when it has the same day key.
        /// Otherwise it opens a new daily section with its own date header, so a message after
        /// midnight starts a fresh day at the end of the document.
        /// </summary>
        private static void AddChatSection(this FlowDocument doc, Section section, DateTime date) {
            var lastDailySection = doc.Blocks.LastBlock as Section;
            var key = (date.Kind == DateTimeKind.Utc ? date.ToLocalTime() : date).ToString("yy-MM-dd");

            var tag = lastDailySection == null ? null : lastDailySection.Tag as DailySectionTag;
            if (tag == null || tag.DateKey != key) {
                var firstDaySection = new Section() {
                    Tag = new DailySectionTag() {
                        DateKey = key
                    },
                    Margin = SectionThickness
                };

                var dateSection = CreateDateHeaderSection(date);
                firstDaySection.Blocks.Add(dateSection);
                firstDaySection.Blocks.Add(section);

                doc.Blocks.Add(firstDaySection);
            }
            else {
                lastDailySection.Blocks.Add(section);
            }
        }

        /// <summary>
        /// Adds an already built paragraph as a system message stamped with the current local time.
        /// It merges into the last chat section when that section is a system one, no matter how
        /// long ago it was written.
        /// </summary>
        public static void AddSysMessage(this FlowDocument doc, string tooltip, Paragraph paragraph) {
            if (doc == null) {
                Log.Error("Cannot add message to null FlowDocument");
                return;
            }
            if (paragraph == null)
                return;

            var time = DateTime.Now;

            var lastSection = doc.GetLastChatSection(time);
            var lastTag = lastSection == null ? null : lastSection.Tag as ChatSectionTag;
            if (lastSection == null || lastTag.ShouldCreate(TagSystem, null)) {
                var section = CreateSysSection();
                section.Blocks.Add(paragraph);

                doc.AddChatSection(section, time);
            }
            else {
                lastSection.Blocks.Add(paragraph);
            }
        }

        /// <summary>
        /// Mirrors the null and blank checks that AddChatMessage performs before it adds anything.
        /// </summary>
        public static bool CanAdd(this ChatMessageToRoom message) {
            return message != null && !string.IsNullOrWhiteSpace(message.Message);
        }

        /// <summary>
        /// Same test AddChatMessage uses to route a message to the system path; a message with no
        /// sender counts as system.
        /// </summary>
        public static bool IsSystem(this ChatMessageToRoom message) {
            return message.From == null || message.MsgType == BrideMex.Messaging.ServiceModel.Constants.MsgTypeSys;
        }

        /// <summary>
        /// Main entry for live messages. Null, blank and system messages are handled before any
        /// user lookup. A user message starts a new section (through AddNewUserMsg) when the last
        /// chat section of the message's day belongs to someone else, is a system section or a date
        /// header, or is more than five minutes old. Otherwise it is appended and that section's
        /// Last time moves forward.
        /// </summary>
        public static void AddChatMessage(this FlowDocument doc, ChatMessageToRoom message) {
            if (doc == null || message == null) {
                Log.Error("doc, message, or message's from is null");
                return;
            }
            if (string.IsNullOrWhiteSpace(message.Message)) {
                Log.Error("ChatMessage's message is empty.");
                return;
            }
            if (message.From == null || message.MsgType == BrideMex.Messaging.ServiceModel.Constants.MsgTypeSys) {
                doc.AddSysMsg(message, null);
                return;
            }

            var lastSection = doc.GetLastChatSection(message.Time);
            var lastTag = lastSection == null ? null : lastSection.Tag as ChatSectionTag;
            if (lastTag.ShouldCreate(message.From.UserId, message.Time)) {
                doc.AddNewUserMsg(message);
            }
            else {
                var isOwnMessage = message.From.UserId == UserId;
                lastSection.AddMessageToSection(message.Time, message.From.Name, message.Message, isOwnMessage, message.From.IsMember);
            }
        }

        /// <summary>
        /// A sender without a UserId is logged and dropped, because the id becomes the section key
        /// used by later grouping.
        /// </summary>
        private static void AddNewUserMsg(this FlowDocument doc, ChatMessageToRoom message) {
            if (string.IsNullOrEmpty(message.From.UserId)) {
                Log.Warn("Message arrive for room with empty userid. Room: " + message.ToRoomId);
                return;
            }
            var isOwnMessage = message.From.UserId == UserId;
            var section = CreateSection(message.From.UserId, message.Time)
                            .AddMessageToSection(message.Time, message.From.Name ?? "Unknown", message.Message, isOwnMessage, message.From.IsMember);

            doc.AddChatSection(section, message.Time);
        }

        /// <summary>
        /// Adds a system message whose text may contain tokenLink.Token; each occurrence of the
        /// token is shown as a clickable broadcast link.
        /// </summary>
        public static void AddSystemMessage(this FlowDocument doc, ChatMessageToRoom message, BroadcastLink tokenLink) {
            if (doc == null || message == null) {
                Log.Error("doc, message, or message's from is null");
                return;
            }

            if (string.IsNullOrWhiteSpace(message.Message)) {
                Log.Error("ChatMessage's message is empty.");
                return;
            }

            doc.AddSysMsg(message, tokenLink);
        }

        /// <summary>
        /// Merges into the last chat section when it is already a system section, because the null
        /// time makes ShouldCreate ignore elapsed time. Text that is blank after RemoveSysPrefix is
        /// not added.
        /// </summary>
        private static void AddSysMsg(this FlowDocument doc, ChatMessageToRoom message, BroadcastLink tokenLink) {
            var lastSection = doc.GetLastChatSection(message.Time);
            var lastTag = lastSection == null ? null : lastSection.Tag as ChatSectionTag;

            if (lastTag.ShouldCreate(TagSystem, null)) {
                doc.AddNewSysMsg(message, tokenLink);
            }
            else {
                var removedMessage = message.Message.RemoveSysPrefix();
                if (string.IsNullOrWhiteSpace(removedMessage)) return;

                lastSection.AddSysMsgToSection(removedMessage, tokenLink);
            }
        }

        private static void AddNewSysMsg(this FlowDocument doc, ChatMessageToRoom message, BroadcastLink tokenLink) {
            var removedMessage = message.Message.RemoveSysPrefix();
            if (string.IsNullOrWhiteSpace(removedMessage)) return;

            var section = CreateSysSection().AddSysMsgToSection(removedMessage, tokenLink);

            doc.AddChatSection(section, message.Time);
        }

        /// <summary>
        /// Last is set to the creation time, but system grouping never reads it because
        /// ShouldCreate is called with a null time for system keys.
        /// </summary>
        private static Section CreateSysSection() {
            var section = new Section {
                Tag = new ChatSectionTag {
                    Key = TagSystem,
                    Last = DateTime.UtcNow
                },

                ToolTip = new ToolTip {
                    Content = "System Message"
                },
                Margin = SectionThickness
            };
            return section;
        }

        /// <summary>
        /// Normalizes the start time to UTC so the later comparison in ShouldCreate is UTC to UTC.
        /// </summary>
        private static Section CreateSection(string key, DateTime time) {
            var section = new Section {
                Tag = new ChatSectionTag {
                    Key = key,
                    Last = time.Kind == DateTimeKind.Utc ? time : time.ToUniversalTime()
                },
                Margin = SectionThickness
            };
            return section;
        }

        private static Section AddSysMsgToSection(this Section section, string message, BroadcastLink tokenLink) {
            if (section == null) return null;
            section.Blocks.Add(CreateTokenLinkSystemMessage(message, tokenLink));
            return section;
        }

        /// <summary>
        /// Plain system line: icon run, two spaces, then the trimmed text, all in light gray.
        /// </summary>
        private static Paragraph CreateNormalSystemMessage(string message) {
            var icon = new Run(string.Format("{0}  ", InfoChar)).ApplyFont(FontWeights.Normal, LightGray, FontAwesome);
            Inline content = new Run(message.TrimEx()).ApplyFont(FontWeights.Normal, LightGray);
            return new Paragraph {
                Inlines = { icon, content },
                Margin = ParagraphThickness
            };
        }

        /// <summary>
        /// Splits the message on every occurrence of the token and puts a link inline between
        /// neighbouring pieces. Example: "Join {t} now" with token "{t}" splits into "Join " and "
        /// now", giving icon, "Join ", link, " now". A token at the start yields an empty first
        /// run. Without a valid link or token the plain format is used.
        /// </summary>
        private static Paragraph CreateTokenLinkSystemMessage(string message, BroadcastLink tokenLink) {
            if (!message.IsValidLink(tokenLink))
                return CreateNormalSystemMessage(message);
            var splits = message.Split(new[] { tokenLink.Token }, StringSplitOptions.None);
            var paragraph = new Paragraph { Margin = ParagraphThickness };
            var icon = new Run(string.Format("{0}  ", InfoChar)).ApplyFont(FontWeights.Normal, LightGray, FontAwesome);
            paragraph.Inlines.Add(icon);
            var splitLength = splits.Length;
            for (var i = 0; i < splitLength; i++) {
                if (i > 0) paragraph.Inlines.Add(CreateUrlInline(tokenLink.LinkText, tokenLink.BroadcastObj));
                var split = splits[i];
                var inline = new Run(split).ApplyFont(FontWeights.Normal, LightGray);
                paragraph.Inlines.Add(inline);
            }
            return paragraph;
        }

        /// <summary>
        /// Moving Last to each appended message makes the five-minute window in ShouldCreate count
        /// from the most recent message, not the first.
        /// </summary>
        private static void UpdateTagTime(this Section section, DateTime time) {
            var tag = section.Tag as ChatSectionTag;
            if (tag == null) return;

            tag.Last = time.Kind == DateTimeKind.Utc ? time : time.ToUniversalTime();
        }
        /// <summary>
        /// The name-and-time header is added only when the section is still empty, so only the
        /// first message of a section shows it. Inline builders return null for empty gaps, and
        /// those are filtered out before being added to the paragraph.
        /// </summary>
        private static Section AddMessageToSection(this Section section, DateTime time, string fullname, string message, bool isOwn, bool isMember) {
            if (section == null) return null;
            if (section.Blocks.Count == 0)
                section = AddNameToSection(section, time, fullname, isOwn, isMember);
            UpdateTagTime(section, time);
            var messageInlines = CreateMessageInlines(message).ToArray();
            var paragraph = new Paragraph();
            paragraph.Inlines.AddRange(messageInlines.Where(i => i != null));
            paragraph.Margin = ParagraphThickness;
            section.Blocks.Add(paragraph);
            return section;
        }

        private static IEnumerable<Inline> CreateMessageInlines(string message) {
            if (!string.IsNullOrEmpty(message)) {
                Regex r;
                MatchCollection collection;
                try {
                    r = new Regex(UriInlineMatchPattern, RegexOptions.IgnoreCase);
                    collection = r.Matches(message);
                }
                catch (Exception e) {
                    Log.Error(string.Format("Regex find Matches Fail. MSG: {0}", message), e);
                    yield break;
                }

                var matchCount = collection.Count;
                if (matchCount > 0) {
                    for (var i = 0; i < matchCount; i++) {
                        yield return i == 0 ? CreateFrontSubInline(message, collection[i]) : CreateMidSubInline(message, collection[i - 1], collection[i]);
                        yield return CreateUrlInline(collection[i].Value);
                        if (i == matchCount - 1) {
                            yield return CreateEndSubInline(message, collection[i]);
                        }
                    }
                }
                else {
                    yield return CreateNormalMsgInline(message);
                }
            }
        }

        private static Inline CreateFrontSubInline(string message, Match match) {
            if (string.IsNullOrEmpty(message) || match == null) return null;

            // A match at index 0 has no leading text.
            if (match.Index <= 0) return null;
            try {
                var substring = message.Substring(0, match.Index);
                return new Run(substring).ApplyFont(FontWeights.Normal);
            }
            catch (Exception e) {
                Log.Error(string.Format("Retrieve substring fail. MSG: {0}, Index: {1}, Length: {2}", message, 0, match.Index), e);
                return null;
            }
        }

        private static Inline CreateEndSubInline(string message, Match match) {
            if (string.IsNullOrEmpty(message) || match == null) return null;

            // A match that ends exactly at the message end leaves no trailing text.
            var start = match.Index + match.Length;
            if (start < 0 || start >= message.Length)
                return null;
            try {
                var substring = message.Substring(start);
                return new Run(substring).ApplyFont(FontWeights.Normal);
            }
            catch (Exception e) {
                Log.Error(string.Format("Retrieve substring fail. MSG: {0}, Index: {1}", message, start), e);
                return null;
            }
        }
        
        private static Inline CreateMidSubInline(string message, Match first, Match second) {
            if (string.IsNullOrEmpty(message) || NetEx.AnyNull(first, second)) return null;

            var start = first.Index + first.Length;
            // The gap runs from the end of the previous match to the start of this one; a zero or
            // negative length means the matches touch and there is no text between them.
            var length = second.Index - start;
            if (start < 0 || start >= message.Length || length <= 0 || start + length > message.Length)
                return null;
            try {
                var substring = message.Substring(start, length);
                return new Run(substring).ApplyFont(FontWeights.Normal);
            }
            catch (Exception e) {
                Log.Error(string.Format("Retrieve substring fail. MSG: {0}, Index: {1}, Length: {2}", message, start, length), e);
                return null;
            }
        }

        private static Inline CreateUrlInline(string message) {
            var url = message.TrimEx();
            if (url.StartsWithEx("www.", StringComparison.InvariantCultureIgnoreCase)) url = string.Format("http://{0}", url);
            Uri uri;
            var valid = Uri.TryCreate(url, UriKind.Absolute, out uri) && !uri.IsFile && !uri.IsUnc;
            if (valid) {
                var inlineContent = new Run(url).ApplyFont(FontWeights.Normal, MemberBrush);
                var link = new Hyperlink(inlineContent) { NavigateUri = uri };
                // The click handler checks the URI again, hands it to the shell, and marks the
                // event handled in every case.
                link.RequestNavigate += (send, e) => {
                    if (e.Uri != null && e.Uri.IsAbsoluteUri && !e.Uri.IsFile && !e.Uri.IsUnc) {
                        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                    }
                    e.Handled = true;
                };
                link.Foreground = MemberBrush;
                return link;
            }
            return new Run(url).ApplyFont(FontWeights.Normal);
        }

        /// <summary>
        /// Link that publishes the broadcast object through the IEventAggregator on the UI thread
        /// when clicked, rather than opening a URL. The object rides in the hyperlink's Tag, and
        /// "about:blank" is only a placeholder NavigateUri. An empty text or null object returns an
        /// empty run, so the paragraph layout stays intact.
        /// </summary>
        public static Inline CreateUrlInline(string message, object broadcast) {
            if (string.IsNullOrEmpty(message) || broadcast == null) return new Run(string.Empty).ApplyFont(FontWeights.Normal);

            var inlineContent = new Run(message).ApplyFont(FontWeights.Normal, MemberBrush);

            var link = new Hyperlink(inlineContent) {
                Tag = broadcast,
                NavigateUri = new Uri("about:blank")
            };
            link.RequestNavigate += (send, e) => {
                var hyperlink = send as Hyperlink;
                if (hyperlink == null) return;
                var broadcastObj = hyperlink.Tag;
                if (broadcastObj == null) return;
                var ea = IoC.Get<IEventAggregator>();
                if (ea == null) return;
                ea.PublishOnUIThreadAsync(broadcastObj);
                e.Handled = true;
            };
            link.Foreground = MemberBrush;
            return link;
        }

        /// <summary>
        /// The token search is ordinal-independent but culture-invariant, and the link must also
        /// pass IsValid.
        /// </summary>
        private static bool IsValidLink(this string message, BroadcastLink link) {
            if (!link.IsValid()) return false;
            if (string.IsNullOrEmpty(message)) return false;
            return message.IndexOf(link.Token, StringComparison.InvariantCulture) >= 0;
        }

        /// <summary>
        /// Every field must be present: text to show, a non-empty token to split on, and an object
        /// to publish.
        /// </summary>
        private static bool IsValid(this BroadcastLink link) {
            return link != null && !string.IsNullOrEmpty(link.LinkText) && !string.IsNullOrEmpty(link.Token) && link.BroadcastObj != null;
        }

        #endregion

        #region private static

        /// <summary>
        /// Colour used for links and for the header bar of member senders.
        /// </summary>
        private static readonly Brush MemberBrush = new SolidColorBrush(new Color() {
            R = 0,
            G = 136,
            B = 187,
            A = 255
        });

        /// <summary>
        /// Header bar colour for senders who are neither the user nor members.
        /// </summary>
        private static readonly Brush ContactBrush = new SolidColorBrush(new Color() {
            R = 238,
            G = 162,
            B = 54,
            A = 255
        });

        /// <summary>
        /// Fallback foreground used by ApplyFont when no brush is given.
        /// </summary>
        private static readonly Brush DefaultBrush = new SolidColorBrush(new Color() {
            R = 61,
            G = 60,
            B = 64,
            A = 255
        });

        /// <summary>
        /// Fonts load from the client assembly's embedded resources through a pack URI, by family
        /// name after "#".
        /// </summary>
        private static readonly FontFamily FontAwesome = new FontFamily(new Uri("pack://application:,,,/"),
            "/BrideMex.Client;component/Fonts/#FontAwesome");

        private static readonly FontFamily OpenSansSemiBold = new FontFamily(new Uri("pack://application:,,,/"),
            "/BrideMex.Client;component/Fonts/#Open Sans Semibold");

        private static readonly FontFamily OpenSans = new FontFamily(new Uri("pack://application:,,,/"),
            "/BrideMex.Client;component/Fonts/#Open Sans");

        /// <summary>
        /// SectionThickness spaces out sections; ParagraphHeaderThickness gives headers slightly
        /// more bottom room than message paragraphs.
        /// </summary>
        private static readonly Thickness SectionThickness = new Thickness(0, 0, 0, 8);
        private static readonly Thickness ZeroThickness = new Thickness(0);
        private static readonly Thickness ParagraphThickness = new Thickness(10, 2, 0, 2);
        private static readonly Thickness ParagraphHeaderThickness = new Thickness(10, 2, 0, 5);

        /// <summary>
        /// Header bar colour for the user's own messages.
        /// </summary>
        private static readonly Brush SelfBrush = new SolidColorBrush(new Color() {
            R = 149,
            G = 151,
            B = 154,
            A = 255
        });

        private static readonly Brush LightGray = new SolidColorBrush(new Color() {
            R = 123,
            G = 123,
            B = 123,
            A = 255
        });

        private static readonly Brush DocumentBackground = new SolidColorBrush(new Color() {
            R = 238,
            G = 238,
            B = 238,
            A = 255
        });

        private const string UriInlineMatchPattern =
            @"(ddclient:|http:|https:|file:|ftp:|mailto:|net.pipe:|net.tcp:|news:|telnet:|uuid:|www.)\S+";

        /// <summary>
        /// The tag keeps the local date, and the header text uses the local long date format of the
        /// current culture.
        /// </summary>
        private static Section CreateDateHeaderSection(DateTime date) {
            var localTime = date.Kind == DateTimeKind.Utc ? date.ToLocalTime() : date;
            var section = new Section {
                Tag = new DateHeaderTag {
                    Date = localTime.Date
                },
                Margin = SectionThickness
            };
            section.AddDateToSection(localTime);
            return section;
        }

        private static Section AddDateToSection(this Section section, DateTime date) {
            if (section == null) return null;
            // Overrides the SectionThickness set by CreateDateHeaderSection, so the header section
            // itself adds no spacing; its paragraph margin provides it.
            section.Margin = ZeroThickness;
            var content =
                new Run(date.ToLongDateString()).ApplyFont(FontWeights.Normal, LightGray, OpenSans);

            var paragraph = new Paragraph {
                Margin = ParagraphHeaderThickness,
                TextAlignment = TextAlignment.Center,
                Background = new SolidColorBrush(Colors.White)
            };
            paragraph.Inlines.Add(content);
            section.Blocks.Add(paragraph);
            return section;
        }

        /// <summary>
        /// Header paragraph: a 3×12 coloured bar, the bold name, then the local start time in
        /// 10-point gray. The bar is SelfBrush for the user's own messages, otherwise MemberBrush
        /// for members and ContactBrush for everyone else.
        /// </summary>
        private static Section AddNameToSection(this Section section, DateTime startTime,string fullname, bool isUser, bool isMember) {
            if (section == null) return null;
            var name = new Run(fullname).ApplyFont(FontWeights.Bold, null, OpenSansSemiBold);
            var time = new Run((startTime.Kind == DateTimeKind.Utc ? startTime.ToLocalTime() : startTime).ToString(TimeFormat)).ApplyFont(FontWeights.Normal, LightGray, null, 10);
            var rectangle = new Rectangle {
                Width = 3,
                Height = 12,
                Fill = isUser ? SelfBrush : (isMember ? MemberBrush : ContactBrush),
                Stretch = Stretch.Fill,
                Margin = new Thickness(0, 0, 3, -0.5)
            };
            var paragraph = new Paragraph();

            paragraph.Inlines.Add(rectangle);
            paragraph.Inlines.Add(name);
            paragraph.Inlines.Add(time);
            section.Blocks.Add(paragraph);
            paragraph.Margin = ParagraphHeaderThickness;
            return section;
        }

        private static Inline CreateNormalMsgInline(string message) {
            return new Run(message).ApplyFont(FontWeights.Normal);
        }

        /// <summary>
        /// Sets all font properties on any text element. A null brush or family falls back to
        /// DefaultBrush and OpenSans, and the size defaults to 13. It returns the same element so
        /// calls can chain, and returns default for null input.
        /// </summary>
        public static TElement ApplyFont<TElement>(this TElement telement, FontWeight weight, Brush brush = null, FontFamily family = null, int fontsize = 13) where TElement : TextElement {
            if (telement == null) return default(TElement);
            telement.Foreground = brush ?? DefaultBrush;
            telement.FontFamily = family ?? OpenSans;
            telement.FontSize = fontsize;
            telement.FontStyle = FontStyles.Normal;
            telement.FontWeight = weight;
            return telement;
        }
        #endregion
    }
}
