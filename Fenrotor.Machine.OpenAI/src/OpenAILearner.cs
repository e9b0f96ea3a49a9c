/*
 * Wraps a remote chat-completion and embedding HTTP API as a Learner, exposing single-prompt
 * queries, multi-message chats and text embeddings. Query, Chat and Embed each pick a model from
 * the Models list, serialize an anonymous payload with Json.NET, POST it through
 * NetUtil.HttpWebPost with a bearer header, and read the reply back into an anonymous template
 * type. Each method turns failures into a ResponseCode instead of throwing. HTTP error bodies are
 * parsed for a message and code, with a context-length error mapped to ExceedLimits. The key,
 * gateway and timeout set at construction are shared by every call.
 */
using Newtonsoft.Json;
using Fenrotor.Machine;
using Fenrotor.Net;
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace Fenrotor.Machine.OpenAI
{
    /// <summary>
    /// Returns results through the QueryResponse, ChatResponse and EmbedResponse objects it builds.
    /// </summary>
    public class OpenAILearner : Learner
    {
        /// <summary>
        /// Sent on every request as "Bearer " plus this value in the Authorization header.
        /// </summary>
        private string apiKey;
        private string gateway;
        /// <summary>
        /// Passed unchanged to NetUtil.HttpWebPost for each request; the one-argument constructor
        /// passes 30000 here.
        /// </summary>
        private int timeout = 30000;
        public OpenAILearner(string apiKey) : this(apiKey, 30000)
        {
        }
        /// <summary>
        /// Registers the models this learner offers, with their maximum lengths and defaults,
        /// before any call can be made.
        /// </summary>
        public OpenAILearner(string apiKey, int timeout) : base()
        {
            SupportedMethods = SupportedMethodFlag.TextClassification | SupportedMethodFlag.TextEmbedding;

            gateway = "https://api.openai.com";
            this.apiKey = apiKey;
            this.timeout = timeout;
            // ServicePointManager.SecurityProtocol is process-wide, so this assignment also
            // affects every other connection made through ServicePointManager in the same process.
            ServicePointManager.SecurityProtocol =
              SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // Only one model per capability is marked Default: GPT-35-Turbo for TextClassification
            // and text-embedding-ada-002 for TextEmbedding. The model lookups in Query, Chat and
            // Embed depend on that when the request names no model.
            Models.Add(new Model { Name = "GPT-4-32K", MaxLength = 32768, Default = false, SupportedMethods = SupportedMethodFlag.TextClassification });
            Models.Add(new Model { Name = "GPT-35-Turbo", MaxLength = 4096, Default = true, SupportedMethods = SupportedMethodFlag.TextClassification });
            Models.Add(new Model { Name = "text-embedding-ada-002", MaxLength = 2048, Default = true, SupportedMethods = SupportedMethodFlag.TextEmbedding });
            Models.Add(new Model { Name = "GPT-4-8K", MaxLength = 4000, Default = false, SupportedMethods = SupportedMethodFlag.TextClassification });
            Models.Add(new Model { Name = "GPT-4-4K", MaxLength = 2048, Default = false, SupportedMethods = SupportedMethodFlag.TextClassification });
        }
        public override QueryResponse Query(QueryRequest request)
        {
            QueryResponse response = new QueryResponse();
            try
            {
                // Runs inside the try, so anything it throws is reported as LocalError.
                CountTokens(request.Query);
                // With no model in the request this resolves to GPT-35-Turbo, the only default
                // TextClassification entry. A name not in Models makes FirstOrDefault return null,
                // and reading Name then throws NullReferenceException, which ends up as
                // LocalError. The name match is case-sensitive and the chosen model's capability
                // flags are not checked.
                string model = string.IsNullOrEmpty(request.Model) ? Models.Where(m => (m.SupportedMethods & SupportedMethodFlag.TextClassification) == SupportedMethodFlag.TextClassification && m.Default).FirstOrDefault().Name :
                    Models.Where(m => m.Name == request.Model).FirstOrDefault().Name;
                // The whole query goes out as one message with role "user". When Randomness is
                // null, temperature is sent as 1.
                var payload = new
                {
                    model,
                    messages = new[] { new { role = "user", content = request.Query } },
                    temperature = request.Randomness ?? 1
                };
                string restext = NetUtil.HttpWebPost(null, null, null, gateway + "/v1/chat/completions", JsonConvert.SerializeObject(payload), timeout,
                    "application/json", new System.Collections.Specialized.NameValueCollection() { { "Authorization", "Bearer " + apiKey } });
                // Only the shape of this template matters to DeserializeAnonymousType. Its
                // placeholder values are not what the parsed result holds.
                var r = new { id = "", created = 0, model = "", system_fingerprint = "",
                   choices = new[] { new
                        {
                            message = new { role = "", content = "" },
                            finish_reason = "", index = 0
                        } },
                    usage = new
                    {
                        prompt_tokens = 0,
                        total_tokens = 0,
                        completion_tokens = 0
                    }
                };
                var res = JsonConvert.DeserializeAnonymousType(restext, r);

                // Only the first choice is read, even when the reply holds several.
                if (res.choices.Length != 0)
                {
                    response.QueryTokens = res.usage.prompt_tokens;
                    response.ResultTokens = res.usage.completion_tokens;
                    response.TotalTokens = res.usage.total_tokens;
                    // Trim strips leading and trailing whitespace from the generated text before
                    // it is returned.
                    response.Result = res.choices[0].message.content.Trim();
                    response.ResponseCode = ResponseCodeType.Success;
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Empty;
                }
            }
            catch (WebException ex)
            {
                // ProtocolError means the server answered with an error status, so its body can
                // hold a structured error object.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    var httpResponse = ex.Response as HttpWebResponse;
                    if (httpResponse != null)
                    {
                        var responseStream = httpResponse.GetResponseStream();
                        if (responseStream != null)
                        {
                            var reader = new StreamReader(responseStream);
                            var error = new { error = new { message = "", type = "", param = "", code = "" } };
                            response.DetailedResponse = reader.ReadToEnd();
                            var err = error;
                            // If the body is not JSON, the exception is swallowed. If it
                            // deserializes to null, the empty template is kept. Either way
                            // err.error.message stays "", which becomes the Message, while the raw
                            // body is still kept in DetailedResponse.
                            try { err = JsonConvert.DeserializeAnonymousType(response.DetailedResponse, error) ?? error; } catch (JsonException) { }
                            response.Message = err.error?.message;
                            reader.Close();
                            // Only this error code gets its own status and an early return. Every
                            // other protocol error falls through to RemoteError.
                            if (err.error?.code == "context_length_exceeded")
                            {
                                response.ResponseCode = ResponseCodeType.ExceedLimits;
                                return response;
                            }
                        }
                    }

                    response.ResponseCode = ResponseCodeType.RemoteError;
                }
                else
                {
                    // For timeouts, connection failures and other non-protocol errors, only the
                    // exception text is appended. ResponseCode is not assigned here.
                    response.Message += ex.Message;
                }

            }
            catch (Exception ex)
            {
                // Covers failures in model lookup, serialization, deserialization, and reading
                // choices or usage from the reply.
                response.ResponseCode = ResponseCodeType.LocalError;
                response.Message = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Translates the library's role enum into the role strings the chat payload uses. Bot
        /// becomes "assistant".
        /// </summary>
        public string MapRole(RoleType role)
        {
            switch (role)
            {
                case RoleType.System:
                    return "system";
                case RoleType.User:
                    return "user";
                case RoleType.Bot:
                    return "assistant";
            }
            // Reached for any RoleType other than the three handled above. The message is then
            // built with a null role.
            return null;
        }
        public override ChatResponse Chat(ChatRequest request)
        {
            ChatResponse response = new ChatResponse();
            try
            {
                // Name and text are joined as in "Help Desk:Hello" and the prompts separated by
                // spaces. This string only feeds CountTokens; the payload is built from the
                // prompts separately.
                CountTokens(string.Join(" ", request.Prompts.Select(p => p.Name + ':' + p.Text)));
                string model = string.IsNullOrEmpty(request.Model) ? Models.Where(m => (m.SupportedMethods & SupportedMethodFlag.TextClassification) == SupportedMethodFlag.TextClassification && m.Default).FirstOrDefault().Name :
                    Models.Where(m => m.Name == request.Model).FirstOrDefault().Name;
                // Prompts keep their order as separate messages. When IncludeName is set and a
                // prompt has a name, spaces in the name become underscores and it is prefixed to
                // the text. For example, Name "Help Desk" with Text "Hi" is sent as
                // "Help_Desk:Hi".
                var payload = new
                {
                    model,
                    messages = request.Prompts.Select(p => new { role = MapRole(p.Role),
                    content = request.IncludeName && !string.IsNullOrEmpty(p.Name) ? p.Name.Replace(" ", "_") + ':' + p.Text : p.Text })
                    .ToArray(),
                    temperature = request.Randomness ?? 1
                };
                string restext = NetUtil.HttpWebPost(null, null, null, gateway + "/v1/chat/completions", JsonConvert.SerializeObject(payload), timeout,
                    "application/json", new System.Collections.Specialized.NameValueCollection() { { "Authorization", "Bearer " + apiKey } });
                var r = new
                {
                    id = "",
                    created = 0,
                    model = "",
                    system_fingerprint = "",
                    choices = new[] {new
                        {
                            message = new { role = "", content = "" },
                            finish_reason = "", index = 0
                        } },
                    usage = new
                    {
                        prompt_tokens = 0,
                        total_tokens = 0,
                        completion_tokens = 0
                    }
                };
                var res = JsonConvert.DeserializeAnonymousType(restext, r);
               
                if (res.choices.Length != 0)
                {
                    // The chat response fills PromptTokens where Query fills QueryTokens. Both
                    // come from usage.prompt_tokens.
                    response.PromptTokens = res.usage.prompt_tokens;
                    response.ResultTokens = res.usage.completion_tokens;
                    response.TotalTokens = res.usage.total_tokens;
                    response.Result = res.choices[0].message.content.Trim();
                    response.ResponseCode = ResponseCodeType.Success;
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Empty;
                }
            }
            catch (WebException ex)
            {
                // Error handling is the same as in Query: the body is parsed, a context-length
                // error maps to ExceedLimits, other protocol errors map to RemoteError, and
                // non-protocol errors only append their message.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    var httpResponse = ex.Response as HttpWebResponse;
                    if (httpResponse != null)
                    {
                        var responseStream = httpResponse.GetResponseStream();
                        if (responseStream != null)
                        {

                            var reader = new StreamReader(responseStream);
                            var error = new { error = new { message = "", type = "", param = "", code = "" } };
                            response.DetailedResponse = reader.ReadToEnd();
                            var err = error;
                            try { err = JsonConvert.DeserializeAnonymousType(response.DetailedResponse, error) ?? error; } catch (JsonException) { }
                            response.Message = err.error?.message;
                            reader.Close();
                            if (err.error?.code == "context_length_exceeded")
                            {
                                response.ResponseCode = ResponseCodeType.ExceedLimits;
                                return response;
                            }
                        }
                    }

                    response.ResponseCode = ResponseCodeType.RemoteError;
                }
                else
                {
                    response.Message += ex.Message;
                }

            }
            catch (Exception ex)
            {
                response.ResponseCode = ResponseCodeType.LocalError;
                response.Message = ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Sends Input to the embeddings endpoint and returns the first embedding vector as a list
        /// of floats.
        /// </summary>
        public override EmbedResponse Embed(EmbedRequest request)
        {
            EmbedResponse response = new EmbedResponse();
            try
            {
                // Token counting uses the raw input.
                CountTokens(request.Input);
                // With no model in the request this resolves to text-embedding-ada-002, the only
                // default TextEmbedding entry. An unknown name raises NullReferenceException and
                // ends as LocalError.
                var payload = new
                {
                    model = string.IsNullOrEmpty(request.Model) ? Models.Where(m => (m.SupportedMethods & SupportedMethodFlag.TextEmbedding) == SupportedMethodFlag.TextEmbedding && m.Default).FirstOrDefault().Name :
                    Models.Where(m => m.Name == request.Model).FirstOrDefault().Name,
                    input = request.Input
                };
                string restext = NetUtil.HttpWebPost(null, null, null, gateway + "/v1/embeddings", JsonConvert.SerializeObject(payload), timeout,
                    "application/json", new System.Collections.Specialized.NameValueCollection() { { "Authorization", "Bearer " + apiKey } });

                // The float[] in the template tells Json.NET to read each embedding as an array of
                // floats. The @ prefix lets the reserved word object be used as the property name
                // matching the JSON field.
                var r = new { @object = "", model ="", usage = new { total_tokens = 0, prompt_tokens = 0, completion_tokens = 0 }, 
                  data = new [] { new { @object = "", embedding = new float[] {}, index = 0 } } } ;
                var res =  JsonConvert.DeserializeAnonymousType(restext, r);

                if (res.data.Length != 0)
                {
                    // Only data[0] is used, so the result is the vector for the first input.
                    response.Vectors = res.data[0].embedding.ToList();
                    response.ResponseCode = ResponseCodeType.Success;
                }
                else 
                {
                    response.ResponseCode = ResponseCodeType.Empty;
                }
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    var httpResponse = ex.Response as HttpWebResponse;
                    if (httpResponse != null)
                    {
                        var responseStream = httpResponse.GetResponseStream();
                        if (responseStream != null)
                        {
                            var reader = new StreamReader(responseStream);
                            var error = new { error = new { message = "", type = "", param = "", code = "" } };
                            response.DetailedResponse = reader.ReadToEnd();
                            var err = error;
                            try { err = JsonConvert.DeserializeAnonymousType(response.DetailedResponse, error) ?? error; } catch (JsonException) { }
                            response.Message = err.error?.message;
                            reader.Close();
                            if (err.error?.code == "context_length_exceeded")
                            {
                                response.ResponseCode = ResponseCodeType.ExceedLimits;
                                return response;
                            }
                        }
                    }

                    response.ResponseCode = ResponseCodeType.RemoteError;
                }
                // Unlike Query and Chat, this line runs for every WebException that does not
                // return early, protocol errors included. The exception text is therefore appended
                // after any parsed error message.
                response.Message += ex.Message;
            }
            catch (Exception ex)
            {
                // As in the other methods, a local exception replaces any earlier Message rather
                // than appending to it.
                response.ResponseCode = ResponseCodeType.LocalError;
                response.Message = ex.Message;
            }
            return response;
        }

        

    }
}
