/*
 * Keeps one queue of inactive instances per prefab and reuses them before instantiating anew. A
 * map from each instance to its prefab lets Despawn pick the right queue.
 */
using System.Collections.Generic;
using LinkPix;
using UnityEngine;

namespace PixelLink
{
    /// <summary>
    /// Reuses despawned instances of a prefab; each new instance gets a name of its own.
    /// </summary>
    public sealed class PoolService
    {
        public Dictionary<string, CellController> m_cellControllerMap = new Dictionary<string, CellController>();

        /// <summary>
        /// Filled only when Spawn instantiates, so Despawn works only on instances made by this
        /// pool.
        /// </summary>
        private readonly Dictionary<GameObject, GameObject> m_prefabOfInstance = new Dictionary<GameObject, GameObject>();
        private readonly Dictionary<GameObject, Queue<GameObject>> m_despawned = new Dictionary<GameObject, Queue<GameObject>>();

        public GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            GameObject instance;
            if (m_despawned.TryGetValue(prefab, out var despawned) && despawned.Count > 0)
            {
                instance = despawned.Dequeue();
            }
            else
            {
                instance = Object.Instantiate(prefab);
                // The count covers every prefab, so if five instances already exist, a new "Cell"
                // is named "Cell 5".
                instance.name = prefab.name + " " + m_prefabOfInstance.Count;
                m_prefabOfInstance[instance] = prefab;
            }

            // Local values, so the position and rotation are relative to the instance's parent.
            instance.transform.localPosition = position;
            instance.transform.localRotation = rotation;
            instance.SetActive(true);
            return instance;
        }

        public void Despawn(GameObject instance)
        {
            instance.SetActive(false);
            // An instance this pool did not make throws KeyNotFoundException here.
            var prefab = m_prefabOfInstance[instance];
            if (!m_despawned.ContainsKey(prefab))
            {
                m_despawned[prefab] = new Queue<GameObject>();
            }
            m_despawned[prefab].Enqueue(instance);
        }
    }
}
