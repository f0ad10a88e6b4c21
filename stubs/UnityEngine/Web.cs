// Stand-in for Unity's web requests and JsonUtility, on HttpClient and System.Text.Json. HttpClient takes
// its proxy from http_proxy, which is how the player points the game's sites at the tab server stand-in.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;

namespace UnityEngine
{
	public class WWWForm
	{
		internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }

		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
	}

	public static class JsonUtility
	{
		public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true }); }
	}
}

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		public string text = "";
	}

	public class UnityWebRequest
	{
		public long responseCode;
		public DownloadHandler downloadHandler = new DownloadHandler();
		string url;
		WWWForm form;

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest { url = uri }; }

		public static UnityWebRequest Post(string uri, WWWForm form) { return new UnityWebRequest { url = uri, form = form }; }

		// Finishes the request at once; responseCode stays 0 when nothing answered.
		public AsyncOperation Send()
		{
			try
			{
				using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
				var response = (form == null ? client.GetAsync(url) : client.PostAsync(url, new FormUrlEncodedContent(form.fields))).Result;
				responseCode = (long)response.StatusCode;
				downloadHandler.text = response.Content.ReadAsStringAsync().Result;
			}
			catch (Exception e)
			{
				Debug.Log(url + ": " + e.GetBaseException().Message);
			}
			return new AsyncOperation();
		}
	}
}
