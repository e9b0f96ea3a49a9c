// Stands in for the OpenAI API (JSON, Authorization: Bearer <key>). POST /v1/chat/completions
// answers from the messages: the question is the text after a "Question:" line of the last user
// message, else that whole message; the answer is the sentence of the other text (earlier
// messages, the rest of the last one) that shares the most words with the question, else "I do
// not know: <question>". Token counts are word counts. POST /v1/embeddings embeds the input as a
// hashed bag of words: 256 dimensions, each lower-cased word of two letters or more that is no
// stop word adds 1 to the dimension of its hash, scaled to length 1; texts sharing their words
// have a cosine near 1, texts with no word in common near 0. A request without a key answers 401,
// an input over 8191 words 400 context_length_exceeded. Called by OpenAILearner.
namespace RemoteServices.Services
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Web.Script.Serialization;

    public sealed class OpenAI : Service
    {
        const int Dimensions = 256;

        static readonly HashSet<string> stopWords = new HashSet<string>("a an and are as at be by for from has have how i in is it its of on or that the this to was what when where which who why will with you your do does can".Split(' '));

        protected override string[] Hosts => new[] { "api.openai.com" };

        public override Response Answer(Request request)
        {
            var json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            string auth = request.Header("Authorization") ?? string.Empty;
            if (!auth.StartsWith("Bearer ") || auth.Length <= 7) return Error(json, 401, "You didn't provide an API key.", "invalid_request_error", null);
            if (request.Method != "POST") return null;
            var body = json.Deserialize<Dictionary<string, object>>(request.Body);
            string model = body.TryGetValue("model", out object m) ? m as string : null;
            if (request.Path == "/v1/embeddings")
            {
                string input = body.TryGetValue("input", out object i) ? i as string : null;
                if (input == null) return Error(json, 400, "'input' is a required property", "invalid_request_error", null);
                List<string> words = Words(input);
                if (words.Count > 8191) return Error(json, 400, "This model's maximum context length is 8191 tokens.", "invalid_request_error", "context_length_exceeded");
                return Response.Json(json.Serialize(new
                {
                    @object = "list",
                    model,
                    data = new[] { new { @object = "embedding", index = 0, embedding = Embed(words) } },
                    usage = new { prompt_tokens = words.Count, total_tokens = words.Count },
                }));
            }
            if (request.Path != "/v1/chat/completions") return null;
            var messages = ((IEnumerable)body["messages"]).Cast<Dictionary<string, object>>().ToList();
            if (messages.Count == 0) return Error(json, 400, "[] is too short - 'messages'", "invalid_request_error", null);
            var last = messages.LastOrDefault(x => (string)x["role"] == "user") ?? messages.Last();
            string text = (string)last["content"] ?? string.Empty;
            string question = text, context = string.Join("\n", messages.Where(x => x != last).Select(x => (string)x["content"]));
            Match asked = Regex.Match(text, @"(?:^|\n)Question:\s*\r?\n(.*?)(?:\r?\n|$)", RegexOptions.Singleline);
            if (asked.Success)
            {
                question = asked.Groups[1].Value.Trim();
                context += "\n" + text.Remove(asked.Index, asked.Length);
            }
            string answer = Reply(question, context);
            int promptTokens = messages.Sum(x => Words((string)x["content"] ?? string.Empty).Count), completionTokens = Words(answer).Count;
            return Response.Json(json.Serialize(new
            {
                id = "chatcmpl-" + Book.NewId(),
                @object = "chat.completion",
                created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                model,
                system_fingerprint = "fp_stand_in",
                choices = new[] { new { index = 0, message = new { role = "assistant", content = answer }, finish_reason = "stop" } },
                usage = new { prompt_tokens = promptTokens, completion_tokens = completionTokens, total_tokens = promptTokens + completionTokens },
            }));
        }

        /// <summary>The sentence of the context sharing the most content words with the question.</summary>
        static string Reply(string question, string context)
        {
            var asked = new HashSet<string>(Words(question).Where(w => !stopWords.Contains(w)));
            string best = null;
            int most = 0;
            foreach (string sentence in Regex.Split(context ?? string.Empty, @"(?<=[.!?])\s+|\r?\n"))
            {
                int shared = new HashSet<string>(Words(sentence)).Count(w => asked.Contains(w));
                if (shared > most)
                {
                    most = shared;
                    best = sentence.Trim();
                }
            }
            return best ?? "I do not know: " + question.Trim();
        }

        static List<string> Words(string text)
        {
            return Regex.Matches(text.ToLowerInvariant(), @"\w+").Cast<Match>().Select(x => x.Value).ToList();
        }

        static float[] Embed(List<string> words)
        {
            float[] vector = new float[Dimensions];
            foreach (string word in words.Where(w => w.Length > 1 && !stopWords.Contains(w)))
            {
                uint hash = 2166136261;
                foreach (char c in word)
                {
                    hash = (hash ^ c) * 16777619;
                }
                vector[hash % Dimensions] += 1f;
            }
            float length = (float)Math.Sqrt(vector.Sum(x => x * x));
            return length == 0 ? vector : vector.Select(x => x / length).ToArray();
        }

        static Response Error(JavaScriptSerializer json, int status, string message, string type, string code)
        {
            return Response.Json(json.Serialize(new { error = new { message, type, param = (string)null, code } }), status);
        }
    }
}
