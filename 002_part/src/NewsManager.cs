/*
 * Downloads a JSON list of news items and hands them to a listener. NewsFetcher creates its own
 * host GameObject on first use, so the static Get can run the download as a coroutine. The request
 * is polled each frame until it finishes or timeout seconds of frame time pass. Each item is built
 * without a texture, and items with an imageurl start a separate image download that reports back
 * by list index.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using MiniJSON;  

public class NewsItem
{
	public string iD;
	public string title;
	public string description;
	public string clickURL;
	public Texture2D texture;

	public NewsItem(string Id, string Title, string Desc, string ClickURL, Texture2D tex)
	{
		iD = Id;
		title = Title;
		description = Desc;
		clickURL = ClickURL;
		texture = tex;
	}
}

public class NewsFetcher : MonoBehaviour
{
	static NewsFetcher g_Instance;
	
	private static NewsFetcher Instance()
	{
		if(!g_Instance){
			GameObject go = new GameObject();
			g_Instance  = go.AddComponent<NewsFetcher>();
		}
		
		return g_Instance;
	}

	public static void Get(string remoteURL, float timeout, LatestNewsListener listener)
	{
		NewsFetcher instance = Instance();


		instance.StartCoroutine(instance.GetLatestNews_Internal(remoteURL, timeout, listener));
	}
	
	//ID, Headline, text, image, linkurl
	IEnumerator GetLatestNews_Internal(string remoteURL, float timeout, LatestNewsListener listener)
	{	
		WWW www = new WWW(remoteURL);
		
		float elapsedTime = 0.0f;
		while (!www.isDone)
		{
			elapsedTime += Time.deltaTime;
			if (elapsedTime >= timeout) break;
			yield return null;
		}
		
		// A timeout or request error ends here with a failure report; the listener gets no items.
		if( !www.isDone || !System.String.IsNullOrEmpty(www.error))
		{
			if(listener!=null)listener.OnNewsFailed(www.error);
			yield break;
		}
		
		string response = www.text;
		
		if(response!=null)
		{
			object obj = Json.Deserialize(response);
			
			IList itemList = (IList)obj;
			List<NewsItem> allNewsItems = new List<NewsItem>(itemList.Count);
			
			int itemIndex = 0;
			foreach (IDictionary item in itemList)
			{
				allNewsItems.Add(new NewsItem(
					(string)item["id"],
					(string)item["headline"],
					(string)item["text"],
					(string)item["linkurl"],	
					null));
				
				string imageURL = (string)item["imageurl"];
				if(imageURL != null)
				{
					// The image coroutine yields on its request before reporting, so
					// OnNewsLoadedImage arrives after OnNewsRetrieved. Its itemIndex matches the
					// item's position in that list.
					StartCoroutine(FetchImage(itemIndex,imageURL,listener));					
				}
				itemIndex++;
			}
			
			if(listener!=null)listener.OnNewsRetrieved( allNewsItems );
		} else {
			listener.OnNewsFailed("unknow error");
		}
		
	}
	
	IEnumerator FetchImage(int itemIndex, string imageURL, LatestNewsListener listener)
	{
		WWW www = new WWW(imageURL);
		yield return www;
		
		if(www.error == null && listener!=null)
		{
			listener.OnNewsLoadedImage(itemIndex, www.texture);
		}
	}
}
