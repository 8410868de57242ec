// Stand-in for the CyteDex.PeakPerformance.CSS message-bus library, which can't be had. It holds
// only the members CSSConsoleTester calls and talks over TCP to the daemon stand-in in
// stubs/CSSDaemon, each frame a kind and its fields, every one a length-prefixed string.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CyteDex.PeakPerformance.CSS
{
	public interface ICSSEvent
	{
		void onMessage(CSSMessage cssMessage);
	}

	public class CSSException : Exception
	{
		public CSSException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	/// <summary>
	/// The daemon's address and port, one per process, read from name=value lines.
	/// </summary>
	public class CSSConfiguration
	{
		static CSSConfiguration instance = new CSSConfiguration();
		internal string daemonAddress = "localhost";
		internal int daemonPort = 10000;

		public static CSSConfiguration getInstance()
		{
			return instance;
		}

		public void parse(string config)
		{
			foreach (string line in config.Split('\n'))
			{
				string[] pair = line.Split(new char[] { '=' }, 2);
				if (pair.Length < 2)
					continue;
				if (pair[0].Trim() == "daemonAddress")
					daemonAddress = pair[1].Trim();
				else if (pair[0].Trim() == "daemonPort")
					daemonPort = int.Parse(pair[1].Trim());
			}
		}
	}

	public class CSSMessage
	{
		string body;
		internal bool sync;
		internal string originName, originIPAddress, destName;
		// The daemon's id for the sender's connection and the sender's id for the message, which
		// a reply carries back.
		internal string senderConnection, messageId;

		internal CSSMessage(string p_body)
		{
			body = p_body;
		}

		public string GetStringBody() { return body; }
		public void SetBody(string p_body) { body = p_body; }
		public bool Sync() { return sync; }
		public string OriginName() { return originName; }
		public string OriginIPAddress() { return originIPAddress; }
		public string DestName() { return destName; }
	}

	/// <summary>
	/// The connection to the daemon that CSSSender and CSSReceiver share.
	/// </summary>
	public abstract class CSSConnection
	{
		string address;
		int port;
		TcpClient client;
		internal BinaryReader reader;
		BinaryWriter writer;

		public void init()
		{
			address = CSSConfiguration.getInstance().daemonAddress;
			port = CSSConfiguration.getInstance().daemonPort;
		}

		internal void connect()
		{
			try
			{
				client = new TcpClient(address, port);
			}
			catch (Exception e)
			{
				throw new CSSException("Cannot connect to the daemon at " + address + ":" + port + ": " + e.Message, e);
			}
			reader = new BinaryReader(client.GetStream());
			writer = new BinaryWriter(client.GetStream());
		}

		internal void write(params string[] fields)
		{
			lock (writer)
			{
				foreach (string field in fields)
					writer.Write(field ?? "");
				writer.Flush();
			}
		}

		/// <summary>
		/// Runs the frame loop on a background thread until the connection closes.
		/// </summary>
		internal void listen(ThreadStart loop)
		{
			Thread thread = new Thread(delegate()
			{
				try
				{
					loop();
				}
				catch (Exception)
				{
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}

		public void close()
		{
			if (client != null)
				client.Close();
			client = null;
		}
	}

	public class CSSSender : CSSConnection
	{
		int lastId = 0;
		// The replies awaited, by message id; null until the reply comes.
		Dictionary<string, string> replies = new Dictionary<string, string>();

		public void open()
		{
			connect();
			listen(delegate()
			{
				while (true)
				{
					reader.ReadString(); // REPLY
					string id = reader.ReadString();
					string body = reader.ReadString();
					lock (replies)
					{
						if (replies.ContainsKey(id))
						{
							replies[id] = body;
							Monitor.PulseAll(replies);
						}
					}
				}
			});
		}

		public void send(string subject, string body)
		{
			write("SEND", subject, body, "0", "", Dns.GetHostName());
		}

		/// <summary>
		/// Sends a synchronous message and waits up to timeOut ms for its reply. A message whose
		/// body is TIMEOUT stands for a reply that did not come in time.
		/// </summary>
		public CSSMessage sendWait(string subject, string body, int timeOut)
		{
			string id = Interlocked.Increment(ref lastId).ToString();
			DateTime deadline = DateTime.Now.AddMilliseconds(timeOut);

			lock (replies)
			{
				replies[id] = null;
				write("SEND", subject, body, "1", id, Dns.GetHostName());
				while (replies[id] == null && DateTime.Now < deadline)
					Monitor.Wait(replies, Math.Max(0, (int)(deadline - DateTime.Now).TotalMilliseconds));

				string reply = replies[id] ?? "TIMEOUT";
				replies.Remove(id);
				return new CSSMessage(reply);
			}
		}
	}

	public class CSSReceiver : CSSConnection
	{
		/// <summary>
		/// Opens the subject at the daemon and hands each message on it to the handler on a
		/// background thread.
		/// </summary>
		public void open(string subject, ICSSEvent handler)
		{
			connect();
			write("OPEN", subject);
			reader.ReadString(); // OPENED: the subject is open at the daemon
			listen(delegate()
			{
				while (true)
				{
					reader.ReadString(); // MSG
					CSSMessage message = new CSSMessage(null);
					message.destName = reader.ReadString();
					message.SetBody(reader.ReadString());
					message.sync = reader.ReadString() == "1";
					message.messageId = reader.ReadString();
					message.originName = reader.ReadString();
					message.originIPAddress = reader.ReadString();
					message.senderConnection = reader.ReadString();
					handler.onMessage(message);
				}
			});
		}

		public void reply(CSSMessage cssMessage)
		{
			write("REPLY", cssMessage.senderConnection, cssMessage.messageId, cssMessage.GetStringBody());
		}
	}
}
