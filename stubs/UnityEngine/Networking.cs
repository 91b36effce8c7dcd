// Stands in for the Unity engine: WWW, WWWForm and UnityWebRequest over .NET's HttpClient.
// GAME_NET_REDIRECT (e.g. http://127.0.0.1:8080) replaces the scheme, host and port of every URL; without it every
// request fails at once, as with no network. A reply is seen on the frame after the request ends: Engine.Step waits
// for the requests in flight before it runs the frame, so runs do not depend on how fast the server answers.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	internal sealed class WebCall
	{
		internal bool done;
		internal long code;
		internal string reason;
		internal string networkError;
		internal byte[] data = new byte[0];
		internal Task task;
		internal Action<WebCall> onDone;

		internal void Finish()
		{
			done = true;
			if (onDone != null)
			{
				onDone(this);
			}
		}
	}

	internal static class WebRequests
	{
		static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		static readonly List<WebCall> s_Pending = new List<WebCall>();

		internal static string Redirect
		{
			get
			{
				string r = Environment.GetEnvironmentVariable("GAME_NET_REDIRECT");
				return string.IsNullOrEmpty(r) ? null : r;
			}
		}

		internal static WebCall Send(string url, string method, byte[] body, Action<WebCall> onDone)
		{
			WebCall call = new WebCall();
			call.onDone = onDone;
			Uri target;
			if (Redirect == null || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out target))
			{
				call.networkError = "Cannot resolve destination host";
				call.Finish();
				return call;
			}
			Uri to = new Uri(Redirect);
			UriBuilder b = new UriBuilder(target);
			b.Scheme = to.Scheme;
			b.Host = to.Host;
			b.Port = to.Port;
			HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(method), b.Uri);
			if (body != null)
			{
				msg.Content = new ByteArrayContent(body);
				msg.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
			}
			call.task = Task.Run(async () =>
			{
				try
				{
					using (HttpResponseMessage resp = await s_Client.SendAsync(msg))
					{
						call.data = await resp.Content.ReadAsByteArrayAsync();
						call.code = (long)resp.StatusCode;
						call.reason = resp.ReasonPhrase;
					}
				}
				catch (Exception)
				{
					call.networkError = "Cannot connect to destination host";
				}
			});
			s_Pending.Add(call);
			return call;
		}

		/// <summary>Called at the start of each frame: the requests in flight end and their results become visible.</summary>
		internal static void CompleteAll()
		{
			WebCall[] calls = s_Pending.ToArray();
			s_Pending.Clear();
			foreach (WebCall call in calls)
			{
				if (!call.task.Wait(TimeSpan.FromSeconds(60)))
				{
					call.networkError = "Request timeout";
				}
				call.Finish();
			}
		}

		internal static void Clear()
		{
			s_Pending.Clear();
		}
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			m_Fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		/// <summary>The fields, URL-encoded.</summary>
		public byte[] data
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> f in m_Fields)
				{
					sb.Append(sb.Length > 0 ? "&" : "").Append(WebUtility.UrlEncode(f.Key)).Append('=').Append(WebUtility.UrlEncode(f.Value));
				}
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly WebCall m_Call;

		public WWW(string url)
		{
			m_Call = WebRequests.Send(url, "GET", null, null);
		}

		public WWW(string url, WWWForm form)
		{
			m_Call = WebRequests.Send(url, "POST", form.data, null);
		}

		public bool isDone
		{
			get { return m_Call.done; }
		}

		public override bool keepWaiting
		{
			get { return !m_Call.done; }
		}

		/// <summary>Null on success; "404 Not Found" and the like for an HTTP error.</summary>
		public string error
		{
			get
			{
				if (!m_Call.done)
				{
					return null;
				}
				return m_Call.networkError ?? (m_Call.code >= 400 ? m_Call.code + " " + m_Call.reason : null);
			}
		}

		public byte[] bytes
		{
			get { return m_Call.done ? m_Call.data : new byte[0]; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}

		/// <summary>Images are not decoded: a blank texture.</summary>
		public Texture2D texture
		{
			get { return new Texture2D(2, 2); }
		}

		/// <summary>
		/// Does nothing here: the request keeps running and still finishes, whereas Unity's Dispose
		/// aborts a transfer in progress.
		/// </summary>
		public void Dispose()
		{
		}
	}
}

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		internal byte[] m_Data;

		public string text
		{
			get { return m_Data == null ? null : Encoding.UTF8.GetString(m_Data); }
		}

		public void Dispose()
		{
		}
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler
	{
	}

	public class UnityWebRequest : IDisposable
	{
		WebCall m_Call;
		byte[] m_Body;

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public string url { get; set; }

		public string method { get; set; }

		public DownloadHandler downloadHandler { get; set; }

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			UnityWebRequest r = new UnityWebRequest(uri, "POST");
			r.m_Body = formData.data;
			r.downloadHandler = new DownloadHandlerBuffer();
			return r;
		}

		public AsyncOperation Send()
		{
			AsyncOperation op = new AsyncOperation();
			m_Call = WebRequests.Send(url, method, m_Body, call =>
			{
				if (downloadHandler != null)
				{
					downloadHandler.m_Data = call.data;
				}
				op.m_Done = true;
			});
			return op;
		}

		public bool isDone
		{
			get { return m_Call != null && m_Call.done; }
		}

		public bool isNetworkError
		{
			get { return isDone && m_Call.networkError != null; }
		}

		public string error
		{
			get
			{
				if (!isDone)
				{
					return null;
				}
				return m_Call.networkError ?? (m_Call.code >= 400 ? "HTTP/1.1 " + m_Call.code + " " + m_Call.reason : null);
			}
		}

		/// <summary>
		/// Empty here as well, so the call goes on to completion; Unity's Dispose aborts the
		/// request and releases its handlers.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
