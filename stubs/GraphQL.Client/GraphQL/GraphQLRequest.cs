// Stand-in for GraphQL.Primitives' GraphQL.GraphQLRequest and GraphQLResponse<T>: a request (its query) and the
// answer's data, as the GraphQL-over-HTTP JSON carries them.
namespace GraphQL;

public class GraphQLRequest
{
    public GraphQLRequest(string query) => Query = query;

    public string Query { get; set; }
}

public class GraphQLResponse<T>
{
    public T Data { get; set; }
}
