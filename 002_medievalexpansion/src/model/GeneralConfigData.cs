/*
 * config.json settings; the initializers match the values FileManager restores for negative
 * entries.
 */
namespace medievalexpansion.src.model
{
    class GeneralConfigData
    {
        public float WaterWheelDamageMultiplier { get; set; } = 1.0f;
        public float RoomRefrigeMultiplier { get; set; } = 0.5f;

        public double PileCoolingHoursPerLayer { get; set; } = 8;

    }
}
