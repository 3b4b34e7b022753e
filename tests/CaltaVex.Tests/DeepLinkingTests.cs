using System.Collections.Generic;
using System.Reflection;
using CaltaVex.Classes;
using Xunit;

namespace CaltaVex.Tests
{
    /// <summary>
    /// DeepLinking.ParseArgs cannot run here: ParseSingleArg builds DeepLinkingAction with an
    /// Action&lt;string, ShellViewModel, bool&gt;, and ShellViewModel's WindowState? field needs
    /// PresentationFramework. The two string rules it applies to every argument, in that order,
    /// do run and are called as ParseSingleArg calls them.
    /// </summary>
    public class DeepLinkingTests
    {
        private static KeyValuePair<string, string> Parse(string arg)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
            string content = (string)typeof(DeepLinking).GetMethod("TrimDownUriFront", flags).Invoke(null, new object[] { arg });
            return (KeyValuePair<string, string>)typeof(DeepLinking).GetMethod("ParseCommand", flags).Invoke(null, new object[] { content });
        }

        [Fact]
        public void DeepLinkKeepsTheTextAfterTheSchemeAsALowerCaseKeyAndADecodedValue()
        {
            Assert.Equal(new KeyValuePair<string, string>("ticketid", "34"), Parse(" bridemex:TicketID=34/ "));
            Assert.Equal(new KeyValuePair<string, string>("learningid", "a+b c"), Parse("bridemex:learningid=a%2Bb+c"));
            Assert.Equal(new KeyValuePair<string, string>("requestsupport", null), Parse("bridemex:requestsupport="));
            Assert.Equal(new KeyValuePair<string, string>("minimize", null), Parse("minimize"));
            // The line a second launch adds parses to a key no action knows.
            Assert.Equal(new KeyValuePair<string, string>("changeviewstate", "Normal"), Parse("/cmd: ChangeViewState=Normal"));
            // Nothing left to run: no key, so ParseSingleArg yields no action.
            Assert.Null(Parse("bridemex:").Key);
            Assert.Null(Parse("   ").Key);
            Assert.Null(Parse(null).Key);
        }

        [Fact]
        public void PasswordlessLinkNeedsASchemePrefix()
        {
            Assert.Equal(new KeyValuePair<string, string>("passwordless", "ann@desk.example:TOK"), Parse("bridemex:passwordless=ann@desk.example:TOK"));
            Assert.Equal(new KeyValuePair<string, string>("passwordless", "ann@desk.example:TOK"), Parse("bridemex:passwordless=ann%40desk.example:TOK"));
            // Without a prefix the first ':' is the one inside the value.
            Assert.Equal(new KeyValuePair<string, string>("tok", null), Parse("passwordless=ann@desk.example:TOK"));
        }
    }
}
