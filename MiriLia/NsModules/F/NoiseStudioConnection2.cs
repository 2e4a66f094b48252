/*
 * Provides the client side of a remote sound-session service: a password-grant login over HTTP, a
 * GraphQL query wrapped as a deferred F# async, and loading of sound sessions whose edge nodes are
 * deserialized into model objects. A caller logs in first and gets back an access token and
 * display name, and can then pass that token into the query functions. Process-wide settings live
 * in the static AppConfig class. GRAPHQLENDPOINT reads and writes AppConfig.EndpointUrl, and
 * TraceFormat hands out AppConfig.LogFormat, so both go through AppConfig's one-time static
 * initialization. Small function objects carry the async steps, the per-type field lookups and the
 * JSON parsing, and NsWorkspaceF pairs a workspace with a display name under structural equality.
 */
namespace Shared
{
    /// <summary>
    /// Keeps a process-wide list of names and a counter that any code in the assembly can reach;
    /// List&lt;T&gt; has no locking of its own, so concurrent writers must synchronize around it.
    /// </summary>
    static class SharedState
    {
        internal static readonly System.Collections.Generic.List<string> Names;
        internal static int Counter;
        /// <summary>
        /// Runs once before the class is first used, so Names is already a list, never null, when
        /// read through this class; Counter starts at zero.
        /// </summary>
        static SharedState()
        {
            Names = new System.Collections.Generic.List<string>();
        }
    }
}
namespace MiriLia.NsModules.F
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static partial class NoiseStudioConnection2
    {
        /// <summary>
        /// Passes straight through to AppConfig.EndpointUrl, so setting it changes the endpoint for
        /// every caller in the process, and the first access runs AppConfig's static constructor,
        /// which prints one line to the console.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
        public static string GRAPHQLENDPOINT
        {
            get
            {
                return Shared.AppConfig.EndpointUrl;
            }
            set
            {
                Shared.AppConfig.EndpointUrl = value;
            }
        }
        /// <summary>
        /// Performs a password-grant token request against urlLogin and returns a tuple of the raw
        /// access token and the token's displayName claim; it blocks the calling thread until the
        /// response arrives or the request times out.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[]
            { 1, 1, 1, 1 })]
        public static global::System.Tuple<string, object> login<a, b>(string urlLogin, a username, b password, string authentication)
        {
            global::RestSharp.RestClient v = new global::RestSharp.RestClient(urlLogin);
            global::RestSharp.RestRequest v1 = new global::RestSharp.RestRequest(global::RestSharp.Method.POST);
            // The header is "Basic " followed by authentication exactly as passed, so the caller
            // must supply the already-encoded client credential, since nothing here encodes it.
            global::RestSharp.IRestRequest v2 = v1.AddHeader("Authorization", "Basic " + authentication); 
            v2 = v1.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            // Username and password are generic and boxed to object, so each becomes a form field
            // built from the value's own text form; grant_type is fixed to "password".
            v2 = v1.AddParameter("username", (object)username);
            v2 = v1.AddParameter("grant_type", (object)"password");
            v2 = v1.AddParameter("password", (object)password);                                
            // The value is in milliseconds, so 30000 gives the request thirty seconds.
            v1.Timeout = 30000;            
            // Execute runs synchronously, and the body is parsed below whatever the status code
            // was, so an error page or an empty body makes the next steps throw rather than
            // return.
            global::RestSharp.IRestResponse v3 = v.Execute((global::RestSharp.IRestRequest)v1);            
                                 
            // The body must be a JSON object whose values can be read as strings, since it is
            // turned into a flat string dictionary.
            global::System.Collections.Generic.Dictionary<string, string> v4 = global::Newtonsoft.Json.JsonConvert.DeserializeObject<global::System.Collections.Generic.Dictionary<string, string>>(v3.Content);
            // Indexing the dictionary throws KeyNotFoundException when the response has no
            // access_token entry.
            string v5 = v4["access_token"];            
            global::System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler v6 = new global::System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();
            // ReadJwtToken parses the token text so its payload claims can be read; the token
            // itself is returned unchanged as the first tuple item.
            global::System.IdentityModel.Tokens.Jwt.JwtSecurityToken it = v6.ReadJwtToken(v5);
            // The payload is a dictionary of claims, and indexing it throws KeyNotFoundException
            // if displayName is absent; the claim's value is returned as an object, not converted
            // to a string.
            return new global::System.Tuple<string, object>(v5, ((global::System.Collections.Generic.Dictionary<string, object>)it.Payload)["displayName"]);
        }
        /// <summary>
        /// Returns a cold async: Delay only stores a GraphQLQueryFunc that captures query, endpoint
        /// and token, so no request is made until the async is started, and each start invokes that
        /// closure again.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[]
            { 1, 1, 1 })]
        public static global::Microsoft.FSharp.Control.FSharpAsync<global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>> sendGraphQLQuery<a>(string query, string endPoint, a token)
        {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>>((global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>>>)new NoiseStudioConnection2.GraphQLQueryFunc<a>(query, endPoint, token));
        }
        /// <summary>
        /// Gives the module-level name for AppConfig.LogFormat; it is read during AppConfig's
        /// static constructor, so LogFormat must be assigned before this getter is used there.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
        internal static global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.Unit, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> TraceFormat
        {
            get
            {
                return Shared.AppConfig.LogFormat;
            }
        }
        /// <summary>
        /// Gets the sound-session response through loadSoundSessionQuery with every argument
        /// forwarded unchanged, then turns the connection's edges into an F# list of SoundSession,
        /// one per edge and in the same order.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[]
            { 1, 1, 1, 1, 1, 1, 1 })]
        public static global::Microsoft.FSharp.Collections.FSharpList<global::MiriLia.NsModules.Model.GraphQLCodeGen.Types.SoundSession> loadSoundSession<a, b, c, d>(a token, string endpoint, b wsId, string urlLogin, c username, d password, string authentication)
        {
            global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject> v = NoiseStudioConnection2.loadSoundSessionQuery<a, b, c, d>(token, endpoint, wsId, urlLogin, username, password, authentication);

            // Walks Data.viewer.workspace.soundSessions.edges; a missing segment yields null and
            // the next index throws, and a JArray of two edges enumerates to a two-element list.
            global::Microsoft.FSharp.Collections.FSharpList<global::Newtonsoft.Json.Linq.JToken> v13 = global::Microsoft.FSharp.Collections.SeqModule.ToList<global::Newtonsoft.Json.Linq.JToken>((global::System.Collections.Generic.IEnumerable<global::Newtonsoft.Json.Linq.JToken>)v.Data["viewer"]["workspace"]["soundSessions"]["edges"]);                                                      

            // Each edge is mapped by the shared SoundSessionParser, which traces the node id and
            // deserializes the node, so an edge with no node makes the whole load throw.
            return global::Microsoft.FSharp.Collections.ListModule.Map<global::Newtonsoft.Json.Linq.JToken, global::MiriLia.NsModules.Model.GraphQLCodeGen.Types.SoundSession>((global::Microsoft.FSharp.Core.FSharpFunc<global::Newtonsoft.Json.Linq.JToken, global::MiriLia.NsModules.Model.GraphQLCodeGen.Types.SoundSession>)NoiseStudioConnection2.SoundSessionParser.Instance, v13);
        }
        /// <summary>
        /// An async step that completes its activation with a response fixed at construction time.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ReturnResultFunc : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>>, global::Microsoft.FSharp.Control.AsyncReturn>
        {
            public global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject> Result;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReturnResultFunc(global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject> ret)
            {
                this.Result = ret;
            }

            public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>> ctxt)
            {
                // Success hands Result to the activation's continuation, ending this step with
                // that value.
                return global::Microsoft.FSharp.Control.AsyncActivation<global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>>.Success(ctxt, this.Result);
            }
        }
        /// <summary>
        /// Lifts a response into an async that returns it at once by wrapping it in a
        /// ReturnResultFunc; it holds no state, so one shared Instance serves every call.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ReturnAsyncFunc : global::Microsoft.FSharp.Core.FSharpFunc<global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>, global::Microsoft.FSharp.Control.FSharpAsync<global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReturnAsyncFunc()
            {
            }

            public override global::Microsoft.FSharp.Control.FSharpAsync<global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>> Invoke(global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject> ret)
            {
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>>((global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>>, global::Microsoft.FSharp.Control.AsyncReturn>)new NoiseStudioConnection2.ReturnResultFunc(ret));
            }
            internal static readonly NoiseStudioConnection2.ReturnAsyncFunc Instance = new NoiseStudioConnection2.ReturnAsyncFunc();
        }
        /// <summary>
        /// An async step that runs computation and feeds its response into binder, whose returned
        /// async then continues on the same activation.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BindAsyncFunc : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>>, global::Microsoft.FSharp.Control.AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Control.FSharpAsync<global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>> computation;
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>, global::Microsoft.FSharp.Control.FSharpAsync<global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>>> binder;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BindAsyncFunc(global::Microsoft.FSharp.Control.FSharpAsync<global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>> computation, global::Microsoft.FSharp.Core.FSharpFunc<global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>, global::Microsoft.FSharp.Control.FSharpAsync<global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>> ctxt)
            {
                // Bind threads ctxt through both stages, so cancellation and errors from either
                // the computation or the binder's async reach the same continuation.
                return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>, global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>>(ctxt, this.computation, this.binder);
            }
        }
        [global::System.Serializable]
        internal sealed partial class GraphQLQueryFunc<a> : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::GraphQL.GraphQLResponse<global::Newtonsoft.Json.Linq.JObject>>>
        {
            /// <summary>
            /// The query text, endpoint and token captured from sendGraphQLQuery; they are set once
            /// in the constructor and read when the delayed async runs.
            /// </summary>
            public string query;
            public string endPoint;
            public a token;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal GraphQLQueryFunc(string query, string endPoint, a token)
            {
                this.query = query;
                this.endPoint = endPoint;
                this.token = token;
            }
        }
        /// <summary>
        /// A five-argument function that fixes the type name to "SoundSession" and forwards the
        /// rest to fieldsOfType; its shared Instance is captured by AppConfig.LogFormat.
        /// </summary>
        [global::System.Serializable]
        internal sealed class SoundSessionFieldsFunc : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<string, object, object, string, string, string>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal SoundSessionFieldsFunc()
            {
            }

            /// <summary>
            /// Arguments arrive as urlLogin, username, password, authentication, endpoint and are
            /// passed on in that same order after the type name.
            /// </summary>
            public override string Invoke(string urlLogin, object username, object password, string authentication, string endpoint)
            {
                return NoiseStudioConnection2.fieldsOfType<string, object, object>("SoundSession", urlLogin, username, password, authentication, endpoint);
            }
            internal static readonly NoiseStudioConnection2.SoundSessionFieldsFunc Instance = new NoiseStudioConnection2.SoundSessionFieldsFunc();
        }
        /// <summary>
        /// Same as SoundSessionFieldsFunc but fixes the type name to "Workspace", so both lookups
        /// share one argument order.
        /// </summary>
        [global::System.Serializable]
        internal sealed class WorkspaceFieldsFunc : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<string, object, object, string, string, string>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal WorkspaceFieldsFunc()
            {
            }

            public override string Invoke(string urlLogin, object username, object password, string authentication, string endpoint)
            {
                return NoiseStudioConnection2.fieldsOfType<string, object, object>("Workspace", urlLogin, username, password, authentication, endpoint);
            }
            internal static readonly NoiseStudioConnection2.WorkspaceFieldsFunc Instance = new NoiseStudioConnection2.WorkspaceFieldsFunc();
        }
        /// <summary>
        /// An immutable record pairing a Workspace with a display name; equality and hashing
        /// compare both fields structurally rather than by reference.
        /// </summary>
        [global::System.Serializable]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        public sealed class NsWorkspaceF : global::System.IEquatable<NoiseStudioConnection2.NsWorkspaceF>, global::System.Collections.IStructuralEquatable
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal global::MiriLia.NsModules.Model.GraphQLCodeGen.Types.Workspace workspaceData;
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal string displayName;
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public global::MiriLia.NsModules.Model.GraphQLCodeGen.Types.Workspace Internal
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return workspaceData;
                }
            }
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public string DisplayName
            {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return displayName;
                }
            }
            /// <summary>
            /// Stores both values as given, with no null checks, so either field may be null.
            /// </summary>
            [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(NoiseStudioConnection2.NsWorkspaceF))]
            public NsWorkspaceF(global::MiriLia.NsModules.Model.GraphQLCodeGen.Types.Workspace @internal, string displayName)
            {
                this.workspaceData = @internal;
                this.displayName = displayName;
            }

            /// <summary>
            /// Formats the record with F#'s "%+A" structured printer, which lists the field names
            /// along with their values.
            /// </summary>
            public override string ToString()
            {
                return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<NoiseStudioConnection2.NsWorkspaceF, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<NoiseStudioConnection2.NsWorkspaceF, string>, global::Microsoft.FSharp.Core.Unit, string, string, NoiseStudioConnection2.NsWorkspaceF>("%+A"))
                    .Invoke(this);
            }
            /// <summary>
            /// Mixes the display name's hash into a running value, then mixes the workspace's hash
            /// through comp; the arithmetic is unchecked, so overflow wraps instead of throwing.
            /// </summary>
            public int GetHashCode(global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    int v = 0;
                    // Starting from v = 0, both shifts are zero, so v1 is -1640531527 plus the
                    // string hash; a null display name adds 0, leaving v1 = -1640531527.
                    int v1 = v + (-1640531527 + ((v << 6) + (v >> 2))) + (this.displayName == null ? 0 : ((object)this.displayName).GetHashCode());                    
                    // The workspace hash is added to -1640531527 plus v1 shifted left 6 and right
                    // 2, so equal records under comp hash the same.
                    return -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::MiriLia.NsModules.Model.GraphQLCodeGen.Types.Workspace>(comp, this.workspaceData) + ((v1 << 6) + (v1 >> 2)));
                }
                return 0;
            }
            /// <summary>
            /// Uses F#'s generic equality comparer, matching the structural comparison used by
            /// Equals.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }
            /// <summary>
            /// Workspaces are compared through comp, and only if they match are the display names
            /// compared with ordinal String.Equals, so both fields must agree.
            /// </summary>
            public bool Equals(NoiseStudioConnection2.NsWorkspaceF obj, global::System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::MiriLia.NsModules.Model.GraphQLCodeGen.Types.Workspace>(comp, this.workspaceData, obj.workspaceData))
                        {
                            return global::System.String.Equals(this.displayName, obj.displayName);
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }
            /// <summary>
            /// A non-record or null argument gives false; otherwise this defers to the typed
            /// overload with the same comparer.
            /// </summary>
            public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
            {
                NoiseStudioConnection2.NsWorkspaceF v = this;
                NoiseStudioConnection2.NsWorkspaceF v1 = obj as NoiseStudioConnection2.NsWorkspaceF;
                if (v1 != null)
                {
                    return v.Equals(v1, comp);
                }
                return false;
            }
            /// <summary>
            /// Same field rules as the comparer overload, but the workspace comparison uses F#'s ER
            /// equality intrinsic without a caller-supplied comparer.
            /// </summary>
            public bool Equals(NoiseStudioConnection2.NsWorkspaceF obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::MiriLia.NsModules.Model.GraphQLCodeGen.Types.Workspace>(this.workspaceData, obj.workspaceData))
                        {
                            return global::System.String.Equals(this.displayName, obj.displayName);
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }
            /// <summary>
            /// Objects of any other type, and null, are never equal; a matching record goes to the
            /// typed Equals.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                NoiseStudioConnection2.NsWorkspaceF v = obj as NoiseStudioConnection2.NsWorkspaceF;
                if (v != null)
                {
                    return this.Equals(v);
                }
                return false;
            }
        }
        /// <summary>
        /// Converts one connection edge into a Workspace by turning its "node" back into JSON text
        /// and deserializing that text; it holds no state, so a single shared Instance serves every
        /// call.
        /// </summary>
        [global::System.Serializable]
        internal sealed class WorkspaceParser : global::Microsoft.FSharp.Core.FSharpFunc<global::Newtonsoft.Json.Linq.JToken, global::MiriLia.NsModules.Model.GraphQLCodeGen.Types.Workspace>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal WorkspaceParser()
            {
            }

            public override global::MiriLia.NsModules.Model.GraphQLCodeGen.Types.Workspace Invoke(global::Newtonsoft.Json.Linq.JToken e)
            {
                // A missing "node" gives null, and calling ToString on it throws, so every edge
                // must carry a node.
                return global::Newtonsoft.Json.JsonConvert.DeserializeObject<global::MiriLia.NsModules.Model.GraphQLCodeGen.Types.Workspace>(((object)e["node"]).ToString());
            }
            internal static readonly NoiseStudioConnection2.WorkspaceParser Instance = new NoiseStudioConnection2.WorkspaceParser();
        }
        /// <summary>
        /// Converts one connection edge into a SoundSession in the same way as WorkspaceParser,
        /// with one trace line per edge.
        /// </summary>
        [global::System.Serializable]
        internal sealed class SoundSessionParser : global::Microsoft.FSharp.Core.FSharpFunc<global::Newtonsoft.Json.Linq.JToken, global::MiriLia.NsModules.Model.GraphQLCodeGen.Types.SoundSession>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal SoundSessionParser()
            {
            }

            public override global::MiriLia.NsModules.Model.GraphQLCodeGen.Types.SoundSession Invoke(global::Newtonsoft.Json.Linq.JToken e)
            {
                // Writes the node's id to the trace listeners before parsing, so the id is logged
                // even when deserialization then fails; a node without an id throws here first.
                global::System.Diagnostics.Trace.WriteLine(((object)e["node"]["id"]).ToString());
                // The node is round-tripped through its JSON text, so the model's JSON mapping
                // decides which properties are filled.
                return global::Newtonsoft.Json.JsonConvert.DeserializeObject<global::MiriLia.NsModules.Model.GraphQLCodeGen.Types.SoundSession>(((object)e["node"]).ToString());
            }
            internal static readonly NoiseStudioConnection2.SoundSessionParser Instance = new NoiseStudioConnection2.SoundSessionParser();
        }
    }
}

namespace Shared
{
    /// <summary>
    /// Holds the process-wide endpoint, log format and retry count read and written through the
    /// module above.
    /// </summary>
    static class AppConfig
    {
        internal static string EndpointUrl;
        internal static readonly global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.Unit, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> LogFormat;
        internal static int RetryCount;
        /// <summary>
        /// Runs once, before the first access to any member of AppConfig, for example the first
        /// read of GRAPHQLENDPOINT, so its console output appears at that moment.
        /// </summary>
        static AppConfig()
        {
            // Sets the default endpoint, which GRAPHQLENDPOINT can overwrite later for the whole
            // process.
            AppConfig.EndpointUrl = "https://api.noise-studio.example/graphql";
            // Builds the format from a format string with SoundSessionFieldsFunc.Instance as its
            // captured argument, typed so that it prints to a TextWriter.
            global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.Unit, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpFunc<string, string>>>>>> v = new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.Unit, global::System.IO.TextWriter, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpFunc<string, string>>>>>>("%P()", new object[] { MiriLia.NsModules.F.NoiseStudioConnection2.SoundSessionFieldsFunc.Instance }, null);
            AppConfig.LogFormat = v;
            // This must come after LogFormat is assigned, because TraceFormat reads LogFormat and
            // would otherwise still see null; the formatted line goes to standard output.
            global::Microsoft.FSharp.Core.PrintfModule.PrintFormatLineToTextWriter<global::Microsoft.FSharp.Core.Unit>(global::System.Console.Out, MiriLia.NsModules.F.NoiseStudioConnection2.TraceFormat);
        }
    }
}
