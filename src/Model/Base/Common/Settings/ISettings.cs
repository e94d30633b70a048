/*
 * Key-value settings store with typed string, float and int getters and setters, an existence
 * check, removal of one key or all keys, and an explicit Save.
 */
namespace Assets.Model.Base.Common.Settings
{
    public interface ISettings
    {
        bool IsExist(string key);

        string GetString(string key);

        float GetFloat(string key);

        int GetInt(string key);

        void SetString(string key, string value);

        void SetFloat(string key, float value);

        void SetInt(string key, int value);

        void DeleteAll();

        void DeleteKey(string key);

        void Save();
    }
}
