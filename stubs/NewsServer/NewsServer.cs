// Stands in for the news and newsletter server that the launch screen calls: a small HTTP server on loopback.
// POST /LatestNews/News.php (form "product", "sku") answers the product's news from a data file, a JSON object of
// arrays by product; POST /sendy/subscribe (form "email") records the address in a file and answers "1".
// GAME_NET_REDIRECT points the game's requests at it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

public class NewsServer
{
	readonly HttpListener listener = new HttpListener();
	readonly string newsFile;
	readonly string subscribersFile;

	public NewsServer(int port, string newsFile, string subscribersFile)
	{
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		this.newsFile = newsFile;
		this.subscribersFile = subscribersFile;
	}

	public static int Main(string[] args)
	{
		int port;
		if (args.Length != 3 || !int.TryParse(args[0], out port))
		{
			Console.Error.WriteLine("usage: NewsServer PORT NEWS_FILE SUBSCRIBERS_FILE");
			return 2;
		}
		NewsServer server = new NewsServer(port, args[1], args[2]);
		server.Start();
		Console.WriteLine("News server on http://127.0.0.1:" + port + "/");
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}

	/// <summary>Answers the requests on a background thread until Stop.</summary>
	public void Start()
	{
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	public void Stop()
	{
		listener.Close();
	}

	void Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			Answer(context);
		}
	}

	void Answer(HttpListenerContext context)
	{
		string path = context.Request.Url.AbsolutePath;
		Dictionary<string, string> form = ReadForm(context.Request);
		string reply;
		if (context.Request.HttpMethod == "POST" && path == "/LatestNews/News.php")
		{
			reply = News(form.GetValueOrDefault("product", ""));
			context.Response.ContentType = "application/json";
		}
		else if (context.Request.HttpMethod == "POST" && path == "/sendy/subscribe")
		{
			reply = Subscribe(form.GetValueOrDefault("email", ""));
		}
		else
		{
			context.Response.StatusCode = 404;
			reply = "Not found";
		}
		Console.WriteLine(context.Request.HttpMethod + " " + path + " " + context.Response.StatusCode);
		byte[] body = Encoding.UTF8.GetBytes(reply);
		context.Response.OutputStream.Write(body, 0, body.Length);
		context.Response.Close();
	}

	static Dictionary<string, string> ReadForm(HttpListenerRequest request)
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		string text = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
		foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
		{
			int eq = pair.IndexOf('=');
			string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
			form[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
		}
		return form;
	}

	/// <summary>The product's news items from the data file; none for a product it does not list.</summary>
	string News(string product)
	{
		using (JsonDocument news = JsonDocument.Parse(File.ReadAllText(newsFile)))
		{
			JsonElement items;
			return news.RootElement.TryGetProperty(product, out items) ? items.GetRawText() : "[]";
		}
	}

	/// <summary>Records the address, one a line, and answers "1"; an address without a name and a domain is refused.</summary>
	string Subscribe(string email)
	{
		int at = email.IndexOf('@');
		if (at < 1 || at == email.Length - 1)
		{
			return "Invalid email address.";
		}
		File.AppendAllText(subscribersFile, email + "\n");
		Console.WriteLine("Subscribed: " + email);
		return "1";
	}
}
