// Stand-in for the ChatGPT service: serves POST /v1/chat/completions in the OpenAI chat-completion
// format. No language model can be had here, so the reply is computed from the request: every line
// of the last user message after its first, joined with " | ", or that message itself when it has
// one line.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

public static class ChatCompletionServer
{
    public static void Main()
    {
        Start("http://127.0.0.1:5055/");
        Console.WriteLine("Serving POST /v1/chat/completions on http://127.0.0.1:5055/");
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(string prefix)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                Answer(context);
            }
        });
        return listener;
    }

    static void Answer(HttpListenerContext context)
    {
        string body;
        using (var reader = new StreamReader(context.Request.InputStream))
        {
            body = reader.ReadToEnd();
        }
        if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath.TrimEnd('/') != "/v1/chat/completions")
        {
            Send(context, 404, new JsonObject { ["error"] = new JsonObject { ["message"] = "Not found", ["type"] = "invalid_request_error" } });
            return;
        }
        // The Authorization header is never read and no usage counts are returned, unlike the
        // OpenAI service, which rejects a request without a valid key and reports token usage.
        var request = JsonNode.Parse(body);
        var userMessage = request?["messages"]?.AsArray().LastOrDefault(m => (string)m?["role"] == "user");
        Send(context, 200, new JsonObject
        {
            ["id"] = "chatcmpl-" + Guid.NewGuid().ToString("N"),
            ["object"] = "chat.completion",
            ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ["model"] = (string)request?["model"],
            ["choices"] = new JsonArray(new JsonObject
            {
                ["index"] = 0,
                ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = Reply((string)userMessage?["content"] ?? "") },
                ["finish_reason"] = "stop"
            })
        });
    }

    static string Reply(string message)
    {
        var lines = message.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        return lines.Length > 1 ? string.Join(" | ", lines.Skip(1)) : message;
    }

    static void Send(HttpListenerContext context, int status, JsonObject json)
    {
        var bytes = Encoding.UTF8.GetBytes(json.ToJsonString());
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }
}
