// Stand-in for the CSS daemon, which can't be had. Started as `mono CSSDaemon.exe [port]`, it
// listens on 127.0.0.1 (port 10000 by default), delivers each message to every connection that
// has its subject open, dropping it when none has, and routes each reply back to its sender.
// Frames are a kind and its fields, every one a length-prefixed string (BinaryWriter).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CSSDaemon
{
	class CSSDaemon
	{
		class Client
		{
			public BinaryWriter writer;
			public string address;
			public List<string> subjects = new List<string>();
		}

		// The open connections by the id the daemon gives each.
		static Dictionary<string, Client> clients = new Dictionary<string, Client>();

		static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 10000;
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("CSSDaemon listening on 127.0.0.1:" + port);

			for (int id = 1; ; id++)
			{
				TcpClient tcp = listener.AcceptTcpClient();
				string connection = id.ToString();
				new Thread(delegate() { serve(connection, tcp); }).Start();
			}
		}

		static void serve(string connection, TcpClient tcp)
		{
			Client client = new Client();
			client.writer = new BinaryWriter(tcp.GetStream());
			client.address = ((IPEndPoint)tcp.Client.RemoteEndPoint).Address.ToString();
			lock (clients) clients[connection] = client;
			BinaryReader reader = new BinaryReader(tcp.GetStream());

			try
			{
				while (true)
				{
					string kind = reader.ReadString();
					if (kind == "OPEN")
					{
						string subject = reader.ReadString();
						lock (clients) client.subjects.Add(subject);
						write(client, "OPENED");
					}
					else if (kind == "SEND")
					{
						string subject = reader.ReadString(), body = reader.ReadString(), sync = reader.ReadString();
						string messageId = reader.ReadString(), originName = reader.ReadString();
						List<Client> targets = new List<Client>();
						lock (clients)
						{
							foreach (Client target in clients.Values)
								if (target.subjects.Contains(subject))
									targets.Add(target);
						}
						foreach (Client target in targets)
							write(target, "MSG", subject, body, sync, messageId, originName, client.address, connection);
					}
					else if (kind == "REPLY")
					{
						string to = reader.ReadString(), messageId = reader.ReadString(), body = reader.ReadString();
						Client sender;
						lock (clients) clients.TryGetValue(to, out sender);
						if (sender != null)
							write(sender, "REPLY", messageId, body);
					}
				}
			}
			catch (Exception)
			{
				// The connection closed.
			}
			finally
			{
				lock (clients) clients.Remove(connection);
				tcp.Close();
			}
		}

		static void write(Client client, params string[] fields)
		{
			try
			{
				lock (client.writer)
				{
					foreach (string field in fields)
						client.writer.Write(field);
					client.writer.Flush();
				}
			}
			catch (Exception)
			{
				// That connection is gone; its own thread removes it.
			}
		}
	}
}
