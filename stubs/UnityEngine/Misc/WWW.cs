// Stand-in for the Unity engine: WWW (fetches http(s) through HttpClient and file:// from disk, in the background)
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
	public class WWW : CustomYieldInstruction {
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		readonly object gate = new object();
		byte[] data;
		bool done;

		public WWW(string url) {
			Task.Run(() => Fetch(url));
		}

		public bool isDone { get { lock (gate) return done; } }

		public override bool keepWaiting { get { return !isDone; } }

		// Empty when the fetch failed.
		public string text { get { lock (gate) return Encoding.UTF8.GetString(data ?? new byte[0]); } }

		async Task Fetch(string address) {
			byte[] body = null;
			try {
				Uri uri = new Uri(address);
				if (uri.IsFile) {
					body = File.ReadAllBytes(uri.LocalPath);
				} else {
					using (HttpResponseMessage response = await client.GetAsync(uri)) {
						body = await response.Content.ReadAsByteArrayAsync();
					}
				}
			} catch (Exception) {
				body = null;
			}
			lock (gate) {
				data = body;
				done = true;
			}
		}
	}
}
