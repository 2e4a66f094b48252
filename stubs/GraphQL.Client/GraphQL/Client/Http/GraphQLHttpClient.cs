// Stand-in for GraphQL.Client.Http's GraphQLHttpClient, GraphQLHttpClientOptions and GraphQLHttpRequest: posts a request
// to the endpoint over HttpClient (with the headers the caller put on HttpClient) and returns the parsed answer.
using System.Text;
using GraphQL.Client.Serializer.Newtonsoft;

namespace GraphQL.Client.Http;

public class GraphQLHttpRequest : GraphQLRequest
{
    public GraphQLHttpRequest()
    {
    }

    public GraphQLHttpRequest(string query, object variables = null, string operationName = null)
        : base(query, variables, operationName)
    {
    }
}

public class GraphQLHttpClientOptions
{
    public Uri EndPoint { get; set; }
    public string MediaType { get; set; } = "application/json";
}

public class GraphQLHttpClient : IDisposable
{
    readonly NewtonsoftJsonSerializer _serializer;
    readonly bool _ownsHttpClient;

    public GraphQLHttpClient(string endPoint, NewtonsoftJsonSerializer serializer)
        : this(new GraphQLHttpClientOptions { EndPoint = new Uri(endPoint) }, serializer)
    {
    }

    public GraphQLHttpClient(GraphQLHttpClientOptions options, NewtonsoftJsonSerializer serializer, HttpClient httpClient = null)
    {
        Options = options;
        _serializer = serializer;
        _ownsHttpClient = httpClient == null;
        HttpClient = httpClient ?? new HttpClient();
    }

    public GraphQLHttpClientOptions Options { get; }
    public HttpClient HttpClient { get; }

    /// <summary>POSTs the request; an answer with a non-success HTTP status throws HttpRequestException (with its body).</summary>
    public async Task<GraphQLResponse<T>> SendQueryAsync<T>(GraphQLRequest request, CancellationToken cancellationToken = default)
    {
        using var content = new StringContent(_serializer.SerializeToString(request), Encoding.UTF8, Options.MediaType);
        using var answer = await HttpClient.PostAsync(Options.EndPoint, content, cancellationToken);
        string body = await answer.Content.ReadAsStringAsync(cancellationToken);
        if (!answer.IsSuccessStatusCode)
            throw new HttpRequestException($"{(int)answer.StatusCode} {answer.ReasonPhrase}: {body}", null, answer.StatusCode);
        return _serializer.DeserializeFromString<T>(body);
    }

    public Task<GraphQLResponse<T>> SendMutationAsync<T>(GraphQLRequest request, CancellationToken cancellationToken = default) =>
        SendQueryAsync<T>(request, cancellationToken);

    public void Dispose()
    {
        if (_ownsHttpClient) HttpClient.Dispose();
    }
}
