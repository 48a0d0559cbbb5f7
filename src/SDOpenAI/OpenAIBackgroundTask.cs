using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace SDOpenAI
{
    /// <summary>
    /// One request to OpenAI on a worker thread with its own client. The events are raised on that
    /// worker thread with the task as sender.
    /// </summary>
    public class OpenAIBackgroundTask
    {
        private LorbeLia.Setting _settings;
        private string _startMessage = "";
        private bool _useAlternative = false;
        private List<string> _answers = new List<string>();

        public event EventHandler<OpenAIBackgroundTaskEventArgs> OpenAIBackgroundTask_Finished;
        public event EventHandler<OpenAIBackgroundStreamTaskEventArgs> OpenAIBackgroundTaskChunk_Recieved;
        public event EventHandler<OpenAIBackgroundStreamTaskEventArgs> OpenAIBackgroundTaskStreaming_Finished;

        public OpenAIBackgroundTask(LorbeLia.Setting settings)
        {
            _settings = settings;
            Client = new OpenAIApiClient(settings.OpenAIApiKey, settings.OpenAIOrganisation);
            Client.Engine = settings.OpenAIDefaultCodeEngine;
        }

        public OpenAIApiClient Client { get; private set; }

        /// <summary>The first answer of the last request, "" when there is none.</summary>
        public string Answer
        {
            get { return _answers.Count > 0 ? _answers[0] : ""; }
        }

        /// <summary>All answers of the last request.</summary>
        public List<string> Answers
        {
            get { return _answers; }
        }

        public object CurrentContext { get; set; }

        public ZallaFen.VBE.VBECodeSelection CurrentSelection { get; set; }

        /// <summary>Sent as a user message before the prompt (the code context of a completion).</summary>
        public string StartMessage
        {
            set { _startMessage = value; }
        }

        /// <summary>ManagedThreadId of the worker thread, known before any event is raised.</summary>
        public int ThreadId { get; private set; }

        /// <summary>Asks for two answers instead of one.</summary>
        public bool UseAlternative
        {
            set { _useAlternative = value; }
        }

        public void StartOpenAICompletitionTaskBackground(string message)
        {
            StartWorker(delegate
            {
                Client.N = _useAlternative ? 2 : 1;
                OpenAIResponse response = Client.GetCompletionResult(PrepareConversation(message));
                if (response != null)
                {
                    _answers = response.Answers;
                }
                _settings.LogEvent("OpenAIBackgroundTask " + ThreadId + ": " + _answers.Count + " answer(s)");
                OpenAIBackgroundTask_Finished?.Invoke(this, new OpenAIBackgroundTaskEventArgs(ThreadId));
            });
        }

        public void StartOpenAICompletitionStreamBackground(string prompt, string id)
        {
            StartWorker(delegate
            {
                Client.UseStream = true;
                OpenAIStreamProcessor processor = new OpenAIStreamProcessor();
                OpenAIResponse response = Client.GetCompletionResult(PrepareConversation(prompt), delegate (int index, string chunk)
                {
                    processor.Add(index, chunk);
                    OpenAIBackgroundTaskChunk_Recieved?.Invoke(this, new OpenAIBackgroundStreamTaskEventArgs(processor));
                });
                if (response == null)
                {
                    // No answer to put in place of the selection: the reason is shown instead.
                    MessageBox.Show(Client.Errors.Count > 0 ? Client.Errors[Client.Errors.Count - 1] : "OpenAI", _settings.AddInName);
                    return;
                }
                _answers = processor.Answers;
                OpenAIBackgroundTaskStreaming_Finished?.Invoke(this, new OpenAIBackgroundStreamTaskEventArgs(processor));
            });
        }

        private void StartWorker(ThreadStart work)
        {
            Thread worker = new Thread(delegate ()
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    LorbeLia.AddInHelpers.StoreLastError(ex, _settings, "OpenAIBackgroundTask");
                }
            });
            worker.IsBackground = true;
            ThreadId = worker.ManagedThreadId;
            worker.Start();
        }

        /// <summary>
        /// Puts StartMessage (as a prompt) and the context of a "context||**||prompt" message (as an
        /// answer) into the conversation and returns the prompt to send.
        /// </summary>
        private string PrepareConversation(string message)
        {
            if (!string.IsNullOrEmpty(_startMessage))
            {
                Client.InsertPrompt(_startMessage);
            }
            string[] parts = message.Split(new string[] { "||**||" }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 1)
            {
                Client.InsertAnswer(parts[0]);
                return parts[1];
            }
            return message;
        }
    }

    public class OpenAIBackgroundTaskEventArgs : EventArgs
    {
        public OpenAIBackgroundTaskEventArgs(int threadId)
        {
            ThreadId = threadId;
        }

        public int ThreadId { get; private set; }
    }

    public class OpenAIBackgroundStreamTaskEventArgs : EventArgs
    {
        public OpenAIBackgroundStreamTaskEventArgs(OpenAIStreamProcessor processor)
        {
            Processor = processor;
        }

        public OpenAIStreamProcessor Processor { get; private set; }
    }

    /// <summary>Collects the streamed text: Answers holds the text so far per choice, CurrentChunk the latest piece.</summary>
    public class OpenAIStreamProcessor
    {
        private List<string> _answers = new List<string>();

        public List<string> Answers
        {
            get { return _answers; }
        }

        public string CurrentChunk { get; private set; }

        internal void Add(int index, string chunk)
        {
            while (_answers.Count <= index)
            {
                _answers.Add("");
            }
            _answers[index] += chunk;
            CurrentChunk = chunk;
        }
    }
}
