/*
 * Configuration class with only a public parameterless constructor and no stored values.
 */
namespace Daltetia.IO
{
    public class PresetConfiguration
    {
        public PresetConfiguration()
        {
        }
    }
}
