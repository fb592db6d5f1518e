using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Told by NewsFetcher how a news request went. Images come after OnNewsRetrieved, one call per
/// item that has one, identified by its index in the list.
/// </summary>
public interface LatestNewsListener
{
	void OnNewsRetrieved(List<NewsItem> newsItems);
	void OnNewsFailed(String errorCode);
	void OnNewsLoadedImage(Int32 newsItemIndex, Texture2D image);
}
