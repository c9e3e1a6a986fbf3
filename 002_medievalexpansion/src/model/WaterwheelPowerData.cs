/*
 * Per-type waterwheel limits; MaxStrength -1 marks data FileManager must fill.
 */
namespace medievalexpansion.src.model
{
    class WaterwheelPowerData
    {
        public float MaxStrength { get; set; } = -1;
        public float TorqueBonus { get; set; } = 0;
    }
}
