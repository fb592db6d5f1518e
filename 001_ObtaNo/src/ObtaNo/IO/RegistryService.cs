/*
 * An internal class with only an empty constructor and no state or behaviour.
 */
namespace ObtaNo.IO
{
    internal class RegistryService
    {
        public RegistryService()
        {
        }
    }
}
