/*
 * Fetches an RSS 2.0 feed and turns up to MaxItems entries into title and link pairs. Load starts
 * the request and records the start time. OnUpdate polls the request each frame: on success it
 * parses the feed and calls loadedHandler. It advances to the next state on success, on error, or
 * after TimeoutSeconds. GetItems returns null until a parse has run.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using App.Globals;
using LightmapTransfer;
using UnityEngine;

namespace App.Achievements {
	public class LoadingNewsState: ServiceLocator {
		public LoadedHandler                   loadedHandler;
		public static int                      MaxItems         = 10;
		public static float                    TimeoutSeconds   = 10.0f;
		private float                          startTime;
		private WWW                            request;
		private List<NewsItem>                 items;

		public List<NewsItem> GetItems() {
			return items;
		}

		private void SetItems(List<NewsItem> value) {
			items = value;
		}

		public
		LoadingNewsState() {
			request = null;
			startTime = 0.0f;
		}

		public
		override void OnUpdate() {
			base.OnUpdate();
			// Until Load has created a request, each update does nothing.
			if(request != null) {
				if(request.isDone) {
					if(request.error == null) {
						Global.LogCategoryMessage(LogCat.STATE, "StateGameMenuLoadingNews.UpdateOrdered(): loading finished", null);
						ParseFeed();
						if(loadedHandler != null) {
							loadedHandler();
						}
					}
					else {
						Global.LogCategoryMessage(LogCat.STATE, "StateGameMenuLoadingNews.UpdateOrdered(): an error occurred (" + request.error + ")", null);
					}
					NextState();
				}
				else {
					// Example: a load started at elapsed time 5.0 times out once ElapsedTime
					// passes 15.0 with the default limit.
					if(Global.ElapsedTime > startTime + TimeoutSeconds) {
						Global.LogCategoryMessage(LogCat.STATE, "StateGameMenuLoadingNews.UpdateOrdered(): timed out", null);
						NextState();
					}
				}
			}
		}

		public
		void Load(string url) {
			request = new WWW(url);
			startTime = Global.ElapsedTime;
			Global.LogCategoryMessage(LogCat.STATE, "StateGameMenuLoadingNews.Load(" + url + ")", null);
		}

		public
		void ParseFeed() {
			XmlDocument doc = new XmlDocument();
			// A null resolver stops LoadXml from fetching external DTDs or entities.
			doc.XmlResolver = null;
			// The list is replaced on every parse, so a rejected feed leaves it empty rather than
			// null.
			SetItems(new List<NewsItem>());
			try {
				// The case-insensitive prefix check requires this exact root element. Any other
				// start is handled as an XML error, and the list stays empty.
				if(!request.text.StartsWith("<rss version=\"2.0\" xmlns:atom=\"http://www.w3.org/2005/Atom\">", true, null)) {
					throw new XmlException("no valid rss document");
				}
				
				doc.LoadXml(request.text);
				XmlNodeList nodes = doc.GetElementsByTagName("item");
				// Example: a feed with 25 items yields at most 10 entries, fewer if some lack a
				// title or link, because skipped items are not replaced.
				for(int i = 0; i < Math.Min(LoadingNewsState.MaxItems, nodes.Count); i++) {
					XmlNode node = nodes[i];
					NewsItem item = new NewsItem();
					item.Title = string.Empty;
					item.Link = string.Empty;
					
					XmlNode titleNode = node.SelectSingleNode("title");
					if(titleNode == null) {
						Global.LogErrorCategory(LogCat.STATE, "StateGameMenuLoadNews: no title node in entry " + i, null);
						continue;
					}
					item.Title = titleNode.InnerText;
					
					XmlNode linkNode = node.SelectSingleNode("link");
					if(linkNode == null) {
						Global.LogErrorCategory(LogCat.STATE, "StateGameMenuLoadNews: no link node in entry " + i, null);
						continue;
					}
					item.Link = linkNode.InnerText;
					
					GetItems().Add(item);
				}
			}
			catch(XmlException exc) {
				Global.LogErrorWithException(LogCat.STATE, "StateGameMenuLoadNews: XML Exception (" + exc.Message + ")", exc, null);
			}
		}

		public
		class NewsItem {
			public NewsItem() {
			}
			public string Title;
			public string Link;
		}

		public delegate
		void LoadedHandler();
	}
}
