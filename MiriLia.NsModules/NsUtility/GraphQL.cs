using System.Threading.Tasks;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using MiriLia.NsModules.F;

namespace MiriLia.NsUtility
{
    /// <summary>
    /// GraphQL helpers of the view models. This class stays out of the MiriLia library: there it
    /// would hide the GraphQL namespace from DownloadMisura (006), which imports MiriLia.NsUtility.
    /// </summary>
    public static class GraphQL
    {
        /// <summary>The scalar fields of a type of the service's schema, space separated.</summary>
        public static Task<string> FieldsOfType(string typeName, string endpoint, string token)
        {
            return Task.Run(() => NoiseStudioConnection2.typeFields(typeName, endpoint, token));
        }

        public static Task<global::GraphQL.GraphQLResponse<T>> SendGraphQLQuery<T>(string query, string endpoint, string token)
        {
            var client = new GraphQLHttpClient(endpoint, new NewtonsoftJsonSerializer());
            client.HttpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
            return client.SendQueryAsync<T>(new GraphQLHttpRequest(query));
        }
    }
}
