namespace FieldCommon
{
    /// <summary>
    /// Implemented by the field plugins that PluginLoader finds in the Plugins folder.
    /// </summary>
    public interface IFieldProvider
    {
        /// <summary>
        /// The id that LoadProviderPlugin matches.
        /// </summary>
        string Id();
    }
}
