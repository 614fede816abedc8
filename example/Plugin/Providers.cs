using FieldCommon;

namespace SamplePlugin
{
    /// <summary>
    /// Sample field providers, built into the example program's Plugins folder.
    /// </summary>
    public class DateProvider : IFieldProvider
    {
        public string Id() { return "date"; }
    }

    public class TextProvider : IFieldProvider
    {
        public string Id() { return "text"; }
    }
}
