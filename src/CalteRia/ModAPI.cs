/*
 * Holds the request and result shapes of a mod content service and turns a request object into a
 * flat '&'-separated string payload. CreateReqString chooses the fields by the type argument. The
 * server host is read from engine settings on each access, and the port is a static field.
 */
using System;
using System.Text;

namespace CalteRia
{
	public static class ModAPI
	{
		/// <summary>
		/// Read from EngineSettings on every access, so a changed setting applies to the next use.
		/// </summary>
		public static string _strIP => Data.EngineSettings.Singleton.ModServerHost;
		public static int _nPort = 9506;
		public enum CallID
		{
			Login,
			Query,
			Create,
			Update,
			Fetch,
			Delete
		};

		public struct UGCDetails
		{
			public int m_nPublishedFileId;
			public string m_rgchTags;
			public string m_rgchTitle;
			public string m_rgchDescription;
			public string m_rgchFileName;
			public string m_rgchCode;
			public string m_rgchUID;
			public int m_bBanned;
			public int m_bOwner;
			public int m_eVisibility;
		};

		public class UGCCreate_Req
		{
			public string m_rgchTag;
		};

		public class UGCCreate_Res
		{
			public int m_modFileID;
		};

		public class UGCFetch_Req
		{
			public int m_modFileID;
		};

		public class UGCFetch_Res
		{
			public int m_modFileID;
		};

		public class UGCUpdate_Req
		{
			public int m_modFileID;
			public string m_rgchTitle;
			public string m_rgchDescription;
			public string m_rgchFileName;
		};

		public class UGCUpdate_Res
		{
			public int m_modFileID;
			public int m_needReview;
		};

		public class UGCDel_Req
		{
			public int m_modFileID;
		};

		public class QueryRequest
		{
			public string tags;
			public int fetchType;
			public string uid;
		};

		public class QueryResult
		{
			public UGCDetails[] details;
		};
		#region Send
		/// <summary>
		/// T must be exactly one of the five request classes. Any other type argument, including a
		/// base type such as object, yields an empty string.
		/// </summary>
		public static string CreateReqString<T>(T prop)
		{
			StringBuilder strRet = new StringBuilder();
			// Example: id 42, title "A&B", a null description and file "m.zip" give
			// "42&A_B&&m.zip". A null part leaves its field empty.
			if (typeof(T) == typeof(UGCUpdate_Req))
			{
				UGCUpdate_Req req = prop as UGCUpdate_Req;
				// The title, description and file name have '&' replaced, so none of them adds
				// extra fields to the payload. A null title throws here.
				strRet.Append(req.m_modFileID).Append("&").Append(req.m_rgchTitle.Replace('&', '_')).Append("&").Append(req.m_rgchDescription?.Replace('&', '_'))
					.Append("&").Append(req.m_rgchFileName?.Replace('&', '_'));
			}
			else if (typeof(T) == typeof(UGCDel_Req))
			{
				UGCDel_Req req = prop as UGCDel_Req;
				strRet.Append(req.m_modFileID);
			}
			else if (typeof(T) == typeof(UGCFetch_Req))
			{
				UGCFetch_Req req = prop as UGCFetch_Req;
				strRet.Append(req.m_modFileID);
			}
			else if (typeof(T) == typeof(UGCCreate_Req))
			{
				UGCCreate_Req req = prop as UGCCreate_Req;
				strRet.Append(req.m_rgchTag);
			}
			else if (typeof(T) == typeof(QueryRequest))
			{
				QueryRequest req = prop as QueryRequest;
				// Example: tags "maps", fetchType 2 and uid "u1" give "maps&2&u1". Unlike the
				// update fields, these values are not escaped.
				strRet.Append(req.tags).Append("&").Append(req.fetchType).Append("&").Append(req.uid);
			}

			return strRet.ToString();
		}
		#endregion
	}
}
