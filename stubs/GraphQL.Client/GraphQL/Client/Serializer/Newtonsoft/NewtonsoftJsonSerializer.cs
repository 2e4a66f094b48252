// Stand-in for GraphQL.Client.Serializer.Newtonsoft.NewtonsoftJsonSerializer: writes a request as the JSON body
// {"query", "variables", "operationName"} and reads an answer's "data", "errors" and "extensions" with Newtonsoft.Json.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace GraphQL.Client.Serializer.Newtonsoft;

public class NewtonsoftJsonSerializer
{
    public NewtonsoftJsonSerializer()
        : this(new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() })
    {
    }

    public NewtonsoftJsonSerializer(JsonSerializerSettings jsonSerializerSettings)
    {
        JsonSerializerSettings = jsonSerializerSettings;
    }

    public JsonSerializerSettings JsonSerializerSettings { get; }

    public string SerializeToString(GraphQLRequest request)
    {
        var serializer = JsonSerializer.Create(JsonSerializerSettings);
        var body = new JObject { ["query"] = request.Query };
        if (request.Variables != null) body["variables"] = JToken.FromObject(request.Variables, serializer);
        if (request.OperationName != null) body["operationName"] = request.OperationName;
        return body.ToString(Formatting.None);
    }

    public GraphQLResponse<T> DeserializeFromString<T>(string json)
    {
        var serializer = JsonSerializer.Create(JsonSerializerSettings);
        var answer = JObject.Parse(json);
        var data = answer["data"];
        return new GraphQLResponse<T>
        {
            Data = data == null || data.Type == JTokenType.Null ? default : data.ToObject<T>(serializer),
            Errors = answer["errors"]?.ToObject<GraphQLError[]>(serializer),
            Extensions = answer["extensions"] as JObject
        };
    }
}
