using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Receives the results of NewsFetcher.
/// </summary>
public interface LatestNewsListener
{
	void OnNewsRetrieved(List<NewsItem> newsItems);
	void OnNewsFailed(string errorCode);
	void OnNewsLoadedImage(int newsItemIndex, Texture2D image);
}
