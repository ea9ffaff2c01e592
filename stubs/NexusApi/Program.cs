// Stand-in for the Nexus Mods GraphQL API (/v2/graphql): a local HTTP server on 127.0.0.1 that
// answers the mod's legacyModsByDomain query from a data file, a JSON list of objects with
// gameDomain, modId and version. Usage: NexusApi PORT DATA_FILE
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

public static class NexusApi
{
    public static void Main(string[] args)
    {
        Start(int.Parse(args[0]), args[1]);
        Console.WriteLine($"Nexus Mods API stand-in on http://127.0.0.1:{args[0]}/v2/graphql");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>
    /// Answers on 127.0.0.1:port, on a thread of its own, until the process ends.
    /// </summary>
    public static void Start(int port, string dataFile)
    {
        JArray mods = JArray.Parse(File.ReadAllText(dataFile));
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                Answer(listener.GetContext(), mods);
            }
        }) { IsBackground = true }.Start();
    }

    /// <summary>
    /// Returns the mods of the data file that the request's variables.ids name, leaving unknown
    /// ones out; any request but a POST to /v2/graphql gets 404.
    /// </summary>
    private static void Answer(HttpListenerContext context, JArray mods)
    {
        if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != "/v2/graphql")
        {
            context.Response.StatusCode = 404;
            context.Response.Close();
            return;
        }
        JObject request = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
        var nodes = new JArray();
        foreach (JToken id in request["variables"]["ids"])
        {
            JToken mod = mods.FirstOrDefault(m => (string)m["gameDomain"] == (string)id["gameDomain"] && (int)m["modId"] == (int)id["modId"]);
            if (mod != null)
            {
                nodes.Add(new JObject { ["modId"] = mod["modId"], ["version"] = mod["version"] });
            }
        }
        var answer = new JObject { ["data"] = new JObject { ["legacyModsByDomain"] = new JObject { ["nodes"] = nodes } } };
        context.Response.ContentType = "application/json";
        context.Response.Close(Encoding.UTF8.GetBytes(answer.ToString()), false);
    }
}
