/*
 * Fetches learning content for the client through the shared ContextBase client. Categories, and
 * the items within a category, are fetched by POST with a request body. A single item is fetched
 * by GET with an id query pair. Empty arguments and unbuildable URIs are returned through
 * TaskAsyncHelper.FromError rather than thrown.
 */
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using BrideMex.Common;
using CaltaVex.Models.Server.RESTful;
using ServiceStack;

namespace CaltaVex.Repository.Server
{
    public class HttpLearningApi
    {
        private const string PathLearningCategories = "api/ClientLearning/GetLearningCategories";
        private const string PathLearningsByCategory = "api/ClientLearning/GetLearningsByCategory";
        private const string PathLearningById = "api/ClientLearning/GetLearningById";

        private readonly ContextBase _contextBase;

        public HttpLearningApi(ContextBase contextBase)
        {
            _contextBase = contextBase;
        }

        public Task<LearningCategoriesRespond> GetLearningCategoriesAsync()
        {
            var queryUri = PathLearningCategories.GetQueryUri();
            if (queryUri == null)
                return TaskAsyncHelper.FromError<LearningCategoriesRespond>(
                    new NullReferenceException("queryUri is null"));

            // The category list needs no input, but the endpoint is called with POST, so an empty
            // LearningCategoriesRequest is sent as the body.
            LearningCategoriesRequest req = new LearningCategoriesRequest();
            return _contextBase.ServiceClient.PostAsync<LearningCategoriesRespond>(queryUri.ToString(), req);
        }

        public Task<LearningsByCategoryRespond> GetLearningsByCategoryAsync(string categoryId)
        {
            // Only null or empty is rejected here. A whitespace-only id is sent as it is, unlike
            // the IsNullOrWhiteSpace checks in HttpGeneralApi.
            if (String.IsNullOrEmpty(categoryId))
                return TaskAsyncHelper.FromError<LearningsByCategoryRespond>(new ArgumentNullException("categoryId"));

            var queryUri = PathLearningsByCategory.GetQueryUri();
            if (queryUri == null)
                return TaskAsyncHelper.FromError<LearningsByCategoryRespond>(new NullReferenceException("queryUri is null"));

            // The category id travels in the posted body, not in the query string.
            var requestData = new LearningsByCategoryRequest {Id = categoryId};
            return _contextBase.ServiceClient.PostAsync<LearningsByCategoryRespond>(queryUri.ToString(), requestData);
        }

        public Task<LearningByIdRespond> GetLearningByIdAsync(string learningId)
        {
            if(string.IsNullOrEmpty(learningId))
                return TaskAsyncHelper.FromError<LearningByIdRespond>(new ArgumentNullException("learningId"));
            // Unlike the other two calls, the id goes in the query string, so learningId "7"
            // yields id=7 on a GET.
            NameValueCollection query = _contextBase.GetHttpNameValueCollection();
            query.Add("id", learningId);

            var queryUri = PathLearningById.GetQueryUri(query);
            if (queryUri == null)
                return TaskAsyncHelper.FromError<LearningByIdRespond>(new NullReferenceException("queryUri is null"));

            return _contextBase.ServiceClient.GetAsync<LearningByIdRespond>(queryUri.ToString());
        }
    }
}
