/*
 * Logs one conversation message, from either the user or the agent, to the portal. The constructor
 * copies the message fields and any diagnostics values into a WCFLogConversationMessageRequest,
 * turns on immediate retry and fills the common request items. ProcessItem then sends it through
 * LogTelmeViaConversationMessage.
 */
using General.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using System;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    /// <summary>
    /// Command to Log a TelmeVia conversation interaction on the online portal
    /// </summary>
    public class LogTelmeViaConversationMessageCommand : WebCommand<WCFLogConversationMessageRequest, WCFPingResponse>
    {
        public LogTelmeViaConversationMessageCommand(Guid id, string content, bool isAgent, DateTime timestampUtc,
            int? masterPromptId = null, string agentId = null, string flaggedByUser = null, string[] memoryIds = null,
            ConversationLogDiagnostics? diagnostics = null)
        {
            // A failed send is retried straight away, up to three times.
            ShouldRetry = true;
            RetryImmediately = true;
            MaxImmediateRetries = 3;

            // When diagnostics is null, the ?. accesses leave every provider, model, voice and
            // JSON field null. The other optional parameters also default to null.
            Request = new WCFLogConversationMessageRequest
            {
                Id = id,
                Content = content,
                IsAgent = isAgent,
                Timestamp = timestampUtc,
                MasterPromptId = masterPromptId,
                AgentId = agentId,
                FlaggedByUser = flaggedByUser,
                MemoryIds = memoryIds,
                SttProvider = diagnostics?.SttProvider,
                TextGenProvider = diagnostics?.TextGenProvider,
                ModelId = diagnostics?.ModelId,
                TtsProvider = diagnostics?.TtsProvider,
                TtsVoice = diagnostics?.TtsVoice,
                DiagnosticsJson = diagnostics?.DiagnosticsJson
            };
            SetUpRequestCommonItems(Request);
        }

        protected override Result ProcessItem()
        {
            Response = Request.LogTelmeViaConversationMessage();
            return new Result(Response);
        }

        public override string ToString()
        {
            // Content is cut to at most 50 characters. A 120-character message logs its first 50
            // characters and a 12-character one logs in full. A null Content prints nothing after
            // "Content:".
            return $"{Name} - IsAgent:{Request.IsAgent}, Content:{Request.Content?.Substring(0, Math.Min(Request.Content?.Length ?? 0, 50))}";
        }
    }
}
