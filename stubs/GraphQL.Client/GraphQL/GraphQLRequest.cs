// Stand-in for GraphQL.Primitives' GraphQL.GraphQLRequest, GraphQLResponse<T>, GraphQLError, GraphQLLocation: a request
// (query, variables, operation name) and the answer's data and errors, as the GraphQL-over-HTTP JSON carries them.
using Newtonsoft.Json.Linq;

namespace GraphQL;

public class GraphQLRequest
{
    public GraphQLRequest()
    {
    }

    public GraphQLRequest(string query, object variables = null, string operationName = null)
    {
        Query = query;
        Variables = variables;
        OperationName = operationName;
    }

    public string Query { get; set; }
    public object Variables { get; set; }
    public string OperationName { get; set; }
}

public class GraphQLResponse<T>
{
    public T Data { get; set; }
    public GraphQLError[] Errors { get; set; }
    public JObject Extensions { get; set; }
}

public class GraphQLError
{
    public string Message { get; set; }
    public GraphQLLocation[] Locations { get; set; }
    public object[] Path { get; set; }
    public JObject Extensions { get; set; }
}

public class GraphQLLocation
{
    public uint Line { get; set; }
    public uint Column { get; set; }
}
