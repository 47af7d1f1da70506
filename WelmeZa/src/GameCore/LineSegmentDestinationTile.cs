namespace WelmeZa.GameCore
{
	/// <summary>
	/// Where a drawn mountain or terrain line segment ended, and why it stopped early.
	/// </summary>
	public class LineSegmentDestinationTile
	{
		public int						dest_x								= 0;
		public int						dest_y								= 0;
		public bool						bSegmentWentOffMapEdge				= false;
		public bool						bSegmentCollidedWithExistingMountains = false;
		public bool						bExceededMaximumChainLength			= false;
	}
}
