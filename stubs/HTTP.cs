// Stand-in for the Basic4ppc HTTP library: hands on to System.Net.HttpWebRequest,
// which follows the setting http_proxy.
using System.IO;
using System.Net;
using System.Text;

namespace HTTP
{
	public class WebRequest
	{
		private HttpWebRequest request;

		public WebRequest(string url)
		{
			request = (HttpWebRequest)System.Net.WebRequest.Create(url);
		}

		// Milliseconds.
		public int TimeOut
		{
			set { request.Timeout = value; }
		}

		public string UserAgent
		{
			set { request.UserAgent = value; }
		}

		public object GetResponse()
		{
			return request.GetResponse();
		}
	}

	public class WebResponse
	{
		private Encoding encoding;
		private System.Net.WebResponse response;

		public WebResponse(int codePage)
		{
			encoding = Encoding.GetEncoding(codePage);
		}

		// What WebRequest.GetResponse returned.
		public object Value
		{
			set { response = (System.Net.WebResponse)value; }
		}

		// The body, decoded with the code page.
		public string GetString()
		{
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
				return reader.ReadToEnd();
		}

		public void Close()
		{
			response.Close();
		}
	}
}
