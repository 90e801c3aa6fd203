// Stand-in for the game's web services (matchmaker, API, validator): one HttpListener on a free loopback port, answering from arena.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace Stubs
{
    public static class Services
    {
        /// <summary>arena.json as loaded: games and their ports, users, bets.</summary>
        public static JsonNode data;
        /// <summary>Each finalize request: "validator prod|dev: query -> answer".</summary>
        public static readonly List<string> finalized = new List<string>();
        static string baseUrl;

        /// <summary>Starts the stand-in once and gives its base URL; paths: matchmaker/, api/, validator/, validatordev/.</summary>
        public static string Start()
        {
            if (baseUrl != null) return baseUrl;
            data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "arena.json")));
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(() => { while (true) Answer(listener.GetContext()); }) { IsBackground = true }.Start();
            return baseUrl = url;
        }

        static void Answer(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            var path = context.Request.Url.AbsolutePath;
            var (status, text) = path switch
            {
                "/matchmaker/getGamePort" => query["gameName"] == (string)data["gameName"] && data["games"][query["address"] ?? ""] is JsonNode port
                    ? (200, port.ToJsonString()) : (500, "unknown game"),
                "/api/get_user_by_id.php" => User(query["id"] ?? ""),
                "/api/get_bet_by_address.php" => data["bets"][query["address"] ?? ""] is JsonNode bet ? (200, bet.ToJsonString()) : (404, "unknown bet"),
                "/validator/finalize" => Finalize("prod", context.Request),
                "/validatordev/finalize" => Finalize("dev", context.Request),
                "/blank.png" => (200, null),
                _ => (404, "not found"),
            };
            var body = text == null ? File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "blank.png")) : Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }

        static (int, string) User(string id)
        {
            if (data["users"][id] is not JsonNode user) return (404, "unknown user");
            var answer = user.DeepClone();
            answer["x_profile_url"] = baseUrl + (string)user["x_profile_url"];
            return (200, answer.ToJsonString());
        }

        // The winner must be a side of the bet, named by its key and id; the wager is sent × 1e8.
        static (int, string) Finalize(string validator, HttpListenerRequest request)
        {
            var query = request.QueryString;
            var bet = data["bets"][query["gameAddress"] ?? ""];
            var side = bet == null ? null : query["winnerPublicKey"] == (string)bet["owner"] ? "owner" : query["winnerPublicKey"] == (string)bet["joiner"] ? "joiner" : null;
            var answer = bet == null ? (400, "no bet for gameAddress")
                : side == null ? (400, "winnerPublicKey is not in the bet")
                : query["winnerUsername"] != (string)bet[side + "_id"] ? (400, "winnerUsername is not the winner's id")
                : query["wager"] != ((float)bet["wager"] * 1e8).ToString() ? (400, "wager is not the bet's")
                : (200, "ok");
            var line = $"validator {validator}: {request.Url.Query} -> {answer.Item2}";
            lock (finalized) finalized.Add(line);
            Console.WriteLine(line);
            return answer;
        }
    }
}
