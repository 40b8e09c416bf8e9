namespace Talvenor.Value
{
    /// <summary>
    /// Supplies the starting value for each TalvenorType.
    /// </summary>
    public interface IDefaultValueProvider
    {
        ITalvenorValue GetDefaultValue(TalvenorType type);
    }
}
