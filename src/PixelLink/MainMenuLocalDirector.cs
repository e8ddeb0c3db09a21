/*
 * Starts the main menu once the local director reaches its initialised state, by creating a
 * MainMenuController with the view assigned in the inspector.
 */
using UnityEngine;
using CoreFramework;

namespace PixelLink
{
    public sealed class MainMenuLocalDirector : LocalDirector
    {
        [SerializeField] private MainMenuView m_mainMenuView = null;

        public MainMenuLocalDirector()
        {
        }

        protected override void OnRegisteringLocalServices()
        {
        }

        protected override void StartInitialisedState()
        {
            new MainMenuController(this, m_mainMenuView);
        }
    }
}
