// Stand-in for the game host's color manager: the colors of the game data by type.
using Ixretec.SystemCore;
using UnityEngine;
using WelmeZa.GameCore;

namespace WelmeZa.ClientCore
{
	public class ColorManager
	{
		protected Infos mInfos;

		public ColorManager(Infos pInfos)
		{
			mInfos = pInfos;
		}

		public virtual string GetColorHex(ColorType eColor)
		{
			return (eColor == ColorType.NONE) ? "" : mInfos.color(eColor).mzHexValue;
		}

		public virtual Color GetColor(ColorType eColor)
		{
			IxretecColorUtility.TryParseHtmlString(GetColorHex(eColor), out Color color);
			return color;
		}
	}
}
