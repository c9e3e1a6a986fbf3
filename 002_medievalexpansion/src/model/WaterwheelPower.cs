/*
 * Result holder for a wheel's power, torque factor and detected type.
 */
using medievalexpansion.src.util;

namespace medievalexpansion.src.model
{
    public class WaterwheelPower
    {
        public float PowerSetting { get; set; } = 0;
        public float TorqueFactor { get; set; } = 0.75f; // formally called Stress value
        public WaterwheelType type { get; set; } = WaterwheelType.UNDERSHOT;

        public int effectiveBlocks = 0;

        public void UpdateTorqueFactor(float bonusTorqueEfficency = 0.0f)
        {
            // Effective blocks divided by 4 minus the bonus, floored at 0.5: 3 blocks with bonus 1
            // give 1.0, one block without bonus gives 0.25, raised to 0.5.
            float torqueFactor = effectiveBlocks / (4.0f - bonusTorqueEfficency);
            this.TorqueFactor = torqueFactor <= 0.5f ? 0.5f : torqueFactor;
        }
    }
}
