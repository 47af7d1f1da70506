// Stand-in for the game host's UI attribute tag: a named widget whose values are written to the UI widget host as "Tag-Key" attributes.
using Ixretec.SystemCore;
using UnityEngine;
using WelmeZa.GameCore.Text;

namespace WelmeZa.ClientCore
{
	public class UIAttributeTag
	{
		protected IUserInterface mpUI;
		protected TextManager mpTextManager;
		public string Tag { get; private set; }

		public UIAttributeTag(IUserInterface pUI, TextManager pTextManager, string zTag)
		{
			mpUI = pUI;
			mpTextManager = pTextManager;
			Tag = zTag;
		}

		public virtual UIAttributeTag GetSubTag(string zSuffix)
		{
			return new UIAttributeTag(mpUI, mpTextManager, Tag + zSuffix);
		}

		public virtual UIAttributeTag GetSubTag(string zSuffix, int iIndex)
		{
			return new UIAttributeTag(mpUI, mpTextManager, Tag + zSuffix + "-" + iIndex);
		}

		protected virtual string attribute(string zKey, string zSeparator)
		{
			return Tag + zSeparator + zKey;
		}

		public virtual string GetKey(string zKey, string zSeparator = "-")
		{
			return mpUI.GetUIAttribute(attribute(zKey, zSeparator));
		}

		public virtual void SetKey(string zKey, string zValue, string zSeparator = "-", bool bForceSet = false)
		{
			mpUI.SetUIAttribute(attribute(zKey, zSeparator), zValue, bForceSet);
		}

		public virtual void SetKey(string zKey, StringBuilder zValue, string zSeparator = "-", bool bForceSet = false)
		{
			mpUI.SetUIAttribute(attribute(zKey, zSeparator), zValue, bForceSet);
		}

		public virtual void SetBool(string zKey, bool bValue, string zSeparator = "-", bool bForceSet = false)
		{
			SetKey(zKey, bValue ? "True" : "False", zSeparator, bForceSet);
		}

		public virtual void SetInt(string zKey, int iValue, string zSeparator = "-", bool bForceSet = false)
		{
			SetKey(zKey, iValue.ToStringCached(), zSeparator, bForceSet);
		}

		public virtual void SetVector3(string zKey, Vector3 vValue, string zSeparator = "-")
		{
			SetKey(zKey, vValue.x + "," + vValue.y + "," + vValue.z, zSeparator);
		}

		public virtual void SetTEXT(string zKey, TextManager pTextManager, TextVariable pText, string zSeparator = "-")
		{
			using (ReleasePool<StringBuilder>.AcquireScope scope = CollectionCache.GetStringBuilderScoped())
			{
				SetKey(zKey, pTextManager.TEXT(scope.Value, pText), zSeparator);
			}
		}

		public virtual void SetTEXT(string zKey, TextVariable pText, string zSeparator = "-")
		{
			SetTEXT(zKey, mpTextManager, pText, zSeparator);
		}

		protected virtual bool getBool(string zKey)
		{
			return GetKey(zKey) == "True";
		}

		public virtual bool IsActive { get { return getBool("IsActive"); } set { SetBool("IsActive", value); } }
		public virtual bool IsVisible { get { return getBool("IsVisible"); } set { SetBool("IsVisible", value); } }
		public virtual bool IsInteractable { get { return getBool("IsInteractable"); } set { SetBool("IsInteractable", value); } }
		public virtual string Label { get { return GetKey("Label"); } set { SetKey("Label", value); } }
		public virtual StringBuilder LabelSB { set { SetKey("Label", value); } }
		public virtual string Data { get { return GetKey("Data"); } set { SetKey("Data", value); } }
		public virtual StringBuilder DataSB { set { SetKey("Data", value); } }
		public virtual int Count { set { SetInt("Count", value); } }
		public virtual string ItemType { get { return GetKey("ItemType"); } set { SetKey("ItemType", value); } }
	}
}
