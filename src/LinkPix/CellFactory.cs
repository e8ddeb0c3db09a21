/*
 * Spawns pooled cell objects and ties each one to a CellController, kept in the pool service's
 * controller map under the object's name. OnCompleteInitialisation fetches the pool service, and
 * PreloadCells fills the map. Both must run before CreateGridCell, because a spawned cell is found
 * only by its name in that map. A reused controller is re-initialised with new cell data on each
 * creation.
 */
using CoreFramework;
using PixelLink;
using UnityEngine;

namespace LinkPix
{
    public sealed class CellFactory : Factory
    {
        private const string k_cellPrefab = "Prefabs/LinkPix/LinkPixCell";
        private PoolService m_poolService;

        public CellFactory()
        {
           
        }

        protected override void OnCompleteInitialisation()
        {
            m_poolService = GlobalDirector.Service<PoolService>();
        }

        public CellController CreateGridCell(CellData cellData, int cellId, GameObject prefab)
        {
            return CreateCell(cellData, cellId, prefab);
        }

        private CellController CreateCell(CellData cellData, int cellId, GameObject prefab)
        {
            // The spawn position and rotation are fixed at the origin and identity, so placing the
            // cell is left to the caller.
            var cell = m_poolService.Spawn(prefab, Vector3.zero, Quaternion.identity);            
            // The lookup works only for an object that PreloadCells registered; a spawned object
            // with any other name has no controller in the map.
            var controller = m_poolService.m_cellControllerMap[cell.name];
            controller.Initialise(cellData, cellId);

            return controller;
        }


        public void PreloadCells(GameObject prefab)
        {
            var cellsToDespawn = new System.Collections.Generic.List<GameObject>();

            // All 4050 cells are kept in a list and despawned only after the loop, so every spawn
            // in the loop is still outstanding. A pool that reuses returned objects therefore
            // cannot hand back the same object twice here.
            for(int i=0; i < 4050; i++)
            {
                var cell = m_poolService.Spawn(prefab, Vector3.zero, Quaternion.identity);
                var view = cell.GetComponentInChildren<CellView>();
                // One controller is made per pooled object and stays bound to it; later CreateCell
                // calls only re-initialise it.
                var controller = new CellController(m_ownerDirector, view);
                m_poolService.m_cellControllerMap[cell.name] = controller;

                cellsToDespawn.Add(cell);
            }

            foreach( var item in cellsToDespawn)
            {
                m_poolService.Despawn(item);
            }
        }

        public void Despawn(GameObject cellObject)
        {
            m_poolService.Despawn(cellObject);
        }
        
    }
}
