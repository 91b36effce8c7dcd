using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace CylelinCore.Newsfeed
{
	/// <summary>
	/// The launch screen's news panel: fetches the latest news through NewsFetcher, keeps the items
	/// it gets and lists them; a click on an item opens its link.
	/// </summary>
	public class UI_Newsfeed : MonoBehaviour, LatestNewsListener
	{
		private const string NEWS_URL = "http://news.studio.example/LatestNews/News.php";

		public List<NewsItem> mNewsItems = new List<NewsItem>();
		public NGUI_ListPopulator newsList;

		public void FetchNews()
		{
			NewsFetcher.Get(NEWS_URL, "rts", GameState.GetSkuCode(), 10.0f, this);
		}

		public void OnNewsRetrieved(List<NewsItem> newsItems)
		{
			mNewsItems = newsItems;
			List<Hashtable> allData = new List<Hashtable>();
			foreach (NewsItem item in newsItems)
			{
				Hashtable entry = new Hashtable();
				entry["headline"] = item.title;
				entry["text"] = item.description;
				entry["image"] = item.imageURL;
				entry["OnClick"] = new UIEventListener.VoidDelegate(OnNewsItemClicked);
				allData.Add(entry);
			}
			newsList.SetListData(allData);
		}

		/// <summary>
		/// The list names its rows by index, as the launch screen's older news list does.
		/// </summary>
		void OnNewsItemClicked(GameObject obj)
		{
			int index = int.Parse(obj.name);
			if (index < mNewsItems.Count && mNewsItems[index].clickURL != null)
			{
				RaceTheSunHUD.DoOpenURL(mNewsItems[index].clickURL);
			}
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
