// Stand-in for RavenDB's Raven.Client.Documents.BulkInsert.BulkInsertOperation: stores many documents straight into the
// document folder, without tracking.
using Newtonsoft.Json.Linq;
using Raven.Client.Documents.Commands;

namespace Raven.Client.Documents.BulkInsert;

public class BulkInsertOperation : IDisposable
{
    readonly DocumentsFolder _folder;

    public BulkInsertOperation(DocumentsFolder folder)
    {
        _folder = folder;
    }

    public void Store(object entity, string id = null)
    {
        var collection = entity.GetType().Name;
        var idProperty = entity.GetType().GetProperty("Id");
        if (idProperty?.PropertyType != typeof(string)) idProperty = null;
        id ??= idProperty?.GetValue(entity) as string ?? $"{collection}/{Guid.NewGuid()}";
        if (idProperty?.CanWrite == true) idProperty.SetValue(entity, id);
        _folder.Write(collection, id, JObject.FromObject(entity, DocumentsFolder.Serializer));
    }

    public void Dispose()
    {
    }
}
