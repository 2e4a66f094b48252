/*
 * Models the nested shape of the answers: a viewer holds workspaces, a workspace holds sound
 * sessions and conversion jobs, and a session lists its time measures in three lists. Lists
 * reached through Connection wrap each item in an Edge node, following the GraphQL connection
 * layout.
 */
using System;
using System.Collections.Generic;

// The cloud service's GraphQL types, as the queries of 006 and 008 read them (Newtonsoft maps the
// JSON answers onto them field by field).
namespace MiriLia.NsModules.Model.GraphQLCodeGen.Types
{
    public class Viewer
    {
        public Connection<Workspace> workspaces { get; set; }
        public Workspace workspace { get; set; }
    }

    /// <summary>
    /// Items are read as edges[i].node. The edges list starts empty, so an answer that omits the
    /// field yields no items rather than null.
    /// </summary>
    public class Connection<T>
    {
        public List<Edge<T>> edges { get; set; } = new List<Edge<T>>();
    }

    public class Edge<T>
    {
        public T node { get; set; }
    }

    public class Workspace
    {
        public string id { get; set; }
        public string name { get; set; }
        public DateTime createdAt { get; set; }
        public DateTime updatedAt { get; set; }
        public Connection<SoundSession> soundSessions { get; set; }
        public List<SoundSessionsConvertJob> soundSessionsConvertJobs { get; set; }
    }

    public class SoundSession
    {
        public string id { get; set; }
        public string kind { get; set; }
        public string name { get; set; }
        public string source { get; set; }
        public string timezone { get; set; }
        public DateTime createdAt { get; set; }
        /// <summary>
        /// All three measure lists start empty, so an answer that lacks any of them leaves an empty
        /// list instead of null.
        /// </summary>
        public List<SoundTimeMeasure> timeSingleMeasures { get; set; } = new List<SoundTimeMeasure>();
        public List<SoundTimeMeasure> timeOctaveMeasures { get; set; } = new List<SoundTimeMeasure>();
        public List<SoundTimeMeasure> timeThirdOctaveMeasures { get; set; } = new List<SoundTimeMeasure>();
    }

    public class SoundMeasure
    {
        public string id { get; set; }
        public string kind { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// SoundTimeMeasure adds the first and last timestamps of the measure; SoundSampleMeasure
    /// instead adds the lowest and highest sample values.
    /// </summary>
    public class SoundTimeMeasure : SoundMeasure
    {
        public DateTime minTimestamp { get; set; }
        public DateTime maxTimestamp { get; set; }
    }

    public class SoundSampleMeasure : SoundMeasure
    {
        public double minSample { get; set; }
        public double maxSample { get; set; }
    }

    /// <summary>Conversion of an uploaded file into sound sessions; kind is "RUNNING" until it ends.</summary>
    public class SoundSessionsConvertJob
    {
        public string id { get; set; }
        public string kind { get; set; }
    }
}
