// Stand-in for GraphQL.Client.Http's GraphQLHttpClient and GraphQLHttpRequest: posts a request to the endpoint over
// HttpClient (with the headers the caller put on HttpClient) and returns the parsed answer.
using System.Text;
using GraphQL.Client.Serializer.Newtonsoft;

namespace GraphQL.Client.Http;

public class GraphQLHttpRequest : GraphQLRequest
{
    public GraphQLHttpRequest(string query)
        : base(query)
    {
    }
}

public class GraphQLHttpClient : IDisposable
{
    readonly Uri _endPoint;
    readonly NewtonsoftJsonSerializer _serializer;

    public GraphQLHttpClient(string endPoint, NewtonsoftJsonSerializer serializer)
    {
        _endPoint = new Uri(endPoint);
        _serializer = serializer;
    }

    public HttpClient HttpClient { get; } = new HttpClient();

    /// <summary>POSTs the request; an answer with a non-success HTTP status throws HttpRequestException (with its body).</summary>
    public async Task<GraphQLResponse<T>> SendQueryAsync<T>(GraphQLRequest request, CancellationToken cancellationToken = default)
    {
        using var content = new StringContent(_serializer.SerializeToString(request), Encoding.UTF8, "application/json");
        using var answer = await HttpClient.PostAsync(_endPoint, content, cancellationToken);
        string body = await answer.Content.ReadAsStringAsync(cancellationToken);
        if (!answer.IsSuccessStatusCode)
            throw new HttpRequestException($"{(int)answer.StatusCode} {answer.ReasonPhrase}: {body}", null, answer.StatusCode);
        return _serializer.DeserializeFromString<T>(body);
    }

    public void Dispose() => HttpClient.Dispose();
}
