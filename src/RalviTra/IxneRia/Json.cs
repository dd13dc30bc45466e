/*
 * Defines the serializable data shapes for server replies and for locally saved state. Json<T>
 * wraps any reply body in data, next to a JsonMeta status block. EpisodeManager reads and writes
 * JsonEpisodesSave and JsonDeviceIds with JsonUtility. JsonEpisodeSave is shared by the save file,
 * key activation replies and license lists. Most string fields start as empty strings rather than
 * null.
 */
namespace RalviTra.IxneRia
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class Json<T>
    {
        public JsonMeta meta;
        public T data;
    }

    [Serializable]
    public class JsonDeviceIds
    {
        /// <summary>
        /// Stored as JSON in PlayerPrefs under "DeviceIds"; EpisodeManager adds one entry per
        /// distinct uid and key pair.
        /// </summary>
        public List<JsonDeviceId> Ids = new List<JsonDeviceId>();
    }

    [Serializable]
    public class JsonDeviceId
    {
        /// <summary>
        /// Holds the uid the server returned when Key was activated; GetDeviceId looks entries up
        /// by Key.
        /// </summary>
        public string DeviceId = string.Empty;
        public string Key = string.Empty;
    }

    [Serializable]
    public class JsonMeta
    {
        public int status_code;
        public string status;
        public string version;
        public string endpoint;
    }

    [Serializable]
    public class JsonEpisodesSave
    {
        public List<JsonEpisodeSave> Episodes = new List<JsonEpisodeSave>();
    }

    [Serializable]
    public class JsonEpisodeSave
    {
        public string id = string.Empty;
        public string name = string.Empty;
        public string key = string.Empty;
        /// <summary>
        /// Holds "Y" or "N"; Episode treats only "Y" as released, and SaveData writes back "Y" or
        /// "N" from that flag.
        /// </summary>
        public string released = "Y";
    }

    [Serializable]
    public class JsonCheckKey
    {
        public bool valid;
        public string id = string.Empty;
        public string key = string.Empty;
    }

    [Serializable]
    public class JsonActivateKey
    {
        public bool valid;
        public List<JsonEpisodeSave> episodes = new List<JsonEpisodeSave>();
        public string key = string.Empty;
        public string message = string.Empty;
        public string uid = string.Empty;
    }

    [Serializable]
    public class JsonRequestLicenses
    {
        public List<JsonLicense> licenses = new List<JsonLicense>();
    }

    [Serializable]
    public class JsonLicense
    {
        public string activation_key = string.Empty;
        public string uid = string.Empty;
        public string active = "Y";
        public List<JsonEpisodeSave> appisodes = new List<JsonEpisodeSave>();
    }

    [Serializable]
    public class JsonDeactivate
    {
        public bool deactivated = true;
    }

    [Serializable]
    public class JsonRegister
    {
        public string firstname;
        public string lastname;
        public string email;
        public string school;
        public bool optin;
    }
}
