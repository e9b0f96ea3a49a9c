/*
 * Turns text into embedding vectors and asks for generated answers through a learner picked from
 * the module's cached configuration. It also loads stored per-topic embedding files into the
 * shared data cache. GetEmbeddings and ClearCache share one cache entry per module, keyed by
 * GetEmbeddingKey. ClearCache must be called after the files change, or readers keep the old
 * vectors.
 */
using DotNetNuke.Common.Utilities;
using Fenrotor.Machine;
using Fenrotor.Machine.OpenAI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web;

namespace Fenrotor.Business.Fenrotor.ZenvaRel
{
    public partial class MachineController
    {
        /// <summary>
        /// Only the OpenAI provider yields a learner. Any other setting returns null, which Embed
        /// and GenerateAnswer treat as "no provider" and answer with empty results instead of
        /// throwing.
        /// </summary>
        private Learner GetLearner(int moduleID)
        {
            var controller = new ConfigurationController();
            var setting = controller.GetCachedConfigurationByModule(moduleID);

            if (setting.MachineProvider == Common.MachineProvider.OpenAI)
            {
                return new OpenAILearner(setting.MachineProvidersOpenAIAPIKey);
            }

            return null;
        }

        public void ClearCache(int moduleID)
        {
            // Dropping the entry makes the next GetEmbeddings call reread every file from disk.
            DataCache.RemoveCache(this.GetEmbeddingKey(moduleID));
        }
        public List<TopicEmbedding> GetEmbeddings(int moduleID)
        {
            // A cache hit returns the cached list directly. The disk is read only on a miss.
            var result = DataCache.GetCache<List<TopicEmbedding>>(this.GetEmbeddingKey(moduleID));
            if (result == null)
            {
                result = new List<TopicEmbedding>();

                // Embeddings live where MachineScheduler writes them, under
                // Data/Taldezo/Fenrotor/machines/<moduleID>/ in the application root, one file per
                // topic.
                var folder = HttpRuntime.AppDomainAppPath + "//Data//Taldezo//Fenrotor//machines//" + moduleID.ToString() + "//";
                // When the folder does not exist, an empty list is returned but nothing is cached,
                // so every later call checks the disk again.
                if (Directory.Exists(folder))
                {
                    // Only .bin files are read, and no sorting is applied, so the list follows
                    // whatever order Directory.GetFiles returns.
                    var files = Directory.GetFiles(folder, "*.bin");
                    foreach (var file in files)
                    {
                        // File names must be embeddings_<topicID>.bin in any case; any other
                        // name makes int.Parse throw and aborts the whole load.
                        var topicID = int.Parse(Path.GetFileNameWithoutExtension(file).ToLower().Replace("embeddings_", ""));

                        var data = File.ReadAllBytes(file);
                        var embedding = new List<float>();
                        // The bytes are written into a memory stream and rewound before
                        // deserializing. Without the Seek, Deserialize would start at the end of
                        // the stream and fail.
                        using (var stream = new MemoryStream())
                        {
                            var bf = new BinaryFormatter();
                            // The binder limits what the file may contain, so any other type
                            // aborts the whole load with a SerializationException.
                            bf.Binder = new EmbeddingBinder();
                            stream.Write(data, 0, data.Length);
                            stream.Seek(0, SeekOrigin.Begin);
                            embedding = (List<float>)bf.Deserialize(stream);
                        }
                        result.Add(new TopicEmbedding() { TopicID = topicID, Vectors = embedding });
                    }

                    // Caching happens only after every file has loaded, so a failed file leaves
                    // nothing cached.
                    DataCache.SetCache(this.GetEmbeddingKey(moduleID), result);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the provider's vector for the input, or an empty list when the module has no
        /// provider.
        /// </summary>
        public List<float> Embed(int moduleID, string input)
        {
            var learner = this.GetLearner(moduleID);
            if (learner != null)
            {
                // Words are counted by single spaces on the raw input, before HTML is stripped.
                // Markup and repeated spaces therefore count toward the limit. Example: 2000 words
                // keep only the first 1400.
                var words = input.Split(' ');
                if (words.Length > 1400)
                {
                    input = string.Join(" ", words.Take(1400).ToArray());
                }
                var request = new EmbedRequest() { Input = HtmlUtils.ConvertToText(input), Model = "text-embedding-ada-002" };
                var response = learner.Embed(request);
                if (response.Approved)
                {
                    return response.Vectors;
                }
                else
                {
                    // A rejected request surfaces the provider's message as an exception rather
                    // than an empty vector.
                    throw new InvalidOperationException(response.Message);
                }
            }
            else
            {
                return new List<float>();
            }
        }
        /// <summary>
        /// Builds one prompt of language instruction, question and optional style hint, sends it as
        /// a single query, and returns the provider's text.
        /// </summary>
        public string GenerateAnswer(int moduleID, string language, string query, string hint)
        {
            var learner = this.GetLearner(moduleID);
            if (learner != null)
            {
                var payload = "Context:\r\n";
                payload += "Answer in " + language + "\r\n";
                payload += "Question:\r\n";
                payload += query + "\r\n";

                // The hint must not be null, because Split runs before the empty check. An empty
                // hint gives one empty word and skips the style section. Hints over 900 words keep
                // the first 900.
                var words = hint.Split(' ');
                if (words.Length > 900)
                {
                    hint = string.Join(" ", words.Take(900).ToArray());
                }
                if (!string.IsNullOrEmpty(hint))
                {
                    payload += "Use the following communication style to answer the question:\r\n";
                    payload += hint + "\r\n";
                }

                var request = new QueryRequest() { Query = payload };
                var response = learner.Query(request);
                if (response.Approved)
                {
                    return response.Result;
                }
                else
                {
                    throw new InvalidOperationException(response.Message);
                }
            }
            else
            {
                // With no provider configured, the caller gets an empty string, not an exception.
                return string.Empty;
            }
        }

        /// <summary>
        /// Resolves serialized type names against exactly two allowed types, List&lt;float&gt; and
        /// float[], and ignores the assembly name.
        /// </summary>
        private sealed class EmbeddingBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(List<float>).FullName)
                {
                    return typeof(List<float>);
                }
                if (typeName == typeof(float[]).FullName)
                {
                    return typeof(float[]);
                }
                throw new SerializationException("Unexpected type in embedding data: " + typeName);
            }
        }
    }
}
