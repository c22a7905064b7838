/*
 * Sends one prompt to the OpenAI chat completion endpoint and returns the reply text. GetService
 * builds a new client on every call. GetCompletion awaits that client, logs either outcome, and
 * returns a fixed string when the request is not successful.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using OpenAI.GPT3.Managers;
using OpenAI.GPT3;
using OpenAI.GPT3.ObjectModels;
using OpenAI.GPT3.ObjectModels.RequestModels;
using ChatMessage = OpenAI.GPT3.ObjectModels.RequestModels.ChatMessage;

public class ChatGPTInterface
{
    public static OpenAIService GetService()
    {
        // Only the API key is set on the options.
        OpenAiOptions Options = new OpenAiOptions()
        {
            ApiKey = "***REMOVED***"
        };
        return new OpenAIService(Options);
    }

    public static async Task<string> GetCompletion(string s)
    {
        Debug.Log("Beginning Completion");
        // Each request holds a fixed system message plus the caller's text, so no earlier turns
        // carry over between calls. Replies are capped at 1000 tokens.
        var completionResult = await GetService().ChatCompletion.CreateCompletion(new ChatCompletionCreateRequest
        {
            Messages = new List<ChatMessage>
            {
                ChatMessage.FromSystem("You are a helpful assistant."),
                ChatMessage.FromUser(s)
            },
            Model = Models.ChatGpt3_5Turbo,
            MaxTokens = 1000
        });

        if (completionResult.Successful)
        {
            Debug.Log($"Received response: {completionResult.Choices.First().Message.Content}");
            // Only the first choice is returned.
            return completionResult.Choices.First().Message.Content;
        }
        else
        {
            Debug.Log("Not completed: " + completionResult);
            // On failure the caller gets this literal text, not null or an exception.
            return "Not completed";
        }
    }

}
