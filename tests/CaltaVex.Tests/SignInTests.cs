using System;
using System.Linq;
using System.Net;
using System.Reflection;
using Autofac;
using Caliburn.Micro;
using CaltaVex.Classes;
using CaltaVex.Classes.Cache;
using CaltaVex.Models;
using CaltaVex.Models.Server.General;
using CaltaVex.ViewModels;
using Xunit;

namespace CaltaVex.Tests
{
    /// <summary>
    /// SetCookies and SetCookiesForDdService read the service URL through Config (registry and the
    /// WPF Key type), and the browser hand-off is wininet: neither runs here. Login requests
    /// need that URL too, so only the rules before a request are reached.
    /// </summary>
    [Collection("Program")]
    public class SignInTests
    {
        /// <summary>The services these paths resolve, registered as AppBootstrapper.Configure does.</summary>
        private static ICache UseProgramContainer()
        {
            var builder = new ContainerBuilder();
            builder.Register(c => new MemCache(c.Resolve<MemoryCacheClient>())).As<ICache>().SingleInstance();
            builder.Register(c => new MemoryCacheClient()).SingleInstance();
            builder.Register(c => new EventAggregator()).As<IEventAggregator>().SingleInstance();
            IContainer container = builder.Build();
            IoC.GetInstance = (t, k) => container.IsRegistered(t) ? container.Resolve(t) : null;
            return container.Resolve<ICache>();
        }

        private static string FormatCookie(CookieCollection cookies)
        {
            return (string)typeof(ServiceClientFactory).GetMethod("FormatCookie", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { cookies });
        }

        private static string[] Names(CookieCollection cookies)
        {
            return cookies.Cast<Cookie>().Select(cookie => cookie.ToString()).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void SavedCookieStringIsStoredForTheServiceHostAndFormatsBackToTheSameCookies()
        {
            ICache cache = UseProgramContainer();
            var service = new Uri("https://desk.example/");

            ServiceClientFactory.ParseCookies("ss-id=abc; ;=x; ss-pid=def;junk", service);
            ServiceClientFactory.ParseCookies(null, service);
            ServiceClientFactory.ParseCookies("other=1", null);

            CookieCollection stored = cache.Cookies.GetCookies(new Uri("https://desk.example/api/ClientGeneral/GetConfig"));
            Assert.Equal(new[] { "ss-id=abc", "ss-pid=def" }, Names(stored));

            // What SetCookiesForDdService saves as HKCU AuthCookie is read back by SetCookies at the next start.
            string saved = FormatCookie(stored);
            ServiceClientFactory.ParseCookies(saved, new Uri("https://next.example/"));
            Assert.Equal(Names(stored), Names(cache.Cookies.GetCookies(new Uri("https://next.example/"))));
            Assert.Equal(string.Empty, FormatCookie(null));
        }

        [Fact]
        public void CookieSetIsStoredForItsUrlsHostOnlyWithADomainAndNamedValues()
        {
            ICache cache = UseProgramContainer();

            ServiceClientFactory.StoreCookie(new CookieSet
            {
                Url = "https://pay.example/portal/login?x=1",
                CookieDomain = "pay.example",
                Cookies = new[]
                {
                    new CookieValue { Name = "sid", Value = "42" },
                    new CookieValue { Name = "blank", Value = " " },
                    new CookieValue { Name = null, Value = "x" }
                }
            });
            ServiceClientFactory.StoreCookie(new CookieSet { Url = "https://nodomain.example/", CookieDomain = " ", Cookies = new[] { new CookieValue { Name = "a", Value = "1" } } });
            ServiceClientFactory.StoreCookie(new CookieSet { Url = null, CookieDomain = "nourl.example", Cookies = new[] { new CookieValue { Name = "a", Value = "1" } } });
            ServiceClientFactory.StoreCookie(null);

            Assert.Equal(new[] { "sid=42" }, Names(cache.Cookies.GetCookies(new Uri("https://pay.example/other"))));
            Assert.Empty(cache.Cookies.GetCookies(new Uri("https://nodomain.example/")));
        }

        [Fact]
        public void EmailMustMatchTheLoosePatternAfterItsDomainIsMappedToAscii()
        {
            var validation = new EmailValidation();

            Assert.True(validation.IsValidEmail("ann.lee@desk.example"));
            Assert.True(validation.IsValidEmail("\"Ann Lee\"@desk.example"));
            Assert.True(validation.IsValidEmail("ann@[10.0.0.1]"));
            Assert.True(validation.IsValidEmail("ann@bücher.de"));
            Assert.False(validation.IsValidEmail("ann@desk"));
            Assert.False(validation.IsValidEmail("ann..lee@desk.example"));
            Assert.False(validation.IsValidEmail("ann.@desk.example"));
            Assert.False(validation.IsValidEmail(null));
            Assert.False(validation.IsValid(42));
            // A domain label too long for IdnMapping fails although the pattern matches, and the
            // failure does not carry over to the next address.
            Assert.False(validation.IsValidEmail("ann@" + new string('d', 64) + ".example"));
            Assert.True(validation.IsValidEmail("ann@desk.example"));
        }

        [Fact]
        public void PasswordLoginChecksTheEmailThenThePasswordBeforeSending()
        {
            UseProgramContainer();
            var login = new LoginViewModel();

            Assert.False(login.CanLogin);
            login.Login();
            Assert.Equal("Email address is required", login.ErrorMessage);

            login.EmailAddress = "ann@desk";
            login.PortalPassword = "secret";
            Assert.True(login.CanLogin);
            login.Login();
            Assert.Equal("Invalid Email Format", login.ErrorMessage);

            login.EmailAddress = "ann@desk.example";
            login.PortalPassword = " ";
            Assert.False(login.CanLogin);
            login.Login();
            Assert.Equal("Password is required", login.ErrorMessage);
            Assert.False(login.IsBusy);
        }

        [Fact]
        public void TokenAndPasswordResetRequestsNeedAValidEmailAndTokenSignInNeedsAToken()
        {
            UseProgramContainer();
            var login = new LoginViewModel();

            login.ShowRequestPassword();
            Assert.Equal("Email address is required", login.ErrorMessage);

            login.EmailAddress = "ann@desk";
            Assert.True(login.CanRequestToken);
            login.RequestToken();
            Assert.Equal("Invalid Email Format", login.ErrorMessage);

            login.EmailAddress = "ann@desk.example";
            Assert.False(login.CanTokenAuth);
            login.TokenAuth();
            Assert.Equal("Please enter token, or hit Resend Token if you haven't received it.", login.ErrorMessage);
            Assert.False(login.IsBusy);
        }

        [Fact]
        public void PasswordlessCredentialsFromALinkFillTheTokenFormAndSubmitIt()
        {
            UseProgramContainer();
            var login = new LoginViewModel();

            login.Process(new PasswordlessCredential { Email = "ann@desk.example", Token = " " });
            Assert.False(login.UsePasswordless);
            Assert.Null(login.EmailAddress);

            // The address fails validation, which shows TokenAuth ran without reaching the server.
            login.Process(new PasswordlessCredential { Email = "ann@desk", Token = "TOK" });
            Assert.True(login.UsePasswordless);
            Assert.False(login.UsePassword);
            Assert.True(login.TokenSent);
            Assert.Equal("ann@desk", login.EmailAddress);
            Assert.Equal("TOK", login.Token);
            Assert.Equal("Invalid Email Format", login.ErrorMessage);
            Assert.False(login.IsBusy);
        }
    }
}
