using UnityEngine;
using System.Collections.Generic;

namespace CylelinCore.Newsfeed
{
	/// <summary>
	/// The launch screen's news panel: fetches the latest news through NewsFetcher and keeps the
	/// items it gets.
	/// </summary>
	public class UI_Newsfeed : MonoBehaviour, LatestNewsListener
	{
		private const string NEWS_URL = "http://news.studio.example/LatestNews/News.php";

		public List<NewsItem> mNewsItems = new List<NewsItem>();

		public void FetchNews()
		{
			NewsFetcher.Get(NEWS_URL, "rts", GameState.GetSkuCode(), 10.0f, this);
		}

		public void OnNewsRetrieved(List<NewsItem> newsItems)
		{
			mNewsItems = newsItems;
		}

		public void OnNewsFailed(string errorCode)
		{
			Debug.Log("News feed failed: " + errorCode);
		}

		public void OnNewsLoadedImage(int newsItemIndex, Texture2D image)
		{
			mNewsItems[newsItemIndex].texture = image;
		}
	}
}
