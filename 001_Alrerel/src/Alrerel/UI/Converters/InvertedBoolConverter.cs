/*
 * Adds no members to InverseBoolConverter and exposes it under the Alrerel.UI.Controls namespace.
 */
using Alrerel.UI.Converters;

namespace Alrerel.UI.Controls
{
    public class InvertedBoolConverter : InverseBoolConverter
    {
    }
}
