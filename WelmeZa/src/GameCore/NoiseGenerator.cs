using System;
using System.Collections.Generic;

namespace WelmeZa.GameCore
{
	/// <summary>
	/// A grid of smooth random values for map scripts: each AddNoise call adds octaves of value
	/// noise, random values on a lattice of the given wavelength blended smoothly between lattice
	/// points, halving the wavelength and scaling the amplitude by the persistence each octave.
	/// The same seed always gives the same grid.
	/// </summary>
	public class NoiseGenerator
	{
		public struct TileValue
		{
			public int						x;
			public int						y;
			public float					value;
		}

		public NoiseGenerator(int iWidth, int iHeight, ulong ulSeed)
		{
			miWidth = Math.Max(1, iWidth);
			miHeight = Math.Max(1, iHeight);
			mafValues = new float[miWidth * miHeight];
			mpRandom = new Ixretec.SystemCore.Random(ulSeed);
		}

		public virtual void					AddNoise(float fWavelength, float fAmplitude, float fPersistence)
		{
			for (float fLoopWavelength = Math.Max(1.0f, fWavelength), fLoopAmplitude = fAmplitude; ; fLoopWavelength /= 2.0f, fLoopAmplitude *= fPersistence)
			{
				addOctave(fLoopWavelength, fLoopAmplitude);

				if (fLoopWavelength <= 1.0f)
				{
					break;
				}
			}
		}

		protected virtual void				addOctave(float fWavelength, float fAmplitude)
		{
			int iLatticeWidth = (int)Math.Ceiling(miWidth / fWavelength) + 2;
			int iLatticeHeight = (int)Math.Ceiling(miHeight / fWavelength) + 2;
			float[] afLattice = new float[iLatticeWidth * iLatticeHeight];
			for (int i = 0; i < afLattice.Length; i++)
			{
				afLattice[i] = mpRandom.NextFloat();
			}

			for (int iY = 0; iY < miHeight; iY++)
			{
				float fY = iY / fWavelength;
				int iY0 = (int)fY;
				float fBlendY = smooth(fY - iY0);

				for (int iX = 0; iX < miWidth; iX++)
				{
					float fX = iX / fWavelength;
					int iX0 = (int)fX;
					float fBlendX = smooth(fX - iX0);

					float fTop = lerp(afLattice[iX0 + iY0 * iLatticeWidth], afLattice[iX0 + 1 + iY0 * iLatticeWidth], fBlendX);
					float fBottom = lerp(afLattice[iX0 + (iY0 + 1) * iLatticeWidth], afLattice[iX0 + 1 + (iY0 + 1) * iLatticeWidth], fBlendX);
					mafValues[iX + iY * miWidth] += fAmplitude * lerp(fTop, fBottom, fBlendY);
				}
			}
		}

		protected static float				smooth(float f)					{ return f * f * (3.0f - 2.0f * f); }
		protected static float				lerp(float a, float b, float t)	{ return a + (b - a) * t; }

		/// <summary>
		/// Rescales every value into 0 to 1; a flat grid becomes all 0.
		/// </summary>
		public virtual void					Normalize()
		{
			float fMin = float.MaxValue;
			float fMax = float.MinValue;
			foreach (float fValue in mafValues)
			{
				fMin = Math.Min(fMin, fValue);
				fMax = Math.Max(fMax, fValue);
			}

			float fRange = fMax - fMin;
			for (int i = 0; i < mafValues.Length; i++)
			{
				mafValues[i] = (fRange > 0.0f) ? (mafValues[i] - fMin) / fRange : 0.0f;
			}
		}

		/// <summary>
		/// Positions outside the grid read the nearest edge value.
		/// </summary>
		public virtual float				GetValue(int iX, int iY)
		{
			iX = Math.Clamp(iX, 0, miWidth - 1);
			iY = Math.Clamp(iY, 0, miHeight - 1);
			return mafValues[iX + iY * miWidth];
		}

		/// <summary>
		/// The samples whose rank lies from iLowPercent (included) to iHighPercent (excluded; 100
		/// includes the highest). With 10 samples, 20 to 50 gives the 3rd to 5th lowest.
		/// </summary>
		public virtual List<TileValue>		GetPercentileRange(int iLowPercent, int iHighPercent)
		{
			List<TileValue> aSorted = new List<TileValue>(mafValues.Length);
			for (int i = 0; i < mafValues.Length; i++)
			{
				aSorted.Add(new TileValue { x = i % miWidth, y = i / miWidth, value = mafValues[i] });
			}
			aSorted.Sort((a, b) => (a.value != b.value) ? a.value.CompareTo(b.value) : (a.x + a.y * miWidth).CompareTo(b.x + b.y * miWidth));

			List<TileValue> aResult = new List<TileValue>();
			for (int iRank = 0; iRank < aSorted.Count; iRank++)
			{
				int iPercent = iRank * 100 / aSorted.Count;
				if (iPercent >= iLowPercent && (iPercent < iHighPercent || (iHighPercent >= 100 && iLowPercent < 100)))
				{
					aResult.Add(aSorted[iRank]);
				}
			}
			return aResult;
		}

		protected int						miWidth;
		protected int						miHeight;
		protected float[]					mafValues;
		protected Ixretec.SystemCore.Random	mpRandom;
	}
}
