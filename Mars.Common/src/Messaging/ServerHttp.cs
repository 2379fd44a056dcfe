using System;
using System.Net;
using System.Text;
using System.Threading;
using Mars.Common.Logging;
using Mars.Common.Properties;

namespace Mars.Common.Messaging
{
	/// <summary>
	/// Answers a status request on 127.0.0.1 at the HttpPort setting, so that another instance
	/// can see that this one runs.
	/// </summary>
	public class ServerHttp
	{
		private HttpListener listener;

		internal static string Prefix
		{
			get { return string.Format("http://127.0.0.1:{0}/", Settings.Default.HttpPort); }
		}

		public void Start()
		{
			listener = new HttpListener();
			listener.Prefixes.Add(Prefix);
			listener.Start();
			new Thread(Serve) { IsBackground = true, Name = "Status server" }.Start(listener);
			Log.InfoFormat("Status server listens at {0}", Prefix);
		}

		private static void Serve(object state)
		{
			var server = (HttpListener)state;
			try
			{
				while (server.IsListening)
				{
					var context = server.GetContext();
					var answer = Encoding.UTF8.GetBytes(AppInfo.ProductName + " is running");
					context.Response.ContentType = "text/plain";
					context.Response.OutputStream.Write(answer, 0, answer.Length);
					context.Response.Close();
				}
			}
			catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
			{
			}
		}

		public void Stop()
		{
			listener?.Close();
		}
	}

	public class ClientHttp
	{
		/// <summary>
		/// True when the status server answers, false when nothing listens at its port, Nothing
		/// when the question could not be settled.
		/// </summary>
		public Maybe<bool> IsServerRunning()
		{
			var request = WebRequest.Create(ServerHttp.Prefix + "status");
			request.Timeout = 2000;
			try
			{
				using (var response = (HttpWebResponse)request.GetResponse())
					return response.StatusCode == HttpStatusCode.OK;
			}
			catch (WebException ex) when (ex.Status == WebExceptionStatus.ConnectFailure)
			{
				return false;
			}
			catch (WebException ex)
			{
				Log.Warn("Status request failed: " + ex.Message);
				return Maybe<bool>.Nothing;
			}
		}
	}

	/// <summary>
	/// Holds a named mutex while the process lives; the first process to take it is the first
	/// instance.
	/// </summary>
	public class SingleInstance
	{
		private readonly Mutex mutex;

		public SingleInstance()
		{
			bool createdNew;
			mutex = new Mutex(true, "Mars." + AppInfo.ProductName + ".SingleInstance", out createdNew);
			IsFirstInstance = createdNew;
		}

		public bool IsFirstInstance { get; private set; }
	}
}
