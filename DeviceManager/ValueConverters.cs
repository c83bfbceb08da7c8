/*
 * Declares a public class that has no members.
 */
namespace ObvaRo.DeviceManager
{
    public class ValueConverters
    {
    }
}
