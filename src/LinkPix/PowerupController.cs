/*
 * Ties one powerup type to its view and to the bank balance named after that type. GetAmount reads
 * the balance, and TryUsePowerup withdraws one only when the balance is positive, telling the
 * callback whether it did. ShowPowerup activates the view before playing "Show", while HidePowerup
 * deactivates it only when "Hide" ends, and HidePowerupImmediate skips the animation.
 */
using System;
using CoreFramework;

namespace LinkPix
{
    /// <summary>
    /// A powerup's stock is the bank balance under its type's name.
    /// </summary>
    public sealed class PowerupController : Controller
    {
        private readonly PowerupType m_powerupType;
        private readonly PowerupView m_powerupView;
        private readonly BankService m_bankService;

        public PowerupController(LocalDirector localDirector, PowerupType powerupType, PowerupView powerupView) : base(localDirector)
        {
            m_powerupType = powerupType;
            m_powerupView = powerupView;
            m_bankService = GlobalDirector.Service<BankService>();
        }

        public int GetAmount()
        {
            return m_bankService.GetBalance(m_powerupType.ToString());
        }

        /// <summary>Withdraws one when there is one; the callback says whether it did.</summary>
        public void TryUsePowerup(Action<bool> callback)
        {
            // A balance of zero or less reports false and withdraws nothing.
            bool used = GetAmount() > 0;
            if (used)
            {
                m_bankService.Withdraw(m_powerupType.ToString(), 1);
            }
            callback.SafeInvoke(used);
        }

        public void ShowPowerup()
        {
            m_powerupView.gameObject.SafeSetActive(true);
            m_powerupView.m_animator.PlayAnimation("Show");
        }

        public void HidePowerup()
        {
            m_powerupView.m_animator.PlayAnimation("Hide", () => m_powerupView.gameObject.SafeSetActive(false));
        }

        public void HidePowerupImmediate()
        {
            m_powerupView.gameObject.SafeSetActive(false);
        }
    }
}
