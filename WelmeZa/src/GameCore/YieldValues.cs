namespace WelmeZa.GameCore
{
	/// <summary>
	/// One value per yield type, in tenths, as a city's yield sums give them.
	/// </summary>
	public class YieldValues
	{
		public int[] maiValues;

		public YieldValues(int iNumYields)
		{
			maiValues = new int[iNumYields];
		}

		public virtual int calculateTotal()
		{
			int iTotal = 0;

			foreach (int iValue in maiValues)
			{
				iTotal += iValue;
			}

			return iTotal;
		}
	}
}
