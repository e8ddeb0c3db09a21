/*
 * Sets up the puzzle scene: it registers the cell and powerup factories, then, when it starts,
 * fills the shared cell pool if it is empty and builds a PuzzleController for the puzzle chosen by
 * the static theme and index.
 */
using UnityEngine;
using CoreFramework;
using PixelLink;

namespace LinkPix
{
    public sealed class PuzzleLocalDirector : LocalDirector
    {
        // Set by the theme screen before it loads this scene.
        public static ThemeData s_themeData = null;
        /// <summary>
        /// Index into the theme's puzzles in the loader's order; an index outside them throws when
        /// the scene starts.
        /// </summary>
        public static int s_selectedPuzzleIndex = 0;

        [SerializeField] private PuzzleView m_puzzleView = null;
        [SerializeField] public CellPoolView m_cellPoolView = null;

        protected override void OnRegisteringLocalServices()
        {
            RegisterFactory(new CellFactory());
            RegisterFactory(new PowerupFactory());
        }

        protected override void StartInitialisedState()
        {
            // The pool outlives the scene, so its cells are made once a run.
            if (GlobalDirector.Service<PoolService>().m_cellControllerMap.Count == 0)
            {
                // The pool is filled from the prefab that the scene assigned to m_cellPoolView.
                GetFactory<CellFactory>().PreloadCells(m_cellPoolView.m_cellPrefab);
            }

            var puzzleDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<PuzzleData>() as PuzzleDataLoader;
            var puzzleData = puzzleDataLoader.GetAllItemsWithTheme(s_themeData.m_themeName)[s_selectedPuzzleIndex];
            new PuzzleController(this, m_puzzleView, puzzleData);
        }
    }
}
