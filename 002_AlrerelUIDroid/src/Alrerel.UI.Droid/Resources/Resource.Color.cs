/*
 * Color resource holder; its static constructor refreshes resource IDs before first access.
 */
#pragma warning disable 1591

namespace Alrerel.UI.Droid
{
	public partial class Resource
	{
		public partial class Color
		{
			static Color()
			{
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			/// <summary>
			/// Private constructor blocks instances, so members are reached statically.
			/// </summary>
			private Color()
			{
			}
		}
	}
}
#pragma warning restore 1591
