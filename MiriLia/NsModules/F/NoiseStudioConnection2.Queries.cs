/*
 * Sends GraphQL queries to the sound service and builds their field lists from its schema.
 * runQuery blocks until an async send answers, and typeFields asks the schema by introspection for
 * a type's plain scalar fields. The session and workspace loaders run that introspection first,
 * and only then put the resulting field lists into their data query. fieldsOfType signs in again
 * before its introspection.
 */
using System.Linq;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using MiriLia.NsModules.Model.GraphQLCodeGen.Types;
using Newtonsoft.Json.Linq;

namespace MiriLia.NsModules.F
{
    /// <summary>The half of the module that part 006 does not hold.</summary>
    public static partial class NoiseStudioConnection2
    {
        internal sealed partial class GraphQLQueryFunc<a>
        {
            /// <summary>
            /// Each call builds a new HTTP client and sends the token as a Bearer Authorization
            /// header; the pending send is wrapped as an F# async.
            /// </summary>
            public override FSharpAsync<global::GraphQL.GraphQLResponse<JObject>> Invoke(Unit unitVar)
            {
                var client = new GraphQLHttpClient(endPoint, new NewtonsoftJsonSerializer());
                client.HttpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                return FSharpAsync.AwaitTask(client.SendQueryAsync<JObject>(new GraphQLHttpRequest(query)));
            }
        }

        /// <summary>Runs a query and waits for its answer.</summary>
        internal static global::GraphQL.GraphQLResponse<JObject> runQuery<a>(string query, string endpoint, a token)
        {
            // The calling thread waits for the answer; the two nulls leave the timeout and
            // cancellation token unset.
            return FSharpAsync.RunSynchronously(sendGraphQLQuery(query, endpoint, token), null, null);
        }

        /// <summary>
        /// The scalar fields without arguments of a type of the service's schema, space separated,
        /// found by introspection, so the queries ask for every field the service has.
        /// </summary>
        public static string typeFields<a>(string typeName, string endpoint, a token)
        {
            var response = runQuery("{ __type(name:\"" + typeName + "\") { fields { name args { name } type { kind ofType { kind } } } } }", endpoint, token);
            // A response without data or without the type gives an empty array, so the result is
            // then an empty string.
            var fields = response.Data?["__type"]?["fields"] as JArray ?? new JArray();
            // A field kept must have no arguments and be SCALAR itself or wrap one, as a NON_NULL
            // whose ofType is SCALAR does; object or list fields are dropped. Fields id and name
            // give "id name ", with a trailing space.
            return string.Concat(fields
                .Where(f => !f["args"].Any() && ((string)f["type"]["kind"] == "SCALAR" || (string)f.SelectToken("type.ofType.kind") == "SCALAR"))
                .Select(f => (string)f["name"] + " "));
        }

        /// <summary>Signs in with the given credentials and reads the fields of a type.</summary>
        public static string fieldsOfType<a, b, c>(string typeName, a urlLogin, b username, c password, string authentication, string endpoint)
        {
            // Item1 of the login result is used as the token for the introspection.
            var token = login(urlLogin.ToString(), username, password, authentication).Item1;
            return typeFields(typeName, endpoint, token);
        }

        public static global::GraphQL.GraphQLResponse<JObject> loadSoundSessionQuery<a, b, c, d>(a token, string endpoint, b wsId, string urlLogin, c username, d password, string authentication)
        {
            string sessionFields = SoundSessionFieldsFunc.Instance.Invoke(urlLogin, username, password, authentication, endpoint);
            string measureFields = fieldsOfType<string, object, object>(nameof(SoundTimeMeasure), urlLogin, username, password, authentication, endpoint);
            // The three measure lists each ask for the same SoundTimeMeasure field set.
            string measures = string.Concat(new[] { "timeSingleMeasures", "timeOctaveMeasures", "timeThirdOctaveMeasures" }
                .Select(m => m + "{" + measureFields + "} "));
            // wsId is placed inside quotes in the query text.
            return runQuery("{viewer{workspace(id:\"" + wsId + "\"){soundSessions{edges{node{" + sessionFields + measures + "}}}}}}", endpoint, token);
        }

        public static FSharpList<Workspace> loadWorkspaces<a>(a token, string endpoint)
        {
            var response = runQuery("{viewer{workspaces{edges{node{" + typeFields(nameof(Workspace), endpoint, token) + "}}}}}", endpoint, token);
            var edges = response.Data["viewer"]["workspaces"]["edges"];
            // Each edge is parsed by WorkspaceParser, in edge order.
            return ListModule.Map(WorkspaceParser.Instance, SeqModule.ToList(edges));
        }
    }
}
