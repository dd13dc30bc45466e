/*
 * Keeps the process-wide list of episodes, saves it and loads it back, activates keys with the
 * server, and switches scenes into and out of an episode's asset bundle. Awake restores device ids
 * from PlayerPrefs, creates the ServerAPI and sets the bundle source, then starts Initialize.
 * Initialize waits for the bundle manifest, rebuilds the list from the save file, adds ids 1 to 4
 * if they are absent, and raises InitializeDoneEvent. ActivatingKey merges the episodes the server
 * returns into the same list and persists it with SaveData. StartEpisode records the active
 * episode, which LoadScene and LoadMainMenu use to choose which bundle to load or unload.
 */
namespace RalviTra.IxneRia.UI
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using RalviTra.Library.Net;
	using AssetBundles;
	using UnityEngine;
	using UnityEngine.SceneManagement;

	public class EpisodeManager : MonoBehaviour
	{
		private const string Version = "1.2";

		private static EpisodeManager _instance;
		
		/// <summary>
		/// Set in OnDestroy so that Instance stops finding or creating a manager during teardown;
		/// Awake clears it again.
		/// </summary>
		private static bool _destroyed;

		/// <summary>
		/// The single list that every lookup, save and activation works on; LoadLocalData clears
		/// and refills it on each Initialize.
		/// </summary>
		private readonly List<Episode> _episodes = new List<Episode>();

		/// <summary>
		/// Set by StartEpisode and cleared by LoadMainMenu after its bundle is unloaded; while it
		/// is null, LoadScene ignores every scene except MainMenu.
		/// </summary>
		private Episode _activeEpisode;

		public delegate void InitializeDoneDelegate(EpisodeManager sender, InitializeDoneArgs eventArgs);

		public event InitializeDoneDelegate InitializeDoneEvent;

		/// <value>The instance.</value>
		public static EpisodeManager Instance
		{
			get
			{
				if (_instance == null && !_destroyed)
				{
					// Reuses a manager already present in the scene before creating a new
					// GameObject to hold one.
					_instance = FindObjectOfType<EpisodeManager>();
					if (_instance == null)
					{
						_instance = new GameObject("EpisodeManager").AddComponent<EpisodeManager>();
					}
				}

				return _instance;
			}
		}

		/// <value><c>true</c> if this instance is initializing; otherwise, <c>false</c>.</value>
		public bool IsInitializing { get; private set; }

		/// <value><c>true</c> if this instance has content; otherwise, <c>false</c>.</value>
		public bool HasContent
		{
			get
			{
				// True if any episode is Available or DownloadNeeded; an empty list gives false.
				return _episodes.Any(e => e.IsAvailable);
			}
		}

		/// <value>The API.</value>
		public ServerAPI API { get; private set; }

		/// <value>The last internet check.</value>
		private DateTime LastInternetCheck
		{
			// Stored as DateTime.ToBinary text; a missing or unparsable value reads back as
			// DateTime.MinValue.
			get
			{
				var time = PlayerPrefs.GetString("internet_check", null);
				if (string.IsNullOrEmpty(time))
				{
					return DateTime.MinValue;
				}

				long eventTime;
				if (!long.TryParse(time, out eventTime))
				{
					return DateTime.MinValue;
				}

				return DateTime.FromBinary(eventTime);
			}
			set
			{
				PlayerPrefs.SetString("internet_check", value.ToBinary().ToString());
			}
		}

		/// <value><c>true</c> if need internet; otherwise, <c>false</c>.</value>
		public bool NeedInternet { get; private set; }

		/// <value>The device identifiers.</value>
		public JsonDeviceIds DeviceIds { get; private set; }
        
		/// <value>The local data path.</value>
		private string LocalDataPath
		{
			get
			{
				return Path.Combine(Application.persistentDataPath, "e_data");
			}
		}
		
		private void OnInitializeDone(InitializeDoneArgs eventArgs)
		{
			if (InitializeDoneEvent != null)
			{
				InitializeDoneEvent(this, eventArgs);
			}
		}

		public void OnDestroy()
		{
			_destroyed = true;
			InitializeDoneEvent = null;
		}

		public void Awake()
		{
			_destroyed = false;
			IsInitializing = true;

			// Keeps this object alive across scene loads, so coroutines such as LoadMainMenu keep
			// running after they replace the active scene.
			DontDestroyOnLoad(gameObject);

            // Use device ids stored in PlayerPrefs
		    try
		    {
		        var idString = PlayerPrefs.GetString("DeviceIds", string.Empty);
		        // If parsing throws or returns null, the fallback below supplies an empty list.
		        DeviceIds = JsonUtility.FromJson<JsonDeviceIds>(idString);
		    }
		    catch (Exception) { }

		    // Fallback to an empty list
            if (DeviceIds == null) DeviceIds = new JsonDeviceIds();
			
			API = new ServerAPI(Protocol.Https, "shop.episodes.example/api/v1", GetArgsEncoding.Query, false);
			
			// Utility.UrlEncode turns spaces into %20; Version picks the bundle folder.
			AssetBundleManager.SetSourceAssetBundleURL(Utility.UrlEncode("https://files.episodes.example/files/Assetbundles/" + Version + "/"));
			AssetBundleManager.logMode = AssetBundleManager.LogMode.JustErrors;
			// Initialize waits on this operation and retries with Initialize(true) if no manifest
			// object resulted.
			AssetBundleLoadManifestOperation operation = AssetBundleManager.Initialize(false);
			StartCoroutine(Initialize(operation));
		}

		public void ReInitialize()
		{
			// Passes no manifest operation, so this run only reloads local data, re-adds the fixed
			// ids and raises InitializeDoneEvent again.
			StartCoroutine(Initialize());
		}
		
		private IEnumerator Initialize(AssetBundleLoadManifestOperation operation = null)
		{
			float start = Time.realtimeSinceStartup;
			IsInitializing = true;
			NeedInternet = false;

			if (operation != null)
			{
				yield return operation;

				if (AssetBundleManager.AssetBundleManifestObject == null)
				{
					yield return AssetBundleManager.Initialize(true);
				}
			}

			// Clears the list first, so episodes from earlier activations come back only through
			// the save file.
			LoadLocalData();

            // Use unsecure Episode Ids
		    for (int i = 0; i < 4; i++)
		    {
		        // Adds ids "1" to "4" as Available unless the save file already had them;
		        // Episode's State setter turns Available into DownloadNeeded when the bundle isn't
		        // cached.
		        var id = (i + 1).ToString();
		        if (_episodes.Any(e => e.Id == id))
		        {
		            continue;
		        }
		        _episodes.Add(new Episode(id, Episode.EpisodeState.Available));
		    }

            // Wait until at least half a second has passed
			var duration = Time.realtimeSinceStartup - start;
			// Pads initialization to at least half a second: if loading took 0.2 s, this waits
			// another 0.3 s before raising the event.
			if (duration < 0.5f)
			{
				yield return new WaitForSeconds(0.5f - duration);
			}
			
			IsInitializing = false;
			OnInitializeDone(new InitializeDoneArgs());
		}
		
		/// <summary>
		/// Called after a new level finishes loading.
		/// </summary>
		/// <param name="scene">The scene index.</param>
		public void OnLevelWasLoaded(int scene)
		{
			// Only act on main menu scene reload
			if (SceneManager.GetActiveScene().name != "MainMenu")
			{
				return;
			}
		}

		public Episode GetEpisode(string id)
		{
			var episode = _episodes.FirstOrDefault(e => e.Id == id);
			if (episode == null)
			{
				// An unknown id gets a fresh Unavailable Episode that is not added to the list, so
				// each call returns a new object.
				episode = new Episode(id, Episode.EpisodeState.Unavailable);
			}

			return episode;
		}

		/// <summary>
		/// Asynchronously activates the given key.
		/// </summary>
		/// <param name="key">The key to activate.</param>
		/// <param name="callback">The method that will be called when finished.</param>
		public void ActivateKey(string key, Action<bool> callback)
		{
			StartCoroutine(ActivatingKey(key, callback));
		}
		
		private IEnumerator ActivatingKey(string key, Action<bool> callback)
		{
			// No callback is passed; the outcome is read from the request after yielding on it,
			// and a null request counts as failure.
			var request = API.ActivateKey(key, null);
			if (request == null)
			{
				if (callback != null) callback(false);
				yield break;
			}

			yield return request;
			
			// A transport error or a missing response shows an error popup; an invalid key, or one
			// that brings no episodes, fails without a popup.
			if (!string.IsNullOrEmpty(request.Error) || request.Response == null)
			{				
				var view = UIManager.Instance.ShowView<UIPopupView>();
				view.Message = "OEPS!\n" +
								"\n" +
								"Er ging iets fout bij het contacteren van de server.\n" +
								"Controleer je internetverbinding en probeer opnieuw.";
				if (callback != null) callback(false);
				yield break;
			}
			if (!request.Response.data.valid || request.Response.data.episodes.Count == 0)
			{
				if (callback != null) callback(false);
				yield break;
			}

			// Also save device id
			if (!DeviceIds.Ids.Any(id => id.DeviceId == request.Response.data.uid && id.Key == key))
			{
				// Records the server's uid for this key only once and saves the whole list to
				// PlayerPrefs as JSON so Awake can restore it.
				DeviceIds.Ids.Add(new JsonDeviceId { DeviceId = request.Response.data.uid, Key = key });

                // Use PlayerPrefs
                var ids = JsonUtility.ToJson(DeviceIds);
				PlayerPrefs.SetString("DeviceIds", ids);
                PlayerPrefs.Save();
			}

			for (var i = 0; i < request.Response.data.episodes.Count; i++)
			{
				var epis = request.Response.data.episodes[i];
				
				// Find or create episode object, update the value of key on it
				var episode = _episodes.FirstOrDefault(e => e.Id == epis.id);
				// Episodes not yet in the list are created Locked, so Unlock moves them to
				// Available, or to DownloadNeeded if their bundle isn't cached. Known episodes
				// take the new key but change state only if they were Locked.
				if (episode == null)
				{
					episode = new Episode(epis, Episode.EpisodeState.Locked);
					_episodes.Add(episode);
				}
				
				episode.Unlock(key);
			}
			
			// SaveData stores only available episodes, so the newly unlocked ones survive the next
			// LoadLocalData.
			SaveData();
			if (callback != null) callback(true);
		}

		public void StartEpisode(Episode episode)
		{
			_activeEpisode = episode;
			
			SceneManager.LoadScene("TransitionScene");
			Resources.UnloadUnusedAssets();
			GC.Collect();

		    // Scene names share the bundle prefix: Id "2" loads scene "app2_s0" from bundle
		    // "app2".
		    LoadScene("app" + episode.Id + "_s0", true);
		}

		public void LoadScene(string scene, bool async = false)
		{
			// MainMenu is loaded with SceneManager through LoadMainMenu; every other name is
			// loaded from the active episode's bundle.
			if (scene == "MainMenu")
			{
				StartCoroutine(LoadMainMenu());
				return;
			}

			if (_activeEpisode == null)
			{
				return;
			}

			AssetBundleManager.LoadLevelAsync(_activeEpisode.AssetBundleId, scene, false, async);
		}

		private IEnumerator LoadMainMenu()
		{
			SceneManager.LoadScene("TransitionScene");
			// Waits one frame so the transition scene has replaced the old one before the bundle
			// is unloaded.
			yield return null;
			
			if (_activeEpisode != null)
			{
				AssetBundleManager.UnloadAssetBundle(_activeEpisode.AssetBundleId, true);
				_activeEpisode = null;
				yield return null;
			}

			Resources.UnloadUnusedAssets();
			GC.Collect();
			
			SceneManager.LoadScene("MainMenu");
		}

		private void SaveData()
		{
			var model = new JsonEpisodesSave();
			
			for (var i = 0; i < _episodes.Count; i++)
			{
				var e = _episodes[i];
				// Writes only Available and DownloadNeeded episodes; Locked, Downloading and
				// Unavailable ones are left out of the file.
				if (!e.IsAvailable)
				{
					continue;
				}
				
				model.Episodes.Add(new JsonEpisodeSave
								   {
									   id = e.Id,
									   name = e.Name,
									   key = e.Key,
									   released = (e.Released ? "Y" : "N")
								   });
			}
			
			// Overwrites the whole file on each call.
			File.WriteAllText(LocalDataPath, JsonUtility.ToJson(model));
		}
		
		private void LoadLocalData()
		{
			_episodes.Clear();
			if (!File.Exists(LocalDataPath))
			{
				return;
			}
			
			try
			{
				// Any exception from reading or parsing is swallowed, leaving whatever episodes
				// were added before it.
				var model = JsonUtility.FromJson<JsonEpisodesSave>(File.ReadAllText(LocalDataPath));
				if (model == null)
				{
					return;
				}
				
				for (var i = 0; i < model.Episodes.Count; i++)
				{
					// Saved episodes come back as Available, which Episode turns into
					// DownloadNeeded when the bundle isn't cached.
					var e = new Episode(model.Episodes[i], Episode.EpisodeState.Available);
					_episodes.Add(e);
				}
			}
			catch (Exception) { }
		}

		public string GetDeviceId(string key)
		{
			// Returns the first device id stored for the key, or an empty string if there is none.
			var did = DeviceIds.Ids.FirstOrDefault(id => id.Key == key);
			if (did == null)
			{
				return string.Empty;
			}
			
			return did.DeviceId;
		}

		public class InitializeDoneArgs
		{
			public InitializeDoneArgs()
			{
				
			}
		}
	}
}
