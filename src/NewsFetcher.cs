/*
 * Lazily creates one GameObject that posts product and sku form fields to a URL and waits up to a
 * timeout. It then parses the reply as a JSON array of objects and passes a NewsItem list, or a
 * failure reason, to the listener.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using MiniJSON;

public class NewsFetcher : MonoBehaviour
{
	//static singleton
	private static NewsFetcher g_Instance;
    /// <summary>
    /// Creates a new fetcher when none exists or the previous one was destroyed. OnDestroy clears
    /// the reference only when it points to this fetcher.
    /// </summary>
    public static NewsFetcher Instance()
    {
		if (!g_Instance)
		{
			g_Instance = new GameObject("News Fetcher").AddComponent<NewsFetcher>();
		}

		return g_Instance;
    }

	void OnDestroy()
	{
		if (g_Instance == this)
		{
			g_Instance = null;
		}
	}

	public static void Get(string remoteURL, string productCode, string sku, float timeout, LatestNewsListener listener)
	{
		NewsFetcher fetcher = Instance();

		fetcher.StartCoroutine(fetcher.GetLatestNews_Internal(remoteURL, productCode, sku, timeout, listener));
	}

	private IEnumerator GetLatestNews_Internal(string remoteURL, string productCode, string sku, float timeout, LatestNewsListener listener)
	{

		WWWForm form = new WWWForm();
		form.AddField("product", productCode);
		form.AddField("sku", sku);
		WWW www = new WWW(remoteURL, form);


		// Elapsed time adds up Time.deltaTime, so the timeout runs in scaled game time and does
		// not advance while timeScale is 0.
		float elapsedTime = 0.0f;

		// Wait until the download is done
		while (!www.isDone)
		{ 
			elapsedTime += Time.deltaTime;

			if (elapsedTime >= timeout)
				break;
			
			yield return null;
		}

		// A timeout leaves the request unfinished, and the error passed on may then be null.
		if (!www.isDone || !string.IsNullOrEmpty(www.error))
		{
			Debug.Log("Get latests news Failed for some reason.");
			if (listener != null)
				listener.OnNewsFailed(www.error);
			www.Dispose();
			yield break;
		}


		string newsContents = www.text;
		www.Dispose();


		if (newsContents != null)
		{
			IList advertArray = Json.Deserialize(newsContents) as IList;
			if (advertArray == null)
			{
				if (listener != null)
					listener.OnNewsFailed("news is not a JSON array");
				yield break;
			}

			List<NewsItem> parsedNews = new List<NewsItem>(advertArray.Count);
			int foundNewsCount = 0;
			// Each element must be an object; its id, headline, text, linkurl and imageurl fields
			// are cast to strings.
			foreach (IDictionary advert in advertArray)
			{
				parsedNews.Add(new NewsItem((string)advert["id"], (string)advert["headline"], (string)advert["text"], (string)advert["linkurl"], (string)advert["imageurl"], null));
				foundNewsCount++;
			}

			if (listener != null)
				listener.OnNewsRetrieved(parsedNews);
		}
		else
		{
			listener.OnNewsFailed("unknown error");
		}
	}


	private IEnumerator FetchImage(int itemIndex, string imageURL,  LatestNewsListener listener)
	{
		WWW www = new WWW(imageURL);
		yield return www;

		if (www.error == null && listener != null)
			listener.OnNewsLoadedImage(itemIndex, www.texture);
	}
}
