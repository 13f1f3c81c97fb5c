// Stand-in for the Unity engine: WWW (fetches http(s) through HttpClient and file:// from disk, in the background)
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
	public class WWW : CustomYieldInstruction, IDisposable {
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		readonly object gate = new object();
		byte[] data;
		string failure;
		bool done;

		public WWW(string url) {
			this.url = url;
			Task.Run(() => Fetch(url));
		}

		public string url { get; private set; }

		public bool isDone { get { lock (gate) return done; } }

		public override bool keepWaiting { get { return !isDone; } }

		public byte[] bytes { get { lock (gate) return data ?? new byte[0]; } }

		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		async Task Fetch(string address) {
			byte[] body = null;
			string err = null;
			try {
				Uri uri = new Uri(address);
				if (uri.IsFile) {
					body = File.ReadAllBytes(uri.LocalPath);
				} else if (uri.Scheme == "http" || uri.Scheme == "https") {
					using (HttpResponseMessage response = await client.GetAsync(uri)) {
						body = await response.Content.ReadAsByteArrayAsync();
						if (!response.IsSuccessStatusCode) err = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				} else {
					err = "Unsupported URL scheme: " + uri.Scheme;
				}
			} catch (Exception e) {
				err = e.Message;
			}
			lock (gate) {
				data = body;
				failure = err;
				done = true;
			}
		}

		public void Dispose() {
		}
	}
}
