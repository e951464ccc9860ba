using System.Security.Cryptography;
using UnityEngine;

namespace Fennelia.Utilities
{
    /// <summary>
    /// An asset whose settings are kept encrypted.
    /// </summary>
    public abstract class AbstractEncryptedScriptableObject : ScriptableObject
    {
        protected abstract object SettingsObject { get; }

        /// <summary>
        /// SettingsObject as JSON, encrypted under a new key and IV: { cipher text, key, IV }, the
        /// order that CryptoUtilities.DecryptFromBytes takes them in.
        /// </summary>
        public byte[][] GetEncryptedSettings()
        {
            using var aes = Aes.Create();
            return new[] { CryptoUtilities.EncryptToBytes(JsonUtility.ToJson(SettingsObject), aes.Key, aes.IV), aes.Key, aes.IV };
        }
    }
}
