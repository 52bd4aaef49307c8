namespace Launcher
{
    /// <summary>
    /// One live effect of the engine, listed by name
    /// </summary>
    public class EffectItemData
    {
        public EffectItemData(psy.WEffect source, string name)
        {
            Source = source;
        }

        public psy.WEffect Source { get; private set; }
    }
}
