/*
 * Sends chat completion requests over HTTP to the OpenAI API, or to another base URL, and turns
 * the replies into OpenAIResponse objects with one text per choice. Each request carries the
 * stored conversation plus the prompt as a final user message. Only InsertPrompt, InsertAnswer and
 * ClearPromptsAndAnswers change the stored conversation. Replies are read as one JSON document or,
 * with UseStream, as server-sent events whose pieces are joined per choice. Failures never throw
 * to the caller: they are added to Errors and null is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SDOpenAI
{
    /// <summary>
    /// Client of the OpenAI chat completions API. The conversation holds the messages inserted with
    /// InsertPrompt (user) and InsertAnswer (assistant); GetCompletionResult sends it followed by the
    /// prompt and leaves the conversation as it was.
    /// </summary>
    public class OpenAIApiClient
    {
        /// <summary>
        /// JSON objects with role and content, in conversation order.
        /// </summary>
        private List<JObject> _messages = new List<JObject>();
        private List<string> _requests = new List<string>();
        private List<string> _errors = new List<string>();

        public OpenAIApiClient(string apiKey, string organisation)
        {
            ApiKey = apiKey;
            Organisation = organisation;
            // One choice per request by default. MaxTokens stays 0, which leaves the token limit
            // out of the request.
            Engine = "gpt-3.5-turbo";
            N = 1;
            // The real API accepts TLS 1.2 only.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        internal string ApiKey { get; set; }
        internal string Organisation { get; set; }

        public string Engine { get; set; }
        public int MaxTokens { get; set; }
        public int N { get; set; }
        public bool UseStream { get; set; }

        /// <summary>Every request body sent, as JSON text.</summary>
        public List<string> Requests
        {
            get { return _requests; }
        }

        /// <summary>Every failure: the HTTP status with the server's error message, or the exception message.</summary>
        public List<string> Errors
        {
            get { return _errors; }
        }

        /// <summary>https://api.openai.com/v1 unless the environment variable OPENAI_BASE_URL names another.</summary>
        private static string BaseUrl
        {
            get
            {
                string sUrl = Environment.GetEnvironmentVariable("OPENAI_BASE_URL");
                // A trailing slash is trimmed so that appending "/chat/completions" never gives a
                // double slash.
                return (string.IsNullOrEmpty(sUrl) ? "https://api.openai.com/v1" : sUrl).TrimEnd('/');
            }
        }

        /// <summary>The texts of the user messages the conversation holds, in order.</summary>
        internal IEnumerable<string> Prompts
        {
            // Assistant messages from InsertAnswer are skipped, and the prompt of a running
            // request is never included.
            get { return _messages.Where(m => (string)m["role"] == "user").Select(m => (string)m["content"]); }
        }

        public void InsertPrompt(string prompt)
        {
            _messages.Add(Message("user", prompt));
        }

        public void InsertAnswer(string answer)
        {
            _messages.Add(Message("assistant", answer));
        }

        public void ClearPromptsAndAnswers()
        {
            _messages.Clear();
        }

        public OpenAIResponse GetCompletionResult(string prompt)
        {
            return GetCompletionResult(prompt, null);
        }

        /// <summary>
        /// Sends the conversation and the prompt. With UseStream each piece of text is handed to
        /// onChunk (choice index, text) as it arrives. Returns null on failure (see Errors).
        /// </summary>
        internal OpenAIResponse GetCompletionResult(string prompt, Action<int, string> onChunk)
        {
            try
            {
                JObject body = new JObject();
                body["model"] = Engine;
                // The array gets deep clones, so the stored messages are not reparented and the
                // prompt is never added to the stored conversation.
                body["messages"] = new JArray(_messages.Select(m => m.DeepClone()).Concat(new[] { Message("user", prompt) }));
                // An N of 0 or less is sent as 1.
                body["n"] = N > 0 ? N : 1;
                // The limit is sent only for a positive MaxTokens; otherwise the server's default
                // applies.
                if (MaxTokens > 0)
                {
                    body["max_completion_tokens"] = MaxTokens;
                }
                body["stream"] = UseStream;
                string sBody = body.ToString(Formatting.None);
                // The body is recorded before sending, so failed requests also appear in Requests.
                // The lock keeps appends from parallel calls apart.
                lock (_requests)
                {
                    _requests.Add(sBody);
                }

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(BaseUrl + "/chat/completions");
                request.Method = "POST";
                request.ContentType = "application/json";
                // Both timeouts are 100000 ms. Timeout covers getting the request stream and the
                // response, while ReadWriteTimeout covers each read, which bounds pauses in a long
                // streamed reply.
                request.Timeout = 100000;
                request.ReadWriteTimeout = 100000;
                // An empty key or organisation sends no header at all rather than an empty one.
                if (!string.IsNullOrEmpty(ApiKey))
                {
                    request.Headers["Authorization"] = "Bearer " + ApiKey;
                }
                if (!string.IsNullOrEmpty(Organisation))
                {
                    request.Headers["OpenAI-Organization"] = Organisation;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(sBody);
                // ContentLength must be the UTF-8 byte count, not the character count. For
                // example, "ü" is one character but two bytes.
                request.ContentLength = bytes.Length;
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                }

                // GetResponse throws WebException for HTTP error statuses, which leads to the
                // first catch below.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    OpenAIResponse result = new OpenAIResponse();
                    if (!UseStream)
                    {
                        // Each choice carries its own index, so answers land at their index
                        // whatever order they come in.
                        foreach (JToken choice in JObject.Parse(reader.ReadToEnd())["choices"])
                        {
                            result.SetAnswer((int)choice["index"], (string)choice["message"]["content"]);
                        }
                        return result;
                    }

                    // Server-sent events: "data: {chunk}" lines, the last one "data: [DONE]".
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Blank separator lines and any other event fields are skipped.
                        if (!line.StartsWith("data:"))
                        {
                            continue;
                        }
                        // Drops the five-character "data:" prefix and the space after it, leaving
                        // the JSON chunk or the end marker.
                        string data = line.Substring(5).Trim();
                        if (data == "[DONE]")
                        {
                            break;
                        }
                        foreach (JToken choice in JObject.Parse(data)["choices"])
                        {
                            // Deltas without content are skipped, so onChunk only ever receives
                            // non-empty pieces.
                            string piece = (string)choice["delta"]?["content"];
                            if (!string.IsNullOrEmpty(piece))
                            {
                                int index = (int)choice["index"];
                                // GetAnswer returns "" for an unseen index, so the first piece
                                // starts the text. Example: pieces "Dim" and " x" for index 1 give
                                // Answers ["", "Dim x"].
                                result.SetAnswer(index, result.GetAnswer(index) + piece);
                                onChunk?.Invoke(index, piece);
                            }
                        }
                    }
                    // Reached on [DONE] or at the end of the stream; either way the pieces
                    // received so far are returned.
                    return result;
                }
            }
            catch (WebException ex)
            {
                string sError = ex.Message;
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response != null)
                {
                    // Example: "HTTP 401 (Unauthorized): " plus the server's error.message. If the
                    // JSON has no such field the raw body is appended, and if the body isn't JSON
                    // the status alone is kept.
                    sError = "HTTP " + (int)response.StatusCode + " (" + response.StatusDescription + ")";
                    try
                    {
                        using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                        {
                            string sText = reader.ReadToEnd();
                            JToken message = JObject.Parse(sText)["error"]?["message"];
                            sError += ": " + (message != null ? (string)message : sText);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                AddError(sError);
            }
            catch (Exception ex)
            {
                // Any other failure, such as malformed JSON in a reply, is recorded by its message
                // only.
                AddError(ex.Message);
            }
            return null;
        }

        private void AddError(string error)
        {
            // Locked like Requests, since failing calls on several threads can append at once.
            lock (_errors)
            {
                _errors.Add(error);
            }
        }

        private static JObject Message(string role, string content)
        {
            return new JObject(new JProperty("role", role), new JProperty("content", content));
        }
    }

    /// <summary>The answers of one request, one per choice index.</summary>
    public class OpenAIResponse
    {
        /// <summary>
        /// Text by choice index; indices that never got text hold "".
        /// </summary>
        private List<string> _answers = new List<string>();

        internal List<string> Answers
        {
            get { return _answers; }
        }

        internal string GetAnswer(int index)
        {
            // An index past the end yields "" instead of throwing.
            return index < _answers.Count ? _answers[index] : "";
        }

        internal void SetAnswer(int index, string text)
        {
            // Example: with Count 1, SetAnswer(2, "x") adds two empty entries and then sets index
            // 2. A null text is stored as "".
            while (_answers.Count <= index)
            {
                _answers.Add("");
            }
            _answers[index] = text ?? "";
        }

        public override string ToString()
        {
            // The first choice stands for the whole response; an empty response prints as "".
            return GetAnswer(0);
        }
    }
}
