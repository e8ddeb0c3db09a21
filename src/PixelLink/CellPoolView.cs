/*
 * Exposes an inspector-set pool size and cell prefab; it has no behaviour.
 */
using UnityEngine;

namespace PixelLink
{
    public class CellPoolView : MonoBehaviour
    {
        [SerializeField]
        public int m_poolSize;
        [SerializeField]
        public GameObject m_cellPrefab;
    }
}
