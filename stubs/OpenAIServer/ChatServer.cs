// Stand-in for the OpenAI chat completions API (POST /v1/chat/completions) on 127.0.0.1, so the add-in
// and the tests run without the real service. Every answer is computed from the request: VBA code comes
// back as plain code with a line added after each procedure header, plain text as a short rewrite that
// holds a **bold** phrase. n answers differ, stream=true sends server-sent events in several chunks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OpenAIServer
{
    public class ChatServer : IDisposable
    {
        private static readonly Regex _header = new Regex(@"^\s*((Public|Private|Friend)\s+)?(Static\s+)?(Sub|Function|Property\s+(Get|Let|Set))\s+\w+", RegexOptions.IgnoreCase);
        private static readonly string[,] _words = { { "Hallo", "Guten Tag" }, { "gut", "sehr gut" }, { "bitte", "freundlicherweise" }, { "schnell", "zügig" }, { "wichtig", "bedeutsam" }, { "Problem", "Anliegen" }, { "danke", "vielen Dank" }, { "Gruß", "Grüße" } };

        private HttpListener _listener;
        private int _requestCount = 0;

        public ChatServer(int port)
        {
            Port = port;
        }

        public int Port { get; private set; }

        public void Start()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _listener.Start();
            Thread thread = new Thread(Listen);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
            _listener?.Close();
            _listener = null;
        }

        private void Listen()
        {
            HttpListener listener = _listener;
            while (listener != null && listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(x => Handle(context));
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = context.Request.Url.AbsolutePath.TrimEnd('/');
                if (context.Request.HttpMethod != "POST" || !(path == "/v1/chat/completions" || path == "/chat/completions"))
                {
                    SendError(response, 404, "Unknown request: " + context.Request.HttpMethod + " " + path, "invalid_request_error", null);
                    return;
                }
                string auth = context.Request.Headers["Authorization"] ?? "";
                if (!auth.StartsWith("Bearer "))
                {
                    SendError(response, 401, "You didn't provide an API key (Authorization: Bearer YOUR_KEY).", "invalid_request_error", null);
                    return;
                }
                string key = auth.Substring(7).Trim();
                // Only the Bearer form and an "sk-" prefix are checked here, so any key of that
                // shape is accepted; the real API answers an unknown key with 401 invalid_api_key.
                if (!key.StartsWith("sk-"))
                {
                    SendError(response, 401, "Incorrect API key provided: " + (key.Length > 6 ? key.Substring(0, 3) + "..." + key.Substring(key.Length - 3) : key) + ".", "invalid_request_error", "invalid_api_key");
                    return;
                }

                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                JObject request;
                JArray messages;
                try
                {
                    request = JObject.Parse(body);
                    messages = request["messages"] as JArray;
                }
                catch (JsonException ex)
                {
                    SendError(response, 400, "We could not parse the JSON body of your request: " + ex.Message, "invalid_request_error", null);
                    return;
                }
                if (messages == null || messages.Count == 0)
                {
                    SendError(response, 400, "'messages' is required.", "invalid_request_error", null);
                    return;
                }

                // The real service answers the whole conversation through a model, but here only
                // the last user message (or, failing that, the last message of any role) decides
                // the text. System messages, earlier turns and sampling parameters such as
                // temperature have no effect.
                string lastUser = messages.Where(m => (string)m["role"] == "user").Select(m => (string)m["content"]).LastOrDefault() ?? (string)messages.Last["content"] ?? "";
                int n = Math.Max(1, (int?)request["n"] ?? 1);
                // The model name is echoed back as given, even when it is empty or unknown,
                // whereas the real API rejects a model it does not know.
                string model = (string)request["model"] ?? "";
                string id = "chatcmpl-" + Interlocked.Increment(ref _requestCount);
                List<string> answers = Enumerable.Range(1, n).Select(i => ComputeAnswer(lastUser, i)).ToList();

                if ((bool?)request["stream"] == true)
                {
                    response.ContentType = "text/event-stream";
                    response.SendChunked = true;
                    Stream output = response.OutputStream;
                    for (int i = 0; i < n; i++)
                    {
                        string answer = answers[i];
                        int size = Math.Max(1, (answer.Length + 4) / 5);
                        for (int pos = 0; pos < answer.Length; pos += size)
                        {
                            // Every delta here carries only content; the real stream's first delta
                            // for a choice also carries role "assistant".
                            JObject delta = new JObject(new JProperty("content", answer.Substring(pos, Math.Min(size, answer.Length - pos))));
                            WriteEvent(output, Chunk(id, model, i, delta, null).ToString(Formatting.None));
                            Thread.Sleep(20);
                        }
                        WriteEvent(output, Chunk(id, model, i, new JObject(), "stop").ToString(Formatting.None));
                    }
                    WriteEvent(output, "[DONE]");
                    output.Close();
                }
                else
                {
                    // Unlike the real chat.completion object, this one has no "created" or "usage"
                    // field, so code that reads token counts finds nothing here.
                    JObject result = new JObject(
                        new JProperty("id", id),
                        new JProperty("object", "chat.completion"),
                        new JProperty("model", model),
                        new JProperty("choices", new JArray(answers.Select((a, i) => new JObject(
                            new JProperty("index", i),
                            new JProperty("message", new JObject(new JProperty("role", "assistant"), new JProperty("content", a))),
                            new JProperty("finish_reason", "stop"))))));
                    Send(response, 200, result.ToString(Formatting.None));
                }
            }
            catch (Exception ex)
            {
                try
                {
                    SendError(response, 500, ex.Message, "server_error", null);
                }
                catch (Exception)
                {
                }
            }
        }

        private static JObject Chunk(string id, string model, int index, JObject delta, string finishReason)
        {
            return new JObject(
                new JProperty("id", id),
                new JProperty("object", "chat.completion.chunk"),
                new JProperty("model", model),
                new JProperty("choices", new JArray(new JObject(new JProperty("index", index), new JProperty("delta", delta), new JProperty("finish_reason", finishReason)))));
        }

        private static void WriteEvent(Stream output, string data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes("data: " + data + "\n\n");
            output.Write(bytes, 0, bytes.Length);
            output.Flush();
        }

        private static void SendError(HttpListenerResponse response, int status, string message, string type, string code)
        {
            JObject error = new JObject(new JProperty("error", new JObject(
                new JProperty("message", message), new JProperty("type", type), new JProperty("param", null), new JProperty("code", code))));
            Send(response, status, error.ToString(Formatting.None));
        }

        private static void Send(HttpListenerResponse response, int status, string json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.OutputStream.Close();
        }

        // Code gets a comment line after each procedure header, other text a rewrite with a bold phrase.
        public static string ComputeAnswer(string message, int variant)
        {
            string[] lines = message.Replace("\r\n", "\n").Split('\n');
            List<string> code = ExtractCode(lines);
            if (code != null)
            {
                StringBuilder answer = new StringBuilder();
                bool inHeader = false;
                foreach (string line in code)
                {
                    answer.Append(line).Append("\r\n");
                    inHeader = inHeader || _header.IsMatch(line);
                    if (inHeader && !line.TrimEnd().EndsWith(" _"))
                    {
                        answer.Append("    ' geprüft").Append(variant > 1 ? " (Variante " + variant + ")" : "").Append("\r\n");
                        inHeader = false;
                    }
                }
                return answer.ToString().TrimEnd();
            }

            string text = message.Trim();
            int colon = text.IndexOf(": ");
            if (colon >= 0 && text.Substring(colon + 2).Trim().Length > 0)
            {
                text = text.Substring(colon + 2).Trim();
            }
            string changed = null;
            for (int i = 0; i < _words.GetLength(0) && changed == null; i++)
            {
                Regex word = new Regex(@"\b" + _words[i, 0] + @"\b", RegexOptions.IgnoreCase);
                if (word.IsMatch(text))
                {
                    changed = word.Replace(text, _words[i, 1], 1);
                }
            }
            if (changed == null)
            {
                string longest = Regex.Matches(text, @"\w+").Cast<Match>().Select(m => m.Value).OrderByDescending(w => w.Length).FirstOrDefault() ?? "";
                changed = longest.Length == 0 ? text : new Regex(@"\b" + longest + @"\b").Replace(text, longest.ToUpper(), 1);
            }
            return (variant > 1 ? "**Variante " + variant + ":** " : "**Überarbeitet:** ") + changed;
        }

        private static List<string> ExtractCode(string[] lines)
        {
            int first = -1;
            for (int i = 0; i < lines.Length && first < 0; i++)
            {
                string s = CodeStart(lines[i]);
                if (s != null && _header.IsMatch(s))
                {
                    first = i;
                }
            }
            if (first < 0)
            {
                return null;
            }
            List<string> code = new List<string>();
            for (int j = first - 1; j >= 0; j--)
            {
                string s = CodeStart(lines[j]);
                if (s == null || !s.TrimStart().StartsWith("'"))
                {
                    break;
                }
                code.Insert(0, s);
                if (s != lines[j])
                {
                    break;
                }
            }
            code.Add(CodeStart(lines[first]));
            code.AddRange(lines.Skip(first + 1));
            code = code.Select(l => l.Replace("```vba", "").Replace("```", "")).ToList();
            int last = code.FindLastIndex(l => Regex.IsMatch(l, @"^\s*End\s+(Sub|Function|Property)\b", RegexOptions.IgnoreCase));
            if (last >= 0)
            {
                code.RemoveRange(last + 1, code.Count - last - 1);
            }
            return code;
        }

        // The line when it starts with code (header or comment), else the code after a leading "...: ", else null.
        private static string CodeStart(string line)
        {
            if (_header.IsMatch(line) || line.TrimStart().StartsWith("'"))
            {
                return line;
            }
            int colon = line.IndexOf(": ");
            if (colon >= 0)
            {
                string rest = line.Substring(colon + 2).TrimStart();
                if (_header.IsMatch(rest) || rest.StartsWith("'"))
                {
                    return rest;
                }
            }
            return null;
        }
    }
}
