// Stand-in for the Unity engine's UnityWebRequest and its handlers: the request is made with
// System.Net.Http.HttpClient on a background task, and the returned AsyncOperation is done when it
// ends. A failure to reach the server sets isError and error, as the engine does.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		public const string kHttpVerbGET = "GET";
		public const string kHttpVerbPUT = "PUT";

		static readonly HttpClient s_client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

		readonly object m_lock = new object();
		readonly List<KeyValuePair<string, string>> m_headers = new List<KeyValuePair<string, string>>();
		CancellationTokenSource m_cancel;
		UnityWebRequestAsyncOperation m_operation;
		bool m_network_error;
		string m_error;
		long m_response_code;
		bool m_done;
		volatile bool m_disposed;

		public string url { get; set; }
		public string method { get; set; }
		/// <summary>In seconds; 0 waits for ever.</summary>
		public int timeout { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }

		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
		{
			this.url = url;
			this.method = method;
			this.downloadHandler = downloadHandler;
			this.uploadHandler = uploadHandler;
		}

		public static UnityWebRequest Put(string uri, string bodyData)
		{
			return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(bodyData ?? "")));
		}

		/// <summary>True when the request could not be made or got no answer (not for HTTP error codes).</summary>
		public bool isError { get { lock (m_lock) return m_network_error; } }
		public string error { get { lock (m_lock) return m_error; } }
		public bool isDone { get { lock (m_lock) return m_done; } }

		public void SetRequestHeader(string name, string value)
		{
			if (m_operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot modify headers");
			if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a request header with a null or empty name");
			m_headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
			m_headers.Add(new KeyValuePair<string, string>(name, value));
		}

		public AsyncOperation Send() { return SendWebRequest(); }

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (m_operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin a new request");
			m_operation = new UnityWebRequestAsyncOperation { webRequest = this };
			m_cancel = new CancellationTokenSource();
			if (timeout > 0) m_cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
			HttpRequestMessage message;
			try { message = BuildMessage(); }
			catch (Exception e) { Finish(true, 0, e is UriFormatException || e is InvalidOperationException || e is ArgumentException ? "Malformed URL" : e.Message); return m_operation; }
			Task.Run(() => Run(message, m_cancel.Token));
			return m_operation;
		}

		HttpRequestMessage BuildMessage()
		{
			var message = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), new Uri(url, UriKind.Absolute));
			if (uploadHandler != null)
			{
				message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
				message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType ?? "application/octet-stream");
			}
			foreach (var h in m_headers)
			{
				if (message.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
				{
					message.Content.Headers.Remove(h.Key);
					message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
				else message.Headers.TryAddWithoutValidation(h.Key, h.Value);
			}
			return message;
		}

		async Task Run(HttpRequestMessage message, CancellationToken token)
		{
			try
			{
				using (message)
				using (HttpResponseMessage response = await s_client.SendAsync(message, token).ConfigureAwait(false))
				{
					byte[] body = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
					downloadHandler?.Receive(body);
					int code = (int)response.StatusCode;
					Finish(false, code, code >= 400 ? "HTTP/1.1 " + code + " " + response.ReasonPhrase : null);
				}
			}
			catch (OperationCanceledException)
			{
				Finish(true, 0, m_disposed ? "Request aborted" : "Request timeout");
			}
			catch (HttpRequestException e)
			{
				var socket = e.InnerException as SocketException;
				bool unresolved = socket != null && (socket.SocketErrorCode == SocketError.HostNotFound || socket.SocketErrorCode == SocketError.TryAgain || socket.SocketErrorCode == SocketError.NoData);
				Finish(true, 0, unresolved ? "Cannot resolve destination host" : "Cannot connect to destination host");
			}
			catch (Exception e)
			{
				Finish(true, 0, e.Message);
			}
		}

		void Finish(bool network_error, long code, string error)
		{
			lock (m_lock)
			{
				m_network_error = network_error;
				m_response_code = code;
				m_error = error;
				m_done = true;
			}
			m_operation.Complete();
		}

		public void Dispose()
		{
			if (m_disposed) return;
			m_disposed = true;
			if (!isDone) m_cancel?.Cancel();
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class DownloadHandler : IDisposable
	{
		volatile byte[] m_data;

		internal void Receive(byte[] data) { m_data = data; }

		public string text { get { byte[] d = m_data; return d != null ? Encoding.UTF8.GetString(d) : ""; } }
		/// <summary>
		/// Does nothing in this stub; in Unity, disposing a download handler releases the memory it
		/// holds.
		/// </summary>
		public void Dispose() { }
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler { }

	public class UploadHandler : IDisposable
	{
		internal byte[] m_data;

		public byte[] data { get { return m_data; } }
		public string contentType { get; set; }
		public void Dispose() { }
	}

	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { m_data = data; }
	}
}
