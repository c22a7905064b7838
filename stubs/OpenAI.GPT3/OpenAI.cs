// Stand-in for Betalgo.OpenAI.GPT3, which no registry here serves: the members ChatGPTInterface
// calls, each request handed on to its successor Betalgo.Ranul.OpenAI, whose response is returned.
// OPENAI_BASE_DOMAIN, when set, points the requests at another service than OpenAI's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Betalgo.Ranul.OpenAI.ObjectModels.ResponseModels;
using OpenAI.GPT3.Interfaces;
using OpenAI.GPT3.ObjectModels.RequestModels;
using Ranul = Betalgo.Ranul.OpenAI;

namespace OpenAI.GPT3
{
    public class OpenAiOptions
    {
        public string ApiKey { get; set; }
    }
}

namespace OpenAI.GPT3.Interfaces
{
    public interface IChatCompletionService
    {
        Task<ChatCompletionCreateResponse> CreateCompletion(ChatCompletionCreateRequest chatCompletionCreate);
    }
}

namespace OpenAI.GPT3.Managers
{
    public class OpenAIService : IChatCompletionService
    {
        readonly Ranul.Managers.OpenAIService service;

        public OpenAIService(OpenAiOptions settings)
        {
            var options = new Ranul.OpenAIOptions { ApiKey = settings.ApiKey };
            var baseDomain = Environment.GetEnvironmentVariable("OPENAI_BASE_DOMAIN");
            if (!string.IsNullOrEmpty(baseDomain))
            {
                options.BaseDomain = baseDomain;
            }
            service = new Ranul.Managers.OpenAIService(options);
        }

        public IChatCompletionService ChatCompletion => this;

        // A service that can't be reached gives an unsuccessful response, as a refused request does.
        public async Task<ChatCompletionCreateResponse> CreateCompletion(ChatCompletionCreateRequest chatCompletionCreate)
        {
            // Every role other than "system", an assistant's included, goes on as a user message,
            // whereas the library sends each message under its own role.
            var request = new Ranul.ObjectModels.RequestModels.ChatCompletionCreateRequest
            {
                Messages = chatCompletionCreate.Messages.Select(m => m.Role == "system"
                    ? Ranul.ObjectModels.RequestModels.ChatMessage.FromSystem(m.Content)
                    : Ranul.ObjectModels.RequestModels.ChatMessage.FromUser(m.Content)).ToList(),
                Model = chatCompletionCreate.Model,
                MaxTokens = chatCompletionCreate.MaxTokens
            };
            try
            {
                return await service.ChatCompletion.CreateCompletion(request);
            }
            catch (HttpRequestException e)
            {
                return new ChatCompletionCreateResponse { Error = new Error { MessageObject = e.Message } };
            }
        }
    }
}

namespace OpenAI.GPT3.ObjectModels
{
    public static class Models
    {
        public const string ChatGpt3_5Turbo = "gpt-3.5-turbo";
    }
}

namespace OpenAI.GPT3.ObjectModels.RequestModels
{
    public class ChatMessage
    {
        public ChatMessage(string role, string content)
        {
            Role = role;
            Content = content;
        }

        public string Role { get; set; }
        public string Content { get; set; }

        public static ChatMessage FromSystem(string content) => new ChatMessage("system", content);
        public static ChatMessage FromUser(string content) => new ChatMessage("user", content);
    }

    public class ChatCompletionCreateRequest
    {
        public List<ChatMessage> Messages { get; set; }
        public string Model { get; set; }
        public int? MaxTokens { get; set; }
    }
}
