/*
 * Builds a PowerupController for a type and view, owned by this factory's director.
 */
using CoreFramework;

namespace LinkPix
{
    public sealed class PowerupFactory : Factory
    {
        public PowerupController CreatePowerup(PowerupType powerupType, PowerupView powerupView)
        {
            return new PowerupController(m_ownerDirector, powerupType, powerupView);
        }
    }
}
