// Stand-in for the rp5.ru server, on 127.0.0.1 only; the program reaches it through http_proxy.
// GET http://rp5.ru/xml/<id>/ru answers with <id>.xml of this folder (UTF-8), sent as windows-1251
// as rp5.ru does, and 404 for a station it has no file for.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace Rp5ru
{
	public static class Server
	{
		// rp5ru.exe PORT
		static void Main(string[] args)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
			listener.Start();
			Console.WriteLine("rp5.ru stand-in: http_proxy=http://" + listener.LocalEndpoint);
			Serve(listener);
		}

		public static void Serve(TcpListener listener)
		{
			string folder = Path.GetDirectoryName(typeof(Server).Assembly.Location);
			while (true)
			{
				using (TcpClient client = listener.AcceptTcpClient())
				using (NetworkStream stream = client.GetStream())
				{
					StreamReader reader = new StreamReader(stream, Encoding.ASCII);
					string[] request = reader.ReadLine().Split(' ');
					while (!string.IsNullOrEmpty(reader.ReadLine()))
					{
					}
					Match station = Regex.Match(request[1], @"^http://rp5\.ru/xml/(\d+)/ru$");
					string file = Path.Combine(folder, station.Groups[1].Value + ".xml");
					string status = "404 Not Found";
					byte[] body = new byte[0];
					if (station.Success && File.Exists(file))
					{
						status = "200 OK";
						body = Encoding.GetEncoding(1251).GetBytes(File.ReadAllText(file, Encoding.UTF8));
					}
					byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/xml; charset=windows-1251\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
					stream.Write(head, 0, head.Length);
					stream.Write(body, 0, body.Length);
				}
			}
		}
	}
}
