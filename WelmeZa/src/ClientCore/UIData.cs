/*
 * Holds reusable tooltip data for a tile and for a unit: a title, an ID and a table of label/value
 * text pairs. Each pair is built from two StringBuilders taken from CollectionCache and filled
 * through TextManager. Clear hands those builders back before emptying the table, so an instance
 * can be cleared and refilled; the add methods only append.
 */
using Ixretec.SystemCore;
using System.Collections.Generic;
using Ixretec.UIInterfaces;
using UnityEngine;
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;

namespace WelmeZa.ClientCore
{
	public class UITileTooltipData
	{
		public StringBuilder Title = new StringBuilder();
		public int TileID;
		public List<PairStruct<StringBuilder, StringBuilder>> KeyValueTable = new List<PairStruct<StringBuilder, StringBuilder>>();
		public List<PairStruct<string, string>> PingTextColorList = new List<PairStruct<string, string>>();

		/// <summary>
		/// Sets TileID to -1 for no tile. Only the table builders are released, because they came
		/// from CollectionCache; Title belongs to this object and is just emptied.
		/// </summary>
		public void Clear()
		{
			Title.Clear();
			TileID = -1;
			foreach (PairStruct<StringBuilder, StringBuilder> pair in KeyValueTable)
			{
				// Copies to locals because ReleaseStringBuilder takes a ref, and a field of a
				// foreach variable cannot be passed by ref.
				StringBuilder v1 = pair.First;
				StringBuilder v2 = pair.Second;
				CollectionCache.ReleaseStringBuilder(ref v1);
				CollectionCache.ReleaseStringBuilder(ref v2);
			}
			KeyValueTable.Clear();
			PingTextColorList.Clear();
		}

		/// <summary>
		/// Appends one row; its two builders stay in use until Clear.
		/// </summary>
		public void AddKeyValueTileData(TextManager textManager, TextVariable firstVariable, TextVariable secondVariable)
		{
			StringBuilder firstStringbuilder = CollectionCache.GetStringBuilder();
			StringBuilder secondStringbuilder = CollectionCache.GetStringBuilder();

			textManager.TEXT(firstStringbuilder, firstVariable);
			textManager.TEXT(secondStringbuilder, secondVariable);

			KeyValueTable.Add(PairStruct.Create(firstStringbuilder, secondStringbuilder));
		}
	}

	public class UIUnitTooltipData
	{
		public StringBuilder Title = new StringBuilder();
		public int UnitID;
		public List<PairStruct<StringBuilder, StringBuilder>> StatsTable = new List<PairStruct<StringBuilder, StringBuilder>>();

		public void Clear()
		{
			Title.Clear();
			UnitID = -1;
			foreach (PairStruct<StringBuilder, StringBuilder> pair in StatsTable)
			{
				StringBuilder v1 = pair.First;
				StringBuilder v2 = pair.Second;
				CollectionCache.ReleaseStringBuilder(ref v1);
				CollectionCache.ReleaseStringBuilder(ref v2);
			}
			StatsTable.Clear();
		}

		public void AddStat(TextManager textManager, TextVariable firstVariable, TextVariable secondVariable)
		{
			StringBuilder firstStringBuilder = CollectionCache.GetStringBuilder();
			StringBuilder secondStringBuilder = CollectionCache.GetStringBuilder();

			textManager.TEXT(firstStringBuilder, firstVariable);
			textManager.TEXT(secondStringBuilder, secondVariable);

			StatsTable.Add(PairStruct.Create(firstStringBuilder, secondStringBuilder));
		}
	}
}
