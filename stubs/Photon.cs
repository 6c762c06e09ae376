// Stand-in for Photon PUN, the game's network (Photon.Pun): the state that the Photon server would give, set by the
// host's part since there is no server here, and network instantiation. Written from the plug-in's calls; not Photon's code.
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        /// <summary>
        /// Read-only in PUN; settable here, with no server.
        /// </summary>
        public static bool IsConnected { get; set; }
        public static bool InRoom { get; set; }
        public static bool IsMasterClient { get; set; }

        // A copy of the scene's GameObject of that name, as PUN copies the prefab of that name for every client.
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0)
        {
            GameObject prefab = GameObject.live.Find(g => g.name == prefabName);
            return prefab == null ? null : Object.Instantiate(prefab, position, rotation);
        }

        public static void Destroy(GameObject targetGo) => Object.Destroy(targetGo);
    }
}
