// Stand-in for the Unity engine (UnityEngine): WWW and WWWForm, real HTTP through HttpClient (UNITY_WWW_HOSTS maps host names, or * for any, to local addresses).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
	public sealed class WWWForm {
		readonly List<KeyValuePair<string, string>> mFields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { mFields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public byte[] data {
			get {
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> f in mFields) {
					if (sb.Length > 0) sb.Append('&');
					sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
				}
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}
	}

	public sealed class WWW {
		static readonly HttpClient sClient = new HttpClient();
		// The address as mapped when the request was made.
		readonly Uri mUri;
		volatile bool mDone;
		byte[] mBytes = new byte[0];
		string mError;

		public WWW(string url, WWWForm form) : this(url, form.data, "application/x-www-form-urlencoded") { }
		WWW(string url, byte[] postData, string contentType) {
			// Unity's WWW requests the URL as given, but here the first UNITY_WWW_HOSTS entry
			// naming this host, or *, replaces it. An entry without '=' is skipped, and one
			// without a port keeps the URL's port.
			mUri = Map(url);
			Task.Run(() => Fetch(postData, contentType));
		}

		public bool isDone { get { return mDone; } }
		public string error { get { return mDone ? mError : null; } }
		public string text { get { return mDone ? Encoding.UTF8.GetString(mBytes) : ""; } }

		static Uri Map(string url) {
			UriBuilder b = new UriBuilder(url);
			string hosts = Environment.GetEnvironmentVariable("UNITY_WWW_HOSTS") ?? "";
			foreach (string pair in hosts.Split(',', StringSplitOptions.RemoveEmptyEntries)) {
				string[] kv = pair.Split('=', 2);
				if (kv.Length != 2 || (kv[0].Trim() != "*" && !string.Equals(kv[0].Trim(), b.Host, StringComparison.OrdinalIgnoreCase))) continue;
				string[] hp = kv[1].Trim().Split(':');
				b.Host = hp[0];
				if (hp.Length > 1) b.Port = int.Parse(hp[1]);
				break;
			}
			return b.Uri;
		}

		async Task Fetch(byte[] postData, string contentType) {
			try {
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, mUri);
				if (postData != null) {
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
				}
				using (HttpResponseMessage response = await sClient.SendAsync(request)) {
					mBytes = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode) mError = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			} catch (Exception e) {
				mError = e.Message;
			}
			mDone = true;
		}
	}
}
