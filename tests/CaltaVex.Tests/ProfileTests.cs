using System;
using System.Linq;
using Caliburn.Micro;
using CaltaVex.Models;
using CaltaVex.Models.Server.General;
using CaltaVex.ViewModels;
using Xunit;

namespace CaltaVex.Tests
{
    /// <summary>
    /// Loading and saving the details go through HttpGeneralApi, whose URL comes from the registry
    /// (Config), so only the phone-group rules run here.
    /// </summary>
    [Collection("Program")]
    public class ProfileTests
    {
        /// <summary>The group is filled as EditMyDetailsViewModel fills it from the loaded ClientInfo.</summary>
        [Fact]
        public void SelectingAPhoneMakesItTheOnlyDefaultInTheSavedDetails()
        {
            var editor = new EditMyDetailsViewModel();
            Assert.Equal("Phone", editor.PhoneGroup.GroupName);
            Assert.Empty(editor.PhoneGroup.Items);
            var phones = new[] { new PhoneDetail { IsDefault = true }, new PhoneDetail(), new PhoneDetail() };
            editor.PhoneGroup.SetOptions(phones.Select(p => new PhoneDetailViewModel(p)));
            PhoneDetailViewModel[] items = editor.PhoneGroup.Items.ToArray();
            Assert.All(items, item => Assert.Same(editor.PhoneGroup, item.Parent));

            items[1].Selected = true;
            Assert.Equal(new[] { false, true, false }, phones.Select(p => p.IsDefault));
            items[1].Selected = false;
            Assert.Equal(new[] { false, false, false }, phones.Select(p => p.IsDefault));
            items[2].Selected = true;
            editor.PhoneGroup.SelectOption(null);
            Assert.Equal(new[] { false, false, true }, phones.Select(p => p.IsDefault));
            editor.PhoneGroup.SelectOption(new PhoneDetailViewModel());
            Assert.Equal(new[] { false, false, false }, phones.Select(p => p.IsDefault));

            // Replaced options are unlinked, so an old one no longer clears the new ones.
            var replacement = new PhoneDetail { IsDefault = true };
            editor.PhoneGroup.SetOptions(new[] { new PhoneDetailViewModel(replacement) });
            Assert.Null(items[0].Parent);
            items[0].Selected = true;
            Assert.True(phones[0].IsDefault && replacement.IsDefault);
            editor.PhoneGroup.SetOptions(null);
            Assert.Empty(editor.PhoneGroup.Items);
        }

        /// <summary>Until a load answers, the details are the constructor's empty record and are not sent.</summary>
        [Fact]
        public void SavingBeforeTheDetailsHaveLoadedSendsNothing()
        {
            Func<Type, string, object> previous = IoC.GetInstance;
            IoC.GetInstance = (type, key) => throw new InvalidOperationException("sent");
            try
            {
                new EditMyDetailsViewModel { FirstName = "Ann" }.SaveClientInfo();
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }
    }
}
