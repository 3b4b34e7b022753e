/*
 * Lists, fetches and flags recommendations for the client through the ServiceClient of the shared
 * ContextBase. Each call posts its request object as the JSON body to a fixed path with no query
 * string, and a null request is rejected before any URI is built. Both a null request and an
 * unbuildable URI come back through TaskAsyncHelper.FromError as the returned task, not as a
 * thrown exception.
 */
using System;
using System.Threading.Tasks;
using BrideMex.Common;
using CaltaVex.Models.Server.RESTful;
using ServiceStack;

namespace CaltaVex.Repository.Server
{
    public class HttpRecommendationApi
    {
        private const string PathRecommendations = "/api/ClientRecommendation/GetRecommendations";
        private const string PathRecommendation = "/api/ClientRecommendation/GetRecommendation";
        private const string PathFlagRecommendation = "/api/ClientRecommendation/FlagRecommendation";

        private readonly ContextBase _contextBase;

        public HttpRecommendationApi(ContextBase contextBase)
        {
            _contextBase = contextBase;
        }

        /// <summary>
        /// The response is read as one PaginationResult page of Recommendation items. The request
        /// is sent unchanged, so any paging values must already be set on it.
        /// </summary>
        public Task<PaginationResult<Models.Server.Recommendations.Recommendation>> GetRecommendationsAsync(
            GetRecommendationsRequest req)
        {
            if (req == null)
                return
                    TaskAsyncHelper.FromError<PaginationResult<Models.Server.Recommendations.Recommendation>>(
                        new ArgumentNullException("req"));
            var queryUri = PathRecommendations.GetQueryUri();
            if (queryUri == null)
                return
                    TaskAsyncHelper.FromError<PaginationResult<Models.Server.Recommendations.Recommendation>>(
                        new NullReferenceException("queryUri is null"));

            return _contextBase.ServiceClient.PostAsync<PaginationResult<Models.Server.Recommendations.Recommendation>
                >(queryUri.ToString(), req);
        }

        /// <summary>
        /// A single recommendation is also fetched by POST, so its request object goes in the body
        /// rather than in the query string.
        /// </summary>
        public Task<GetRecommendationResponse> GetRecommendationAsync(GetRecommendationRequest req)
        {
            if (req == null)
                return TaskAsyncHelper.FromError<GetRecommendationResponse>(new ArgumentNullException("req"));
            var queryUri = PathRecommendation.GetQueryUri();
            if (queryUri == null)
                return TaskAsyncHelper.FromError<GetRecommendationResponse>(new NullReferenceException("queryUri is null"));

            return _contextBase.ServiceClient.PostAsync<GetRecommendationResponse>(queryUri.ToString(), req);
        }

        /// <summary>
        /// The response body is read as a string and dropped. Callers get a plain Task to await for
        /// completion or failure.
        /// </summary>
        public Task FlagRecommendationAsync(FlagRecommendationRequest req)
        {
            if (req == null)
                return TaskAsyncHelper.FromError(new ArgumentNullException("req"));

            var queryUri = PathFlagRecommendation.GetQueryUri();
            if (queryUri == null)
                return TaskAsyncHelper.FromError(new NullReferenceException("queryUri is null"));

            return _contextBase.ServiceClient.PostAsync<String>(queryUri.ToString(), req);
        }
    }
}
