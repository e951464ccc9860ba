/*
 * Defines the Steam settings asset and the serializable settings it holds. The asset exposes
 * Settings to the encrypted ScriptableObject base through SettingsObject. The settings hold an app
 * id and a list mapping addon identifiers to DLC ids. GetDLCId returns the first match's id, or 0
 * when nothing matches or the matching entry is null.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using UnityEngine;

namespace Fennelia.SocialPlatforms.Steam
{
    [CreateAssetMenu(fileName = "UnitySteamBuildSettings", menuName = "SocialPlatforms/UnitySteamBuildSettings")]
    public class UnitySteamBuildSettings : AbstractEncryptedScriptableObject
    {
        protected override object SettingsObject => Settings;

        public SerializedSteamSettings Settings = new SerializedSteamSettings();
    }
    
    [System.Serializable]
    public class SerializedSteamSettings
    {
        public uint AppId = 867210;
        public List<DLCMapping> DLCMappings = new List<DLCMapping>();

        [System.Serializable]
        public class DLCMapping
        {
            public string AddonIdentifier;
            public uint DLCId;
        }

        public uint GetDLCId(string addonIdentifier)
        {
            var mapping = DLCMappings.FirstOrDefault(x => x.AddonIdentifier == addonIdentifier);
            return mapping?.DLCId ?? 0;
        }
    }
}
