/*
 * Flags as recommended each selected-panel worker button whose ImprovementType key matches the
 * given improvement, queuing a boolean tag update instead of changing the tag directly.
 */
using System.Runtime.CompilerServices;
using System.Xml.Schema;
using Ixretec.SystemCore;
using Ixretec.UIInterfaces;
using WelmeZa.ClientCore;
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;
using UnityEngine;
using UnityEngine.UI;

namespace WelmeZa.ClientCore
{
	public partial class ClientUI : TextHelper, IUIEventListener
	{
		private void selectedWorkerRecommendedImprovementCallback(ImprovementType eBestImprovement)
		{
			for (int i = 0; i < maxSelectedWorkerButtonsCount; i++)
			{
				UIAttributeTag workerButtonTag = mSelectedPanel.GetSubTag("-WorkerButton", i);

				int index;
				// Buttons whose ImprovementType key does not parse as an integer are skipped and
				// never recommended.
				if (int.TryParse(workerButtonTag.GetKey("ImprovementType"), out index))
				{
					ImprovementType eImprovement = (ImprovementType)index;
					if (eImprovement == eBestImprovement)
					{
						// The lock guards the shared mQueuedTagUpdates list, so each add to it
						// must hold this lock.
						lock (mQueuedTagUpdates)
						{
							mQueuedTagUpdates.Add(new QueuedTagUpdateBool
							{
								invalidationType = QueuedTagUpdateInvalidation.UNIT_SELECTION,
								tag = workerButtonTag,
								key = "IsRecommended",
								value = true
							});
						}
					}
				}
			}
		}
	}
}
