// Stand-in for the game host's tech tree view: the prerequisite graph of the techs in the game data.
using System.Collections.Generic;
using WelmeZa.GameCore;

namespace WelmeZa.ClientCore
{
	public class TechTree
	{
		public enum TechNodeHelpType
		{
			UNAVAILABLE,
			AVAILABLE,
			RESEARCHED,
			RESEARCHING,
			DECK,
			DISCARD,
			TARGET,
			TARGETPREREQ,
			ES_TT_ClickToTarget,
			ES_TT_ClickToUntarget,
		}

		public class TechNode
		{
			protected TechTree mpTree;
			public TechType meTech;

			public TechNode(TechTree pTree, TechType eTech)
			{
				mpTree = pTree;
				meTech = eTech;
			}

			/// <summary>
			/// True when this tech is a prerequisite of eTech, directly or through others.
			/// </summary>
			public virtual bool IsAncestorOf(TechType eTech)
			{
				foreach (TechType ePrereq in mpTree.mInfos.tech(eTech).maeTechPrereq)
				{
					if (ePrereq == meTech || IsAncestorOf(ePrereq))
					{
						return true;
					}
				}
				return false;
			}
		}

		protected Infos mInfos;

		public TechTree(Infos pInfos)
		{
			mInfos = pInfos;
		}

		public virtual TechNode Node(TechType eTech)
		{
			return new TechNode(this, eTech);
		}
	}
}
