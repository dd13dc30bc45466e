namespace RalviTra.IxneRia.UI
{
	using System.Collections;
	using AssetBundles;
	using RalviTra.Library.Net;

	/// <summary>
	/// An episode represents one story of the game.
	/// </summary>
	public class Episode
	{
		/// <summary>
		/// Represents the distinct states an episode can be in.
		/// </summary>
		public enum EpisodeState
		{
			Unavailable,
			Locked,
			DownloadNeeded,
			Downloading,
			Available,
		}

		private EpisodeState _state;
		
		/// <summary>
		/// Creates a new Episode with the given save state and initial state.
		/// </summary>
		public Episode(JsonEpisodeSave save, EpisodeState state)
		{
			Id = save.id;
			Name = save.name;
			Key = save.key;
            Released = save.released == "Y";
            State = state;
			
			if (state == EpisodeState.DownloadNeeded && AssetBundleManager.IsCached(AssetBundleId))
			{
				State = EpisodeState.Available;
			}
		}

		/// <summary>
		/// Creates a new Appisode with the given ID and state.
		/// </summary>
		public Episode(string id, EpisodeState state)
		{
			Id = id;
			Name = "Appisode " + id;
            State = state;
		    Released = true;
			
			if (state == EpisodeState.DownloadNeeded && AssetBundleManager.IsCached(AssetBundleId))
			{
				State = EpisodeState.Available;
			}
		}

		public delegate void DownloadDoneDelegate(Episode sender, DownloadDoneArgs eventArgs);

		public event DownloadDoneDelegate DownloadDoneEvent;

		private void OnDownloadDone(DownloadDoneArgs eventArgs)
		{
			if (DownloadDoneEvent != null)
				DownloadDoneEvent(this, eventArgs);
		}

		public class DownloadDoneArgs
		{
			public DownloadDoneArgs(bool success)
			{
				Success = success;
			}
			
			/// <value><c>true</c> if success; otherwise, <c>false</c>.</value>
			public bool Success { get; private set; }
		}
		
		/// <value>The identifier.</value>
		public string Id { get; private set; }
		/// <value>The name.</value>
		public string Name { get; private set; }
		/// <value><c>true</c> if this instance is released; otherwise, <c>false</c>.</value>
		public bool Released { get; set; }
		
		/// <value>The asset bundle identifier.</value>
		public string AssetBundleId
		{
			get { return "app" + Id; }
		}
		
		/// <value>The key.</value>
		public string Key { get; private set; }
		/// <value>The state.</value>
		public EpisodeState State
		{
			get { return _state; }
			private set
			{
				if (value == EpisodeState.Available)
				{
					if (AssetBundleManager.IsCached(AssetBundleId))
					{
						_state = EpisodeState.Available;
					}
					else
					{
						_state = EpisodeState.DownloadNeeded;
					}
				}
				else
				{
					_state = value;
				}
			}
		}
		
		/// <value><c>true</c> if this instance is available; otherwise, <c>false</c>.</value>
		public bool IsAvailable
		{
			get
			{
				return (State == EpisodeState.Available || State == EpisodeState.DownloadNeeded);
			}
		}

		/// <summary>
		/// Asynchronously validates the current key with the server.
		/// Can be used to determine whether the key should be removed.
		/// </summary>
		public ServerRequest<Json<JsonCheckKey>> ValidateKey()
		{
			if (string.IsNullOrEmpty(Key))
			{
				return null;
			}

		    return EpisodeManager.Instance.API.CheckKey(this, KeyValidated);
		}
		
		private void KeyValidated(Json<JsonCheckKey> response)
		{
			if (response == null || !response.data.valid)
			{
				State = EpisodeState.Locked;
			}
			else
			{
				State = EpisodeState.Available;
			}
		}
		
		public void Unlock(string key)
		{
			Key = key;
			if (State != EpisodeState.Locked)
			{
				return;
			}
			
			State = EpisodeState.Available;
		}
		
		public void Download()
		{
			if (State != EpisodeState.DownloadNeeded)
			{
				return;
			}
			
			State = EpisodeState.Downloading;
			UIManager.Instance.StartCoroutine(Downloading());
		}
		
		private IEnumerator Downloading()
		{
			var operation = AssetBundleManager.DownloadBundle(AssetBundleId);
			if (operation == null)
			{
				State = EpisodeState.DownloadNeeded;
				OnDownloadDone(new DownloadDoneArgs(false));
				yield break;
			}
			
			yield return operation;
			
			if (!string.IsNullOrEmpty(operation.Error))
			{
				State = EpisodeState.DownloadNeeded;
				OnDownloadDone(new DownloadDoneArgs(false));
				yield break;
			}
			
			AssetBundleManager.UnloadAssetBundle(AssetBundleId, true);
			State = EpisodeState.Available;
			OnDownloadDone(new DownloadDoneArgs(true));
		}
	}
}
