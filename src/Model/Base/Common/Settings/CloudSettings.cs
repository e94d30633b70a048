/*
 * Implements ISettings by forwarding every read, write, delete and save to the static
 * CloudStorage, so all instances share one store and hold no state of their own.
 */
namespace Assets.Model.Base.Common.Settings
{
	using Assets.Dependencies.Storages;
	
    public class CloudSettings : ISettings
    {
        public bool IsExist(string key)
        {
            return CloudStorage.IsExist(key);
        }

        public CloudSettings()
        {
        }

        public string GetString(string key)
        {
            return CloudStorage.GetString(key);
        }

        public float GetFloat(string key)
        {
            return CloudStorage.GetFloat(key);
        }

        public int GetInt(string key)
        {
            return CloudStorage.GetInt(key);
        }

        public void SetString(string key, string value)
        {
            CloudStorage.SetString(key, value);
        }

        public void SetFloat(string key, float value)
        {
            CloudStorage.SetFloat(key, value);
        }

        public void SetInt(string key, int value)
        {
            CloudStorage.SetInt(key, value);
        }

        public void DeleteAll()
        {
            CloudStorage.DeleteAll();
        }

        public void DeleteKey(string key)
        {
            CloudStorage.DeleteKey(key);
        }

        public void Save()
        {
            CloudStorage.Save();
        }
    }    
}
