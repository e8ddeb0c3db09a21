using System;
using CoreFramework;

namespace LinkPix
{
    /// <summary>
    /// One pooled cell. It outlives the scene that made it and is initialised again for each
    /// puzzle that uses it.
    /// </summary>
    public sealed class CellController : Controller
    {
        public CellView m_cellView;
        public CellData m_cellData;
        public int m_cellId;

        public event Action<CellController> OnCellTouchDown;
        public event Action<CellController> OnCellTouchUp;
        public event Action<CellController> OnCellTouchEnter;

        public CellController(LocalDirector localDirector, CellView cellView) : base(localDirector)
        {
            m_cellView = cellView;
            m_cellView.OnCellTouchDown += (view) => OnCellTouchDown.SafeInvoke(this);
            m_cellView.OnCellTouchUp += (view) => OnCellTouchUp.SafeInvoke(this);
            m_cellView.OnCellTouchEnter += (view) => OnCellTouchEnter.SafeInvoke(this);
        }

        public void Initialise(CellData cellData, int cellId)
        {
            m_cellData = cellData;
            m_cellId = cellId;
            m_cellView.Initialise(cellData);
        }
    }
}
