/*
 * Serializable record of a collected universal package: its path, whether it is cached, and date,
 * reason, tool and user strings, all persisted as properties.
 */
using System;
using Privobex.Serialization;

namespace Privobex.Extensibility.Operations
{
    [Serializable]
    [SlimSerializable]
    public sealed class CollectedUniversalPackageData
    {
        [Persistent]
        public string Path { get; set; }

        [Persistent]
        public bool Cached { get; set; }

        [Persistent]
        public string Date { get; set; }

        [Persistent]
        public string Reason { get; set; }

        [Persistent]
        public string Tool { get; set; }

        [Persistent]
        public string User { get; set; }
    }
}
