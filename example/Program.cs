// The host's part, as a console program: builds a scene (hyperchat, loadtest, brainswarm, boids or
// webview) and runs it at about 60 frames a second. Standard input is the keyboard; the text screen
// is printed after each line, and whenever the chat shown changes.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Vuplex.WebView;

public static class Program
{
    public static void Main(string[] args)
    {
        Scenes.Build(args.Length > 0 ? args[0] : "hyperchat");
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        long frames = 0, printAt = -1;
        double lastCheck = 0;
        string shownChat = "";
        while (printAt >= frames || !lines.IsCompleted)
        {
            if (printAt < frames && lines.TryTake(out var line))
            {
                try
                {
                    Type(line);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
                printAt = frames + 2;
            }
            Engine.Frame();
            frames++;
            if (clock.Elapsed.TotalSeconds - lastCheck >= 1)
            {
                lastCheck = clock.Elapsed.TotalSeconds;
                if (Chat() != shownChat)
                {
                    printAt = frames;
                }
            }
            if (frames == printAt)
            {
                shownChat = Chat();
                Console.WriteLine("----");
                Console.Write(Engine.Screen());
            }
            var wait = frames * 1000 / 60 - clock.ElapsedMilliseconds;
            if (wait > 0)
            {
                Thread.Sleep((int)wait);
            }
        }
    }

    static string Chat() => string.Join("\n", UnityEngine.Object.FindObjectsOfType<ChatViewController>().Select(c => c.text.text));

    // A line like <RightShift+M+O+D> holds those keys for a frame. Any other line is typed into the
    // focused field (the username field while the title shows, else the chat field) and Enter is
    // pressed; on the title that clicks the submit button when it is interactable. Where the scene
    // has neither, the line is a URL loaded into every web view.
    public static void Type(string line)
    {
        var chord = Regex.Match(line, @"^<(\w+(\+\w+)*)>$");
        var title = UnityEngine.Object.FindObjectsOfType<TitleController>().FirstOrDefault();
        var chat = UnityEngine.Object.FindObjectsOfType<HyperChatController>().FirstOrDefault();
        if (chord.Success)
        {
            Input.Press(chord.Groups[1].Value.Split('+').Select(Enum.Parse<KeyCode>).ToArray());
        }
        else if (title != null)
        {
            title.usernameInput.text = line;
            if (title.submitButton.interactable)
            {
                title.submitButton.onClick.Invoke();
            }
        }
        else if (chat != null)
        {
            chat.inputField.text = line;
            Input.Press(KeyCode.Return);
        }
        else
        {
            foreach (var view in UnityEngine.Object.FindObjectsOfType<WebViewPrefab>())
            {
                view.WebView.LoadUrl(line);
            }
        }
    }
}
