namespace RalviTra.Library.Net
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Text;
    using UnityEngine;

    /// <summary>
    /// Encapsulates how to communicate with a server of a certain hostname.
    /// </summary>
    public class Server
    {
		public delegate string SignatureCalculationFunction(IEnumerable<KeyValuePair<string, string>> args);

		public struct FileUploadArguments
		{
			public string ArgumentName;
			public byte[] Contents;
			public string ServerFileName;
			public string MimeType;
		}

		private string _hostName = "localhost";

		public string HostName
		{
			get { return _hostName; }
			set
			{
				if (String.IsNullOrEmpty (value))
				{
					Debug.LogWarning ("Hostname refused. Can't use an empty hostname.");
					return;
				}
				_hostName = value.Trim ('/');
			}
		}
		
		public Protocol Protocol { get; set; }
		
		public GetArgsEncoding GetArgsEncoding { get; set; }
		
		public bool EscapeUrl { get; set; }
		
		public SignatureCalculationFunction SignatureCalculation { get; set; }

		public Server(string hostName) : this(Protocol.Http, hostName)
		{
		}

		public Server(Protocol protocol, string hostName) : this(protocol, hostName, GetArgsEncoding.Query)
		{
		}

		public Server(Protocol protocol, string hostName, GetArgsEncoding getArgsEncoding)
		{
			Protocol = protocol;
			HostName = hostName;
			GetArgsEncoding = getArgsEncoding;
		}

		/// <summary>
		/// Creates a ServerRequest instance from the given parameters.
		/// </summary>
		public ServerRequest<T> GetRequest<T>(string relativePath, ICollection<KeyValuePair<string, string>> getArgs, Action<T> callback = null)
		{
			if (SignatureCalculation != null && getArgs != null && getArgs.Count > 0)
			{
				getArgs.Add(new KeyValuePair<string, string>("secret", SignatureCalculation(getArgs)));
			}

			string mergedArguments;
			switch (GetArgsEncoding)
			{
				case GetArgsEncoding.Query:
					mergedArguments = MergeToQueryString(getArgs, (relativePath == null || !relativePath.Contains("?")));
					break;
				case GetArgsEncoding.Path:
					mergedArguments = MergeToPathString(getArgs, !string.IsNullOrEmpty(relativePath));
					break;
				default:
					Debug.LogWarning("Unknown args encoding!");
					mergedArguments = MergeToQueryString(getArgs, (relativePath == null || !relativePath.Contains("?")));
					break;
			}
			var fullUrl = GetFullUrl(relativePath) + mergedArguments;

			return new ServerRequest<T>(Protocol, fullUrl, null, callback);
		}

		/// <summary>
		/// Creates a ServerRequest instance from the given parameters.
		/// </summary>
		public ServerRequest<T> PostRequest<T>(string relativePath, ICollection<KeyValuePair<string, string>> postArgs, Action<T> callback = null)
		{
			if (postArgs == null || postArgs.Count == 0)
			{
				return null;
			}

			if (SignatureCalculation != null)
			{
				postArgs.Add(new KeyValuePair<string, string>("secret", SignatureCalculation(postArgs)));
			}

			var wwwForm = GetWwwForm(postArgs);
			var fullUrl = GetFullUrl(relativePath);
			
			return new ServerRequest<T>(Protocol, fullUrl, wwwForm, callback);
		}

		/// <summary>
		/// Creates a ServerRequest instance from the given parameters.
		/// </summary>
		public ServerRequest<T> UploadRequest<T>(string relativePath, ICollection<KeyValuePair<string, string>> postArgs, FileUploadArguments fileUploadArguments, Action<T> callback = null)
		{
			var wwwForm = GetWwwForm(postArgs) ?? new WWWForm();
			wwwForm.AddBinaryData(fileUploadArguments.ArgumentName, fileUploadArguments.Contents, fileUploadArguments.ServerFileName, fileUploadArguments.MimeType);

			var fullUrl = GetFullUrl(relativePath);

			return new ServerRequest<T>(Protocol, fullUrl, wwwForm, callback);
		}

		/// <summary>
		/// Creates a WWWForm instance from the given parameters.
		/// </summary>
		private static WWWForm GetWwwForm(ICollection<KeyValuePair<string, string>> postArgs)
		{
			if (postArgs == null || postArgs.Count == 0)
			{
				return null;
			}
			
			var form = new WWWForm();
			foreach (var argument in postArgs)
			{
				form.AddField(argument.Key, argument.Value);
			}
			
			return form;
		}

		/// <summary>
		/// Combines the base server URL with the provided relative path.
		/// </summary>
		private string GetFullUrl(string relativePath)
		{
			if (String.IsNullOrEmpty(relativePath))
			{
				return HostName + "/";
			}

			// Add slashes when necessary
			var fullUrl = HostName;
			if (!relativePath.StartsWith("/"))
			{
				fullUrl += "/";
			}
			fullUrl += relativePath;

			return fullUrl.Trim('/');
		}

		/// <summary>
		/// Merges the list of arguments to an URL-safe string. This string can be used for HTTP GET requests.
		/// </summary>
		private string MergeToQueryString(ICollection<KeyValuePair<string, string>> args, bool includeQuestionMark)
		{
			if (args == null || args.Count == 0)
			{
				return string.Empty;
			}

			var sb = new StringBuilder();
			if (includeQuestionMark)
			{
				sb.Append("?");
			}
			else
			{
				sb.Append("&");
			}
			foreach (var pair in args)
			{
				sb.Append(EscapeUrl ? WWW.EscapeURL(pair.Key) : pair.Key);
				sb.Append("=");
				sb.Append(EscapeUrl ? WWW.EscapeURL(pair.Value) : pair.Value);
				sb.Append("&");
			}
			
			sb.Remove(sb.Length - 1, 1);

			// Replace line feed characters that normal URLs shouldn't have
			sb.Replace("%0d", string.Empty);
			sb.Replace("%0a", string.Empty);

			return sb.ToString();
		}
		
		/// <summary>
		/// Merges the list of arguments to a '/' separated string. This string can be used for getting data through a URL path.
		/// </summary>
		private string MergeToPathString(ICollection<KeyValuePair<string, string>> args, bool includeInitialSlash)
		{
			if (args == null || args.Count == 0)
			{
				return string.Empty;
			}
			
			var sb = new StringBuilder();
			if (includeInitialSlash)
			{
				sb.Append("/");
			}
			foreach (var pair in args)
			{
				sb.Append(EscapeUrl ? WWW.EscapeURL(pair.Value) : pair.Value);
				sb.Append("/");
			}

			sb.Remove(sb.Length - 1, 1);

			// Replace line feed characters that normal URLs shouldn't have
			sb.Replace ("%0d", string.Empty);
			sb.Replace ("%0a", string.Empty);

			return sb.ToString();
		}

		/// <summary>
		/// Creates an MD5 hash string.
		/// </summary>
		public static string CreateMd5Hash(string input)
		{
			var hashAlgorithm = new MD5CryptoServiceProvider();
			var data = Encoding.UTF8.GetBytes(input);
			var hashData = hashAlgorithm.ComputeHash(data);

			var returnValue = new StringBuilder();
			for (int i = 0; i < hashData.Length; i++)
			{
				returnValue.Append(hashData[i].ToString("x2"));
			}
			
			return returnValue.ToString();
		}
    }
}
