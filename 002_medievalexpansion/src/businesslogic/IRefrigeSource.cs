/*
 * Contract for types that supply a float bonus through GetRefrigeBonus.
 */
namespace medievalexpansion.src.businesslogic
{
    public interface IRefrigeSource
    {
        float GetRefrigeBonus();
    }
}
