/*
 * Lets a later start of the program find the running one and pass it work. The running instance
 * calls Start, and a background thread answers each connection with one reply line. Other
 * instances go through the static Send, which opens a new connection per message. Handle, running
 * on the listener's thread, passes received command lines and log texts to the events.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mars.Common;
using Mars.Common.Logging;
using Mars.Common.Tools;
using Mars.inPhoto.Core.CommandLine;
using Mars.inPhoto.Core.Properties;

namespace Mars.inPhoto.Core.Messaging
{
	/// <summary>
	/// How instances of the program talk to each other.
	/// </summary>
	public interface IInphotoMessenger
	{
		event EventHandler<EventArgs<CommandLineParameters>> CommandLineReceived;
		event EventHandler<EventArgs<string>> LogMessageReceived;
		void Start();
		void Stop();

		/// <summary>
		/// True when another instance answers, false when none does, Nothing when it can't be told.
		/// </summary>
		Maybe<bool> IsSecondaryInstance();
		bool RequestIsCli();
		void SendCommandLine(CommandLineParameters parameters);
		void SendLogMessage(string text);
	}

	/// <summary>
	/// One line a message over TCP on 127.0.0.1 at the MessengerPort setting: the running instance
	/// listens, the others connect, send a line and read the answer.
	/// </summary>
	public class InphotoMessenger : IInphotoMessenger
	{
		/// <summary>
		/// The answer this instance gives to ISCLI.
		/// </summary>
		private readonly bool isCli;
		private TcpListener listener;

		public InphotoMessenger(bool isCli)
		{
			this.isCli = isCli;
		}

		public event EventHandler<EventArgs<CommandLineParameters>> CommandLineReceived;
		public event EventHandler<EventArgs<string>> LogMessageReceived;

		/// <summary>
		/// Fails when the port is taken.
		/// </summary>
		public void Start()
		{
			listener = new TcpListener(IPAddress.Loopback, Settings.Default.MessengerPort);
			listener.Start();
			new Thread(Listen) { IsBackground = true, Name = "Messenger" }.Start(listener);
		}

		public void Stop()
		{
			// Stopping the listener makes the blocked AcceptTcpClient in Listen throw, which ends
			// that thread; the field is cleared so Stop can be called again.
			listener?.Stop();
			listener = null;
		}

		private void Listen(object state)
		{
			var server = (TcpListener)state;
			try
			{
				// Connections are handled one at a time, each with a single request line and a
				// single answer line.
				while (true)
				{
					using (var client = server.AcceptTcpClient())
					using (var stream = client.GetStream())
					{
						var reader = new StreamReader(stream);
						var writer = new StreamWriter(stream) { AutoFlush = true };
						// A client that closes without sending a line is handled as an empty
						// message, which answers UNKNOWN.
						writer.WriteLine(Handle(reader.ReadLine() ?? ""));
					}
				}
			}
			catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
			{
			}
		}

		private string Handle(string message)
		{
			var parts = message.Split('\t');
			switch (parts[0])
			{
				case "PING":
					return "PONG";
				case "ISCLI":
					// bool.ToString gives "True" or "False", the same text RequestIsCli compares
					// with bool.TrueString.
					return isCli.ToString();
				case "CMDLINE":
					// The fields after the tag are the arguments ToArguments produced:
					// "CMDLINE\t-profile\tStudio" parses to Profile = Studio.
					var parameters = CommandLineParameters.Parse(new ArraySegment<string>(parts, 1, parts.Length - 1));
					CommandLineReceived.RaiseSafe(this, new EventArgs<CommandLineParameters> { Data = parameters });
					return "OK";
				case "LOG":
					// Skips the four characters of "LOG\t" and turns the \n escapes that
					// SendLogMessage made back into line breaks.
					LogMessageReceived.RaiseSafe(this, new EventArgs<string> { Data = message.Substring(4).Replace("\\n", Environment.NewLine) });
					return "OK";
			}
			return "UNKNOWN";
		}

		private static string Send(string message)
		{
			using (var client = new TcpClient())
			{
				client.Connect(IPAddress.Loopback, Settings.Default.MessengerPort);
				using (var stream = client.GetStream())
				{
					var writer = new StreamWriter(stream) { AutoFlush = true };
					writer.WriteLine(message);
					// The answer line, or null when the listener closes without one.
					return new StreamReader(stream).ReadLine();
				}
			}
		}

		public Maybe<bool> IsSecondaryInstance()
		{
			try
			{
				return Send("PING") == "PONG";
			}
			catch (SocketException ex) when (ex.SocketErrorCode == SocketError.ConnectionRefused)
			{
				// Nothing listens on the port, so no other instance is running.
				return false;
			}
			catch (Exception ex) when (ex is SocketException || ex is IOException)
			{
				Log.Warn("Cannot ask for another instance: " + ex.Message);
				// Any other failure leaves the question open.
				return Maybe<bool>.Nothing;
			}
		}

		public bool RequestIsCli()
		{
			return Send("ISCLI") == bool.TrueString;
		}

		public void SendCommandLine(CommandLineParameters parameters)
		{
			Send("CMDLINE\t" + string.Join("\t", parameters.ToArguments()));
		}

		public void SendLogMessage(string text)
		{
			// Line breaks are escaped so the text stays on the single line the listener reads.
			Send("LOG\t" + text.Replace("\r", "").Replace("\n", "\\n"));
		}
	}
}
