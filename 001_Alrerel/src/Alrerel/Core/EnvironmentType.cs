/*
 * Lists the server regions an account can belong to.
 */
namespace Alrerel.Core
{
    public enum EnvironmentType
    {
        Cloud,
        Canada,
        EU,
        OnPrem
    }
}
