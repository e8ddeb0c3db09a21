using System.Collections.Generic;
using System.Linq;
using CoreFramework.Json;

namespace LinkPix
{
    /// <summary>
    /// One completed link, as the ids of its cells in drawing order.
    /// </summary>
    public sealed class PuzzleProgressLinkData : ISerializable
    {
        public List<int> m_cellIds = new List<int>();

        public PuzzleProgressLinkData()
        {
        }

        public PuzzleProgressLinkData(List<CellController> link)
        {
            m_cellIds = link.Select(c => c.m_cellId).ToList();
        }

        public object Serialize()
        {
            return m_cellIds;
        }

        public void Deserialize(object data)
        {
            m_cellIds = JsonWrapper.AsList<int>(data);
        }
    }
}
