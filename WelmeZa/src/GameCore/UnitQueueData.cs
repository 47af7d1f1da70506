using Ixretec.SystemCore;

namespace WelmeZa.GameCore
{
	/// <summary>
	/// One queued order of a unit: the order type, its target tile and its data (for example the
	/// improvement type to build).
	/// </summary>
	public class UnitQueueData : SimplifyIO.ListMember
	{
		public UnitQueueType meType;
		public int miTileID;
		public int miData;

		public UnitQueueData(UnitQueueType eType, int iTileID, int iData = -1)
		{
			meType = eType;
			miTileID = iTileID;
			miData = iData;
		}

		public virtual void Data(object pStream)
		{
			SimplifyIO.Data(pStream, ref meType);
			SimplifyIO.Data(pStream, ref miTileID);
			SimplifyIO.Data(pStream, ref miData);
		}
	}
}
