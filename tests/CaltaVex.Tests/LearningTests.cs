using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using CaltaVex.Models.Server.Learnings;
using CaltaVex.Models.Server.RESTful;
using CaltaVex.ViewModels;
using Xunit;

namespace CaltaVex.Tests
{
    /// <summary>
    /// Lessons are requested through HttpLearningApi (URL from the registry), so a category is fed
    /// the answer its request would get. LearningCentreViewModel and the shell's menu build read
    /// Config and WPF types as they are built, so they do not run here.
    /// </summary>
    [Collection("Program")]
    public class LearningTests
    {
        private static Learning Lesson(string name, string version)
        {
            return new Learning { Id = name, Name = name, Version = version };
        }

        [Fact]
        public void LessonVersionFilterStartsAtAllAndShowsOnlyTheChosenVersion()
        {
            using (new RunningPlatform())
            {
                var category = new LearningCategoryViewModel(new LearningCategory { Id = "c1", DisplayName = "Office" });
                Assert.Equal("Office", category.DisplayName);
                category.IsBusy = true;
                category.OnSuccess(new LearningsByCategoryRespond
                {
                    Data = new[] { Lesson("b", "2.0"), Lesson("a", "1.0"), Lesson("c", "2.0") }
                });

                Assert.False(category.IsBusy);
                Assert.Equal(new[] { "b", "a", "c" }, category.Items.Select(l => l.DisplayName));
                Assert.Null(category.ActiveItem);
                Assert.Equal(new[] { null, "1.0", "2.0" }, category.VersionFilters.Select(f => f.DisplayName));
                Assert.Null(category.SelectedVersionFilter.DisplayName);
                Assert.Equal(3, category.FilteredItems.Count());

                category.SelectedVersionFilter = category.VersionFilters.Last();
                Assert.Equal(new[] { "b", "c" }, category.FilteredItems.Select(l => l.DisplayName));

                // A new answer, or a failed load, goes back to "All".
                category.OnSuccess(new LearningsByCategoryRespond { Data = new[] { Lesson("d", "3.0") } });
                Assert.Null(category.SelectedVersionFilter.DisplayName);
                Assert.Equal(new[] { "d" }, category.FilteredItems.Select(l => l.DisplayName));
                category.SelectedVersionFilter = category.VersionFilters.Last();
                category.IsBusy = true;
                category.OnError(new System.Exception("down"));
                Assert.False(category.IsBusy);
                Assert.Null(category.SelectedVersionFilter.DisplayName);
                category.OnSuccess(null);
                Assert.Single(category.Items);
            }
        }

        [Fact]
        public async Task ACategoryOpenedByALinkKeepsTheLinkedLessonThroughItsActivationOnce()
        {
            Func<Type, string, object> previous = IoC.GetInstance;
            // A lesson load would ask IoC for the learning API.
            IoC.GetInstance = (type, key) => throw new InvalidOperationException("load");
            try
            {
                using (new RunningPlatform())
                {
                    var category = new LearningCategoryViewModel(new LearningCategory { Id = "c1", IsAutoNavigate = true }) { AvoidLoad = true };
                    await ((IActivate)category).ActivateAsync();
                    var lesson = new LearningLessonViewModel();
                    await category.ActivateItemAsync(lesson);
                    Assert.Same(lesson, category.ActiveItem);
                    Assert.Equal(new[] { lesson }, category.Items);

                    await ((IDeactivate)category).DeactivateAsync(false);
                    await Assert.ThrowsAsync<InvalidOperationException>(() => ((IActivate)category).ActivateAsync());
                    Assert.Null(category.ActiveItem);
                }
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }
    }
}
