// A stand-in for the Azure.AI.TextAnalytics client library, written for this project: the client
// and the result types the Mimerex key-phrase extraction reads (language detection, key phrases,
// entity recognition). Azure AI services are not reachable from this installation, so every call
// fails the way an unreachable service does (RequestFailedException with status 0), and the
// callers' error paths run.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Azure;

namespace Azure.AI.TextAnalytics
{
    /// <summary>The language the service detected in a text.</summary>
    public class DetectedLanguage
    {
        public string Iso6391Name { get; init; }
    }

    /// <summary>The key phrases the service found in a text.</summary>
    public class KeyPhraseCollection : ReadOnlyCollection<string>
    {
        internal KeyPhraseCollection(IList<string> keyPhrases) : base(keyPhrases) { }
    }

    /// <summary>One entity the service recognised in a text.</summary>
    public class CategorizedEntity
    {
        public string Text { get; init; }
    }

    /// <summary>The entities the service recognised in a text.</summary>
    public class CategorizedEntityCollection : ReadOnlyCollection<CategorizedEntity>
    {
        internal CategorizedEntityCollection(IList<CategorizedEntity> entities) : base(entities) { }
    }

    /// <summary>The client of the service; every request fails as an unreachable service does.</summary>
    public class TextAnalyticsClient
    {
        private readonly Uri endpoint;

        public TextAnalyticsClient(Uri endpoint, AzureKeyCredential credential)
        {
            this.endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
            if (credential == null)
                throw new ArgumentNullException(nameof(credential));
        }

        public Response<DetectedLanguage> DetectLanguage(string document)
            => throw Unreachable();

        public Response<KeyPhraseCollection> ExtractKeyPhrases(string document, string language = default)
            => throw Unreachable();

        public Response<CategorizedEntityCollection> RecognizeEntities(string document, string language = default)
            => throw Unreachable();

        private RequestFailedException Unreachable()
            => new(0, $"Azure AI Language at {endpoint} cannot be reached from this installation.");
    }
}
