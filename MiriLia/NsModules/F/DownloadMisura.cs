namespace MiriLia.NsModules.F
{
    using Microsoft.FSharp.Core;
    using System;
    using System.Buffers;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Control;
    using Microsoft.FSharp.Data;
    using Microsoft.FSharp.Data.UnitSystems.SI.UnitNames;
    using MiriLia.NsAnalysisBase.Sessions.Noise.NS.Output.OneSecond;
    using MiriLia.NsAnalysisBase.Sessions.Noise.NS.Output.OneSecond.FrequencyAnalysis;
    using MiriLia.NsAnalysisBase.Sessions.Noise.NS.Output.OneSecond.TimeAnalysis;
    using MiriLia.NsAnalysisBase.Sessions.Noise.StandardAnalysis;
    using MiriLia.NsUtility;
    using GraphQL;
    using GraphQL.Client.Http;
    using GraphQL.Client.Serializer.Newtonsoft;
    using MessagePack;
    using Microsoft.FSharp.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using static Enumerators;
    using static SoundStructs;
    using static SoundEvents;
    using static Utility;
    using System.Diagnostics.CodeAnalysis;

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class DownloadMisura{
        /// <summary>
        /// Backed by shared state, so the record of fetched queries lasts beyond one download and
        /// is shared by every caller.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static List<string> _queryList{
            get {
                return Shared.SharedState.Names;
            }
        }
        /// <summary>
        /// Maps a measure kind to a response field name and a number. Matching is exact and
        /// case-sensitive. Any unknown kind maps to an empty field name with 4000.
        /// </summary>
        internal static Tuple<string, int> soundMeasureMap(string kind) {
            if (string.Equals(kind, "SoundTimeSingleMeasure")) {
                return new Tuple<string, int>("timeSingleMeasures", 30000);
            }
            else if (string.Equals(kind, "SoundTimeThirdOctaveMeasure")) {
                return new Tuple<string, int>("timeThirdOctaveMeasures", 4000);
            }
            else if (string.Equals(kind, "SoundTimeOctaveMeasure")) {
                return new Tuple<string, int>("timeOctaveMeasures", 4000);
            }
            else if (string.Equals(kind, "SoundSampleSingleMeasure")) {
                return new Tuple<string, int>("sampleSingleMeasures", 1000);
            }
            else if (string.Equals(kind, "SoundSampleOctaveMeasure")) {
                return new Tuple<string, int>("sampleOctaveMeasure", 4000);
            }
            else if (string.Equals(kind, "SoundSampleThirdOctaveMeasure")) {
                return new Tuple<string, int>("sampleThirdOctaveMeasure", 4000);
            }
            else {
                return new Tuple<string, int>("", 4000);
            };
        }
        [Serializable]
        internal sealed class MessagePackValuesDecoder : FSharpFunc<JToken, FSharpAsync<Unit>> {
            [DebuggerNonUserCode]
            internal MessagePackValuesDecoder()
            {
            }
            public override FSharpAsync<Unit> Invoke(JToken v)
            {
                byte[] bytes = Convert.FromBase64String(v["values"].ToString());
                MemoryStream stream = new MemoryStream(bytes);
                MessagePackStreamReader reader = new MessagePackStreamReader(stream);
                CancellationToken cancellationToken = default(CancellationToken);
                // Only the first MessagePack structure in the buffer is read. Anything after it is
                // ignored.
                ValueTask<Nullable<ReadOnlySequence<byte>>> readOperation = reader.ReadAsync(cancellationToken);
                Task<Nullable<ReadOnlySequence<byte>>> readTask = readOperation.AsTask();
                // Blocks on the read. It completes from an in-memory stream, so no network wait is
                // involved.
                Nullable<ReadOnlySequence<byte>> readResult = readTask.Result;
                ReadOnlySequence<byte> sequence = readResult.GetValueOrDefault();
                cancellationToken = default(CancellationToken);
                string json = MessagePackSerializer.ConvertToJson(ref sequence, (MessagePackSerializerOptions)null, cancellationToken);
                // FromObject on a string yields a string token, so "values" ends up holding JSON
                // text rather than a parsed object. Consumers must parse it again.
                JToken jsonToken = JToken.FromObject(json);
                object parsed = JsonConvert.DeserializeObject(json);
                v["values"] = jsonToken;
                // Work is done eagerly when Invoke runs. The returned async is an empty completion
                // used only to sequence the loop.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }

            internal static readonly MessagePackValuesDecoder DecoderInstance = new MessagePackValuesDecoder();
        }

        [Serializable]
        internal sealed class SuccessContinuation : FSharpFunc<AsyncActivation<GraphQL.GraphQLResponse<JObject>>, AsyncReturn>
        {
            public GraphQL.GraphQLResponse<JObject> Response;
            [DebuggerNonUserCode]
            internal SuccessContinuation(GraphQL.GraphQLResponse<JObject> ret)
            {
                this.Response = ret;
            }

            public override AsyncReturn Invoke(AsyncActivation<GraphQL.GraphQLResponse<JObject>> ctxt)
            {
                return AsyncActivation<GraphQL.GraphQLResponse<JObject>>.Success(ctxt, Response);
            }
        }


        [Serializable]
        internal sealed class ResponseDelayThunk : FSharpFunc<Unit, FSharpAsync<GraphQL.GraphQLResponse<JObject>>>
        {
            public GraphQL.GraphQLResponse<JObject> Response;
            [DebuggerNonUserCode]
            internal ResponseDelayThunk(GraphQL.GraphQLResponse<JObject> ret)
            {
                this.Response = ret;
            }

            public override FSharpAsync<GraphQL.GraphQLResponse<JObject>> Invoke(Unit unitVar)
            {
                return AsyncPrimitives.MakeAsync<GraphQL.GraphQLResponse<JObject>>(new SuccessContinuation(Response));
            }
        }


        [Serializable]
        internal sealed class ComputationWrapper : FSharpFunc<Unit, FSharpAsync<GraphQL.GraphQLResponse<JObject>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<GraphQL.GraphQLResponse<JObject>> computation2;
            [DebuggerNonUserCode]
            internal ComputationWrapper(FSharpAsync<GraphQL.GraphQLResponse<JObject>> computation2)
            {
                this.computation2 = computation2;
            }

            public override FSharpAsync<GraphQL.GraphQLResponse<JObject>> Invoke(Unit unitVar0)
            {
                return computation2;
            }
        }


        [Serializable]
        internal sealed class BindContinuation : FSharpFunc<AsyncActivation<GraphQL.GraphQLResponse<JObject>>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation1;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<GraphQL.GraphQLResponse<JObject>>> part2;
            [DebuggerNonUserCode]
            internal BindContinuation(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<GraphQL.GraphQLResponse<JObject>>> part2)
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }

            public override AsyncReturn Invoke(AsyncActivation<GraphQL.GraphQLResponse<JObject>> ctxt)
            {
                return AsyncPrimitives.Bind<GraphQL.GraphQLResponse<JObject>, Unit>(ctxt, computation1, part2);
            }
        }


        /// <summary>
        /// Continuation run after a query returns: it picks out the measure's value list, records
        /// the query, decodes each value block in turn, then yields the same response object.
        /// </summary>
        [Serializable]
        internal sealed class ResponseHandler<TMeasureName> : FSharpFunc<GraphQL.GraphQLResponse<JObject>, FSharpAsync<GraphQL.GraphQLResponse<JObject>>>
        {
            public TMeasureName soundMeasureName;
            public string query;
            [DebuggerNonUserCode]
            internal ResponseHandler(TMeasureName soundMeasureName, string query)
            {
                this.soundMeasureName = soundMeasureName;
                this.query = query;
            }

            public override FSharpAsync<GraphQL.GraphQLResponse<JObject>> Invoke(GraphQL.GraphQLResponse<JObject> ret)
            {
                // Throws if any level of the viewer/workspace/soundSession path is missing, for
                // example when the response carries only errors and Data is null.
                JToken measureValues = ret.Data["viewer"]["workspace"]["soundSession"][soundMeasureName];
                // Recording happens before the values are decoded, so a decode failure still
                // leaves the query marked as fetched.
                lock (_queryList) {
                    _queryList.Add(query);
                }
                // Elements are decoded one after another, not in parallel, and each one changes
                // ret in place before ret is returned.
                FSharpAsync<Unit> decodeAll = ExtraTopLevelOperators.DefaultAsyncBuilder.For<JToken>(measureValues, MessagePackValuesDecoder.DecoderInstance);
                FSharpAsync<GraphQL.GraphQLResponse<JObject>> delayedResponse = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<GraphQL.GraphQLResponse<JObject>>(new ResponseDelayThunk(ret));
                FSharpFunc<Unit, FSharpAsync<GraphQL.GraphQLResponse<JObject>>> continuation = new ComputationWrapper(delayedResponse);
                return AsyncPrimitives.MakeAsync<GraphQL.GraphQLResponse<JObject>>(new BindContinuation(decodeAll, continuation));
            }
        }


        [Serializable]
        internal sealed class AsyncBinder : FSharpFunc<AsyncActivation<GraphQL.GraphQLResponse<JObject>>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<GraphQL.GraphQLResponse<JObject>> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<GraphQL.GraphQLResponse<JObject>, FSharpAsync<GraphQL.GraphQLResponse<JObject>>> binder;
            [DebuggerNonUserCode]
            internal AsyncBinder(FSharpAsync<GraphQL.GraphQLResponse<JObject>> computation, FSharpFunc<GraphQL.GraphQLResponse<JObject>, FSharpAsync<GraphQL.GraphQLResponse<JObject>>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<GraphQL.GraphQLResponse<JObject>> ctxt)
            {
                return AsyncPrimitives.Bind<GraphQL.GraphQLResponse<JObject>, GraphQL.GraphQLResponse<JObject>>(ctxt, computation, binder);
            }
        }


        /// <summary>
        /// Deferred body of a slice query: nothing is sent until the async is started.
        /// </summary>
        [Serializable]
        internal sealed class QueryRequest<TToken, TMeasureName> : FSharpFunc<Unit, FSharpAsync<GraphQL.GraphQLResponse<JObject>>>
        {
            public TToken token;
            public TMeasureName soundMeasureName;
            public string query;
            [DebuggerNonUserCode]
            internal QueryRequest(TToken token, TMeasureName soundMeasureName, string query)
            {
                this.token = token;
                this.soundMeasureName = soundMeasureName;
                this.query = query;
            }

            public override FSharpAsync<GraphQL.GraphQLResponse<JObject>> Invoke(Unit unitVar)
            {
                GraphQLHttpRequest request = new GraphQLHttpRequest(query: query);
                // Each query gets its own client and header set, so the token applies only to this
                // request.
                GraphQLHttpClient client = new GraphQLHttpClient(NoiseStudioConnection2.GRAPHQLENDPOINT, new NewtonsoftJsonSerializer());
                // The token is formatted with %P, so its ToString text follows "Bearer ".
                client.HttpClient.DefaultRequestHeaders.Add("Authorization", PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, TToken>("Bearer %P()", new object[] { token }, null)));
                FSharpAsync<GraphQL.GraphQLResponse<JObject>> sendQuery = FSharpAsync.AwaitTask<GraphQL.GraphQLResponse<JObject>>(SendAndDispose(client, request));
                FSharpFunc<GraphQL.GraphQLResponse<JObject>, FSharpAsync<GraphQL.GraphQLResponse<JObject>>> handler = new ResponseHandler<TMeasureName>(soundMeasureName, query);
                return AsyncPrimitives.MakeAsync<GraphQL.GraphQLResponse<JObject>>(new AsyncBinder(sendQuery, handler));
            }

            private static async Task<GraphQL.GraphQLResponse<JObject>> SendAndDispose(GraphQLHttpClient client, GraphQLHttpRequest request)
            {
                using (client) {
                    return await client.SendQueryAsync<JObject>(request);
                }
            }
        }


        [Serializable]
        internal sealed class ValueSuccessContinuation : FSharpFunc<AsyncActivation<GraphQL.GraphQLResponse<JObject>>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public GraphQL.GraphQLResponse<JObject> value;
            [DebuggerNonUserCode]
            internal ValueSuccessContinuation(GraphQL.GraphQLResponse<JObject> value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<GraphQL.GraphQLResponse<JObject>> ctxt)
            {
                return AsyncActivation<GraphQL.GraphQLResponse<JObject>>.Success(ctxt, value);
            }
        }


        /// <summary>
        /// Stands in for a skipped query: a response with default fields and no data.
        /// </summary>
        [Serializable]
        internal sealed class EmptyResponseThunk : FSharpFunc<Unit, FSharpAsync<GraphQL.GraphQLResponse<JObject>>>
        {
            [DebuggerNonUserCode]
            internal EmptyResponseThunk()
            {
            }

            public override FSharpAsync<GraphQL.GraphQLResponse<JObject>> Invoke(Unit unitVar)
            {
                GraphQL.GraphQLResponse<JObject> value = new GraphQL.GraphQLResponse<JObject>();
                return AsyncPrimitives.MakeAsync<GraphQL.GraphQLResponse<JObject>>(new ValueSuccessContinuation(value));
            }

            internal static readonly EmptyResponseThunk EmptyResponseInstance = new EmptyResponseThunk();
        }

        [CompilationArgumentCounts(new int[] { 1, 1, 1, 2, 1, 1 })]
        internal static FSharpAsync<GraphQLResponse<JObject>> chunkMeasureQuery<TToken, TWorkspaceId, TSessionId, TMeasureName, TPointLimit>(TToken token, TWorkspaceId wsId, TSessionId soundSessionId, TMeasureName soundMeasureName, TPointLimit pointlimit, long start, long fine) {
            string valuesFragment;
            // A start of zero drops the filter and asks for all values of the measure. Any other
            // start requests from, to and count for that slice.
            if (start == 0) {
                valuesFragment = "values ";
            }
            else {
                // The filter is spliced into the query text, so its bounds are part of the dedup
                // key used below.
                valuesFragment = PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, Tuple<long, long, TPointLimit>>("values \r\n                  \t                (filter:{\r\n                                          from:%P(),\r\n                  \t\t\t\t        to:%P(),\r\n                  \t\t\t\t        count:%P()\r\n                  \t\t\t        }\r\n                                )", new object[] { start, fine, pointlimit }, null));
            }

            // Identifiers are inserted inside quotes without escaping, so they must not contain
            // quotes or braces. The measure name becomes the field read back from soundSession in
            // the response handler, so both must use the same spelling.
            string query = PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, Tuple<TWorkspaceId, TSessionId, TMeasureName, string>>("\r\n                                  {\r\n                                      viewer\r\n          \t\t\t\t\t            {\r\n                                          workspace(id:\"%P()\")\r\n          \t\t\t\t\t\t            {\r\n          \t\t\t\t\t\t\t        soundSession(id:\"%P()\")\r\n          \t\t\t\t\t\t\t        {\r\n          \t\t\t\t\t\t\t\t        timezone\r\n          \t\t\t\t\t\t\t\t        %P()\r\n          \t\t\t\t\t\t\t\t        {\r\n          \t\t\t\t\t\t\t\t\t        config \r\n          \t\t\t\t\t\t\t\t\t        pointLimit \r\n          \t\t\t\t\t\t\t\t\t        totalValues\r\n          \t\t\t\t\t\t\t\t\t        %P()\r\n          \t\t\t\t\t\t\t            }\r\n          \t\t\t\t\t\t\t        }\r\n          \t\t\t\t\t\t        }\r\n          \t\t\t\t\t        }\r\n          \t\t\t\t        }\r\n                                ", new object[] { wsId, soundSessionId, soundMeasureName, valuesFragment }, null));

            // The dedup key is the full query text, so one workspace, session, measure and slice
            // bounds are fetched once. The text is recorded only after a response arrives, so a
            // query whose send faults is not recorded and is sent again on the next call.
            bool alreadyFetched;
            lock (_queryList) {
                alreadyFetched = _queryList.Contains(query);
            }
            if (alreadyFetched) {
                // A skipped query still yields a result, a fresh response with no data, so the
                // parallel result array keeps one entry per slice. Callers must expect such
                // entries with null Data.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<GraphQL.GraphQLResponse<JObject>>(EmptyResponseThunk.EmptyResponseInstance);
            }
            else {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<GraphQL.GraphQLResponse<JObject>>(new QueryRequest<TToken, TMeasureName>(token, soundMeasureName, query));
            }
        }

        [CompilationArgumentCounts(new int[] { 1, 1, 1, 2, 1, 1 })]
        internal static FSharpAsync<GraphQL.GraphQLResponse<JObject>[]> AsyncDownloadMisura<TToken, TWorkspaceId, TSessionId, TMeasureName, TPointLimit>(TToken token, TWorkspaceId wsId, TSessionId soundSessionId, TMeasureName soundMeasure_0, TPointLimit soundMeasure_1, long ticksStart, long ticksEnd) {
            DateTime dateStart = new DateTime(ticksStart);
            DateTime dateEnd = new DateTime(ticksEnd);
            FSharpAsync<GraphQLResponse<JObject>>[] result;
            // Slices are made from DateTimes built directly from the tick values passed in.
            intervalloInt[] slices = hourTimeSlices(dateStart, dateEnd);
            if (slices == null) {
                // Same null check Array.map performs before mapping over the slices.
                throw new ArgumentNullException("array");
            }
            FSharpAsync<GraphQLResponse<JObject>>[] queries = new FSharpAsync<GraphQLResponse<JObject>>[slices.Length];
            for (int index = 0; index < queries.Length; index++) {
                intervalloInt slice = slices[index];
                queries[index] = chunkMeasureQuery(token, wsId, soundSessionId, soundMeasure_0, soundMeasure_1, slice.start, slice.end);
            }
            result = queries;
            IEnumerable<FSharpAsync<GraphQLResponse<JObject>>> parallelQueries = result;
            // Passing no degree limit starts every slice query at once. The array is in slice
            // order, matching the order of the slices.
            return FSharpAsync.Parallel<GraphQLResponse<JObject>>(parallelQueries, (FSharpOption<int>)null);
        }

        /// <summary>
        /// Record of slice bounds. Equality, ordering and hashing all use start then end.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        internal sealed class intervalloInt : IEquatable<intervalloInt>, IStructuralEquatable, IComparable<intervalloInt>, IComparable, IStructuralComparable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal long start;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal long end;
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal long inizio
            {
                [DebuggerNonUserCode]
                get
                {
                    return start;
                }
                [DebuggerNonUserCode]
                set
                {
                    start = value;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal long fine
            {
                [DebuggerNonUserCode]
                get
                {
                    return end;
                }
                [DebuggerNonUserCode]
                set
                {
                    end = value;
                }
            }

            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(intervalloInt))]
            internal intervalloInt(long inizio, long fine)
            {
                start = inizio;
                end = fine;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<intervalloInt, string>, Unit, string, string, intervalloInt>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by start first, using end only to break ties. A null sorts before any
            /// instance.
            /// </summary>
            public int CompareTo(intervalloInt obj)
            {
                if (this != null) {
                    if (obj != null) {
                        int comparison = Operators.Compare<long>(start, obj.start);
                        if (comparison < 0) {
                            return comparison;
                        }

                        if (comparison > 0) {
                            return comparison;
                        }

                        return Operators.Compare<long>(end, obj.end);
                    }

                    return 1;
                }

                if (obj != null) {
                    return -1;
                }

                return 0;
            }

            public int CompareTo(object obj)
            {
                // The cast throws for objects of another type instead of returning a comparison.
                return CompareTo((intervalloInt)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                intervalloInt other = (intervalloInt)obj;
                if (this != null) {
                    if (other != null) {
                        int comparison = Operators.Compare<long>(start, other.start);
                        if (comparison < 0) {
                            return comparison;
                        }

                        if (comparison > 0) {
                            return comparison;
                        }

                        return Operators.Compare<long>(end, other.end);
                    }

                    return 1;
                }

                if (other != null) {
                    return -1;
                }

                return 0;
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null) {
                    int hash = 0;
                    // End is hashed first and start folded in second. Objects that are Equal get
                    // equal hashes, because both fields feed in.
                    hash = -1640531527 + (end.GetHashCode() + ((hash << 6) + (hash >> 2)));
                    return -1640531527 + (start.GetHashCode() + ((hash << 6) + (hash >> 2)));
                }

                return 0;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            internal bool Equals(intervalloInt obj, IEqualityComparer comp)
            {
                if (this != null) {
                    if (obj != null) {
                        if (start == obj.start) {
                            return end == obj.end;
                        }

                        return false;
                    }

                    return false;
                }

                // Reached only when this is null, which cannot happen through an instance call;
                // two nulls count as equal.
                return obj == null;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                intervalloInt other = obj as intervalloInt;
                if (other != null) {
                    return Equals(other, comp);
                }

                return false;
            }

            public bool Equals(intervalloInt obj)
            {
                if (this != null) {
                    if (obj != null) {
                        if (start == obj.start) {
                            return end == obj.end;
                        }

                        return false;
                    }

                    return false;
                }

                return obj == null;
            }

            public sealed override bool Equals(object obj)
            {
                intervalloInt other = obj as intervalloInt;
                if (other != null) {
                    return Equals(other);
                }

                return false;
            }
        }

        [CompilationArgumentCounts(new int[] { 1, 1 })]
        internal static intervalloInt[] hourTimeSlices(DateTime dateStart, DateTime dateEnd) {
            TimeSpan ts = dateEnd - dateStart;
            // Equal dates give zero slices and an empty array. A dateEnd before dateStart gives a
            // negative count, which ZeroCreate rejects with an exception.
            int sliceCount = Convert.ToInt32(Math.Ceiling(ts.TotalHours));
            intervalloInt[] slices = ArrayModule.ZeroCreate<intervalloInt>(sliceCount);
            int lastIndex = sliceCount - 1;
            // Guards the loop so an empty array is returned untouched when there are no slices.
            if (lastIndex >= 0) {
                int index = 0;
                while (true) {
                    DateTime sliceStart = dateStart + TimeSpan.FromHours((double)index);
                    slices[index] = new intervalloInt(0L, 0L);
                    // Both bounds are stored as Unix timestamps, the form the query filter sends.
                    slices[index].inizio = sliceStart.DateTimeToUnixTimeStamp();
                    // Strict comparison: when the hour's last tick reaches or passes dateEnd,
                    // dateEnd itself closes the slice, so no slice extends past the requested
                    // range.
                    if (DateTime.Compare(sliceStart + TimeSpan.FromHours(1.0) - TimeSpan.FromTicks(1L), dateEnd) < 0) {
                        slices[index].fine = (sliceStart + TimeSpan.FromHours(1.0) - TimeSpan.FromTicks(1L)).DateTimeToUnixTimeStamp();
                    }
                    else {
                        slices[index].fine = dateEnd.DateTimeToUnixTimeStamp();
                    }

                    if (index == lastIndex) {
                        break;
                    }

                    index++;
                }
            }

            return slices;
        }
    }
}
