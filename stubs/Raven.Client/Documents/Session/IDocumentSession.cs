// Stand-in for RavenDB's Raven.Client.Documents.Session.IDocumentSession/DocumentSession: a unit of work over the
// document folder. Stored and loaded entities are tracked; SaveChanges writes the changed ones and the pending deletes and
// time-series changes as one batch. A document's collection is its type's name; its id is its Id property when it has one.
using System.Reflection;
using Newtonsoft.Json.Linq;
using Raven.Client.Documents.Commands;
using Raven.Client.Documents.Commands.Batches;

namespace Raven.Client.Documents.Session;

public interface IDocumentSession : IDisposable
{
    void Store(object entity);
    void Store(object entity, string id);
    T Load<T>(string id);
    IQueryable<T> Query<T>();
    void Delete<T>(T entity);
    void SaveChanges();
    ISessionDocumentTimeSeries TimeSeriesFor(string documentId, string name);
}

public class DocumentSession : IDocumentSession
{
    class Tracked
    {
        public string Id;
        public string Collection;
        public string Saved;
    }

    readonly DocumentsFolder _folder;
    readonly Dictionary<object, Tracked> _tracked = new(ReferenceEqualityComparer.Instance);
    readonly Dictionary<string, object> _byId = new(StringComparer.OrdinalIgnoreCase);
    readonly List<ICommandData> _pending = new();

    public DocumentSession(DocumentsFolder folder)
    {
        _folder = folder;
    }

    static PropertyInfo IdProperty(Type type)
    {
        var p = type.GetProperty("Id");
        return p != null && p.PropertyType == typeof(string) && p.CanRead ? p : null;
    }

    public void Store(object entity) => Store(entity, null);

    public void Store(object entity, string id)
    {
        if (_tracked.TryGetValue(entity, out var known))
        {
            if (id != null && !string.Equals(id, known.Id, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"Entity is already stored with id {known.Id}");
            return;
        }
        // The collection is the bare type name, so a User goes to collection "User"; RavenDB's
        // default convention pluralizes it to "Users".
        var collection = entity.GetType().Name;
        var idProperty = IdProperty(entity.GetType());
        id ??= idProperty?.GetValue(entity) as string;
        id ??= $"{collection}/{Guid.NewGuid()}";
        if (idProperty?.CanWrite == true) idProperty.SetValue(entity, id);
        // A document stored again after a delete in the same session is kept.
        _pending.RemoveAll(c => c is DeleteCommandData && string.Equals(c.Id, id, StringComparison.OrdinalIgnoreCase));
        Track(entity, id, collection, null);
    }

    void Track(object entity, string id, string collection, string saved)
    {
        _tracked[entity] = new Tracked { Id = id, Collection = collection, Saved = saved };
        _byId[id] = entity;
    }

    T FromDisk<T>(string id, JObject document)
    {
        if (_byId.TryGetValue(id, out var known)) return (T)known;
        var entity = document.ToObject<T>(DocumentsFolder.Serializer);
        Track(entity, id, entity.GetType().Name, document.ToString());
        return entity;
    }

    public T Load<T>(string id)
    {
        if (id == null) return default;
        if (_byId.TryGetValue(id, out var known)) return known is T t ? t : default;
        var document = _folder.Read(id);
        return document == null ? default : FromDisk<T>(id, document);
    }

    /// <summary>
    /// Reads every document of the collection at once and returns an in-memory query; RavenDB sends
    /// the LINQ expression to the server as a query when it is enumerated.
    /// </summary>
    public IQueryable<T> Query<T>() =>
        _folder.ReadCollection(typeof(T).Name).Select(d => FromDisk<T>(d.Id, d.Document)).ToList().AsQueryable();

    public void Delete<T>(T entity)
    {
        if (!_tracked.TryGetValue(entity, out var known))
            throw new InvalidOperationException("Entity is not tracked by this session");
        _byId.Remove(known.Id);
        _tracked.Remove(entity);
        _pending.Add(new DeleteCommandData(known.Id));
    }

    public ISessionDocumentTimeSeries TimeSeriesFor(string documentId, string name) =>
        new SessionDocumentTimeSeries(this, documentId, name);

    internal DocumentsFolder Folder => _folder;

    internal TimeSeriesBatchCommandData TimeSeriesCommand(string documentId, string name)
    {
        var command = _pending.OfType<TimeSeriesBatchCommandData>()
            .FirstOrDefault(c => c.Id == documentId && c.Name == name);
        if (command == null)
        {
            command = new TimeSeriesBatchCommandData(documentId, name);
            _pending.Add(command);
        }
        return command;
    }

    public void SaveChanges()
    {
        var batch = new List<ICommandData>();
        foreach (var (entity, known) in _tracked)
        {
            var document = JObject.FromObject(entity, DocumentsFolder.Serializer);
            var json = document.ToString();
            if (json == known.Saved) continue;
            batch.Add(new PutCommandData(known.Id, known.Collection, document));
            known.Saved = json;
        }
        batch.AddRange(_pending);
        _pending.Clear();
        // Commands run one by one with no rollback, so a failure part-way keeps the earlier
        // writes; in RavenDB, SaveChanges is one transaction.
        foreach (var command in batch)
            command.Execute(_folder);
    }

    public void Dispose()
    {
        _tracked.Clear();
        _byId.Clear();
        _pending.Clear();
    }
}
