// Stand-in for GraphQL.Client.Serializer.Newtonsoft.NewtonsoftJsonSerializer: writes a request as the JSON body
// {"query"} and reads an answer's "data" with Newtonsoft.Json.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace GraphQL.Client.Serializer.Newtonsoft;

public class NewtonsoftJsonSerializer
{
    readonly JsonSerializer _serializer = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });

    public string SerializeToString(GraphQLRequest request) => new JObject { ["query"] = request.Query }.ToString(Formatting.None);

    public GraphQLResponse<T> DeserializeFromString<T>(string json)
    {
        var data = JObject.Parse(json)["data"];
        return new GraphQLResponse<T> { Data = data == null || data.Type == JTokenType.Null ? default : data.ToObject<T>(_serializer) };
    }
}
